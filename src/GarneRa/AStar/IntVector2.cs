namespace GarneRa.AStar
{
	/// <summary>
	/// A cell coordinate on the search grid; two vectors are equal when X and Y are.
	/// </summary>
	public struct IntVector2
	{
		public int X;
		public int Y;

		public IntVector2(int _x, int _y)
		{
			X = _x;
			Y = _y;
		}

		public static bool operator ==(IntVector2 _a, IntVector2 _b)
		{
			return _a.X == _b.X && _a.Y == _b.Y;
		}

		public static bool operator !=(IntVector2 _a, IntVector2 _b)
		{
			return !(_a == _b);
		}

		public override bool Equals(object _other)
		{
			return _other is IntVector2 && this == (IntVector2) _other;
		}

		public override int GetHashCode()
		{
			return X * 397 ^ Y;
		}

		public override string ToString()
		{
			return "(" + X + "," + Y + ")";
		}
	}
}
