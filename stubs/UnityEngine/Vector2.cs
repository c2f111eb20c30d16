// Stand-in for Unity's UnityEngine.Vector2: 2D vector maths with Unity's formulas.
using System;

namespace UnityEngine
{
	/// <summary>
	/// Unity's Vector2 declares == and != with an approximate comparison; this stub declares
	/// neither, so such comparisons do not compile against it.
	/// </summary>
	public struct Vector2 : IEquatable<Vector2>
	{
		public float x;
		public float y;

		public Vector2(float _x, float _y) { x = _x; y = _y; }

		public static Vector2 zero { get { return new Vector2(0f, 0f); } }
		public static Vector2 one { get { return new Vector2(1f, 1f); } }
		public float magnitude { get { return (float)Math.Sqrt(x * x + y * y); } }
		public static float Distance(Vector2 _a, Vector2 _b) { return (_a - _b).magnitude; }
		public static Vector2 Lerp(Vector2 _a, Vector2 _b, float _t) { return LerpUnclamped(_a, _b, Mathf.Clamp01(_t)); }
		public static Vector2 LerpUnclamped(Vector2 _a, Vector2 _b, float _t) { return new Vector2(_a.x + (_b.x - _a.x) * _t, _a.y + (_b.y - _a.y) * _t); }

		public static Vector2 operator +(Vector2 _a, Vector2 _b) { return new Vector2(_a.x + _b.x, _a.y + _b.y); }
		public static Vector2 operator -(Vector2 _a, Vector2 _b) { return new Vector2(_a.x - _b.x, _a.y - _b.y); }
		public static Vector2 operator *(Vector2 _a, float _d) { return new Vector2(_a.x * _d, _a.y * _d); }
		public static implicit operator Vector2(Vector3 _v) { return new Vector2(_v.x, _v.y); }
		public static implicit operator Vector3(Vector2 _v) { return new Vector3(_v.x, _v.y, 0f); }

		public bool Equals(Vector2 _other) { return x.Equals(_other.x) && y.Equals(_other.y); }
		public override bool Equals(object _other) { return _other is Vector2 && Equals((Vector2)_other); }
		public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() << 2); }
		public override string ToString() { return string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0:F1}, {1:F1})", x, y); }
	}
}
