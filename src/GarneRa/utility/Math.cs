namespace GarneRa.utility
{
	/// <summary>
	/// Maths helpers of the library; Abs, Sqrt, Cos and PI are those of System.Math.
	/// </summary>
	public static class Math
	{
		public const double PI = System.Math.PI;

		/// <summary>
		/// Below this two floats count as equal.
		/// </summary>
		public const float TOLERANCE = 0.0001f;

		/// <summary>
		/// Distance between two points on the ground plane, e.g. (0,0) to (3,4) gives 5.
		/// </summary>
		public static float Distance(float _x1, float _z1, float _x2, float _z2)
		{
			float dx = _x2 - _x1;
			float dz = _z2 - _z1;
			return (float) System.Math.Sqrt(dx * dx + dz * dz);
		}

		public static float Abs(float _value)
		{
			return System.Math.Abs(_value);
		}

		public static double Sqrt(double _value)
		{
			return System.Math.Sqrt(_value);
		}

		public static double Cos(double _value)
		{
			return System.Math.Cos(_value);
		}
	}
}
