namespace GarneRa.utility
{
	/// <summary>
	/// An integer grid coordinate.
	/// </summary>
	public struct Point
	{
		public int X;
		public int Y;

		public Point(int _x, int _y)
		{
			X = _x;
			Y = _y;
		}
	}
}
