// Stand-in for Unity's UnityEngine.Vector3: 3D vector maths with Unity's formulas.
using System;

namespace UnityEngine
{
	public struct Vector3 : IEquatable<Vector3>
	{
		public const float kEpsilon = 1E-05f;
		public float x;
		public float y;
		public float z;

		public Vector3(float _x, float _y, float _z) { x = _x; y = _y; z = _z; }
		public Vector3(float _x, float _y) { x = _x; y = _y; z = 0f; }

		public static Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }
		public static Vector3 one { get { return new Vector3(1f, 1f, 1f); } }
		public static Vector3 up { get { return new Vector3(0f, 1f, 0f); } }
		public static Vector3 right { get { return new Vector3(1f, 0f, 0f); } }
		public static Vector3 forward { get { return new Vector3(0f, 0f, 1f); } }

		public float sqrMagnitude { get { return x * x + y * y + z * z; } }
		public float magnitude { get { return (float)Math.Sqrt(x * x + y * y + z * z); } }
		public Vector3 normalized { get { return Normalize(this); } }

		public void Set(float _x, float _y, float _z) { x = _x; y = _y; z = _z; }
		public void Normalize() { this = Normalize(this); }

		public static Vector3 Normalize(Vector3 _v)
		{
			float m = _v.magnitude;
			return m > kEpsilon ? _v / m : zero;
		}

		public static float Dot(Vector3 _a, Vector3 _b) { return _a.x * _b.x + _a.y * _b.y + _a.z * _b.z; }
		public static Vector3 Cross(Vector3 _a, Vector3 _b) { return new Vector3(_a.y * _b.z - _a.z * _b.y, _a.z * _b.x - _a.x * _b.z, _a.x * _b.y - _a.y * _b.x); }
		public static float Distance(Vector3 _a, Vector3 _b) { return (_a - _b).magnitude; }
		public static Vector3 Scale(Vector3 _a, Vector3 _b) { return new Vector3(_a.x * _b.x, _a.y * _b.y, _a.z * _b.z); }
		public void Scale(Vector3 _s) { x *= _s.x; y *= _s.y; z *= _s.z; }
		public static Vector3 Min(Vector3 _a, Vector3 _b) { return new Vector3(Mathf.Min(_a.x, _b.x), Mathf.Min(_a.y, _b.y), Mathf.Min(_a.z, _b.z)); }
		public static Vector3 Max(Vector3 _a, Vector3 _b) { return new Vector3(Mathf.Max(_a.x, _b.x), Mathf.Max(_a.y, _b.y), Mathf.Max(_a.z, _b.z)); }
		public static Vector3 Lerp(Vector3 _a, Vector3 _b, float _t) { return LerpUnclamped(_a, _b, Mathf.Clamp01(_t)); }
		public static Vector3 LerpUnclamped(Vector3 _a, Vector3 _b, float _t) { return new Vector3(_a.x + (_b.x - _a.x) * _t, _a.y + (_b.y - _a.y) * _t, _a.z + (_b.z - _a.z) * _t); }

		public static float Angle(Vector3 _from, Vector3 _to)
		{
			float d = (float)Math.Sqrt(_from.sqrMagnitude * _to.sqrMagnitude);
			if (d < 1E-15f)
				return 0f;
			return (float)Math.Acos(Mathf.Clamp(Dot(_from, _to) / d, -1f, 1f)) * Mathf.Rad2Deg;
		}

		public static Vector3 SmoothDamp(Vector3 _current, Vector3 _target, ref Vector3 _velocity, float _smoothTime, float _maxSpeed = Mathf.Infinity, float _deltaTime = -1f)
		{
			if (_deltaTime < 0f)
				_deltaTime = Time.deltaTime;
			float vx = _velocity.x, vy = _velocity.y, vz = _velocity.z;
			Vector3 r = new Vector3(Mathf.SmoothDamp(_current.x, _target.x, ref vx, _smoothTime, _maxSpeed, _deltaTime),
				Mathf.SmoothDamp(_current.y, _target.y, ref vy, _smoothTime, _maxSpeed, _deltaTime),
				Mathf.SmoothDamp(_current.z, _target.z, ref vz, _smoothTime, _maxSpeed, _deltaTime));
			_velocity = new Vector3(vx, vy, vz);
			return r;
		}

		public static Vector3 operator +(Vector3 _a, Vector3 _b) { return new Vector3(_a.x + _b.x, _a.y + _b.y, _a.z + _b.z); }
		public static Vector3 operator -(Vector3 _a, Vector3 _b) { return new Vector3(_a.x - _b.x, _a.y - _b.y, _a.z - _b.z); }
		public static Vector3 operator -(Vector3 _a) { return new Vector3(-_a.x, -_a.y, -_a.z); }
		public static Vector3 operator *(Vector3 _a, float _d) { return new Vector3(_a.x * _d, _a.y * _d, _a.z * _d); }
		public static Vector3 operator *(float _d, Vector3 _a) { return new Vector3(_a.x * _d, _a.y * _d, _a.z * _d); }
		public static Vector3 operator /(Vector3 _a, float _d) { return new Vector3(_a.x / _d, _a.y / _d, _a.z / _d); }
		public static bool operator ==(Vector3 _a, Vector3 _b) { return (_a - _b).sqrMagnitude < 9.99999944E-11f; }
		public static bool operator !=(Vector3 _a, Vector3 _b) { return !(_a == _b); }

		public bool Equals(Vector3 _other) { return x.Equals(_other.x) && y.Equals(_other.y) && z.Equals(_other.z); }
		public override bool Equals(object _other) { return _other is Vector3 && Equals((Vector3)_other); }
		public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2); }
		public override string ToString() { return string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1})", x, y, z); }
		public string ToString(string _format) { return "(" + x.ToString(_format, System.Globalization.CultureInfo.InvariantCulture) + ", " + y.ToString(_format, System.Globalization.CultureInfo.InvariantCulture) + ", " + z.ToString(_format, System.Globalization.CultureInfo.InvariantCulture) + ")"; }
	}
}
