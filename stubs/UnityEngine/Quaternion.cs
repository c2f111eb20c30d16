// Stand-in for Unity's UnityEngine.Quaternion: rotations with Unity's formulas (Euler order Z, X, Y).
using System;

namespace UnityEngine
{
	public struct Quaternion : IEquatable<Quaternion>
	{
		public float x;
		public float y;
		public float z;
		public float w;

		public Quaternion(float _x, float _y, float _z, float _w) { x = _x; y = _y; z = _z; w = _w; }

		public static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }

		public Vector3 eulerAngles
		{
			get
			{
				float sinX = 2f * (w * x - y * z);
				float ex, ey, ez;
				if (Math.Abs(sinX) < 0.9999f)
				{
					ex = (float)Math.Asin(sinX);
					ey = (float)Math.Atan2(2f * (x * z + w * y), 1f - 2f * (x * x + y * y));
					ez = (float)Math.Atan2(2f * (x * y + w * z), 1f - 2f * (x * x + z * z));
				}
				else
				{
					ex = (float)(Math.PI / 2 * Math.Sign(sinX));
					ey = (float)Math.Atan2(-2f * (x * z - w * y), 1f - 2f * (y * y + z * z));
					ez = 0f;
				}
				return new Vector3(Wrap(ex * Mathf.Rad2Deg), Wrap(ey * Mathf.Rad2Deg), Wrap(ez * Mathf.Rad2Deg));
			}
		}

		static float Wrap(float _angle)
		{
			_angle %= 360f;
			if (_angle < 0f)
				_angle += 360f;
			return _angle >= 359.9999f ? 0f : _angle;
		}

		public static Quaternion Euler(float _x, float _y, float _z)
		{
			return AngleAxis(_y, Vector3.up) * AngleAxis(_x, Vector3.right) * AngleAxis(_z, Vector3.forward);
		}

		public static Quaternion Euler(Vector3 _euler) { return Euler(_euler.x, _euler.y, _euler.z); }

		public static Quaternion AngleAxis(float _angle, Vector3 _axis)
		{
			Vector3 n = _axis.normalized;
			float half = _angle * Mathf.Deg2Rad * 0.5f;
			float s = (float)Math.Sin(half);
			return new Quaternion(n.x * s, n.y * s, n.z * s, (float)Math.Cos(half));
		}

		public static Quaternion Normalize(Quaternion _q)
		{
			float m = (float)Math.Sqrt(Dot(_q, _q));
			return m < Mathf.Epsilon ? identity : new Quaternion(_q.x / m, _q.y / m, _q.z / m, _q.w / m);
		}

		public static Quaternion Inverse(Quaternion _q) { return new Quaternion(-_q.x, -_q.y, -_q.z, _q.w); }
		public static float Dot(Quaternion _a, Quaternion _b) { return _a.x * _b.x + _a.y * _b.y + _a.z * _b.z + _a.w * _b.w; }

		public static Quaternion Lerp(Quaternion _a, Quaternion _b, float _t) { return LerpUnclamped(_a, _b, Mathf.Clamp01(_t)); }

		public static Quaternion LerpUnclamped(Quaternion _a, Quaternion _b, float _t)
		{
			float sign = Dot(_a, _b) < 0f ? -1f : 1f;
			return Normalize(new Quaternion(_a.x + (sign * _b.x - _a.x) * _t, _a.y + (sign * _b.y - _a.y) * _t, _a.z + (sign * _b.z - _a.z) * _t, _a.w + (sign * _b.w - _a.w) * _t));
		}

		public static Quaternion SlerpUnclamped(Quaternion _a, Quaternion _b, float _t)
		{
			float cos = Dot(_a, _b);
			if (cos < 0f)
			{
				cos = -cos;
				_b = new Quaternion(-_b.x, -_b.y, -_b.z, -_b.w);
			}
			if (cos > 0.9995f)
				return LerpUnclamped(_a, _b, _t);
			float theta = (float)Math.Acos(cos);
			float sin = (float)Math.Sin(theta);
			float wa = (float)Math.Sin((1f - _t) * theta) / sin;
			float wb = (float)Math.Sin(_t * theta) / sin;
			return new Quaternion(_a.x * wa + _b.x * wb, _a.y * wa + _b.y * wb, _a.z * wa + _b.z * wb, _a.w * wa + _b.w * wb);
		}

		public static Quaternion operator *(Quaternion _a, Quaternion _b)
		{
			return new Quaternion(_a.w * _b.x + _a.x * _b.w + _a.y * _b.z - _a.z * _b.y,
				_a.w * _b.y + _a.y * _b.w + _a.z * _b.x - _a.x * _b.z,
				_a.w * _b.z + _a.z * _b.w + _a.x * _b.y - _a.y * _b.x,
				_a.w * _b.w - _a.x * _b.x - _a.y * _b.y - _a.z * _b.z);
		}

		public static Vector3 operator *(Quaternion _q, Vector3 _v)
		{
			float x2 = _q.x * 2f, y2 = _q.y * 2f, z2 = _q.z * 2f;
			float xx = _q.x * x2, yy = _q.y * y2, zz = _q.z * z2, xy = _q.x * y2, xz = _q.x * z2, yz = _q.y * z2;
			float wx = _q.w * x2, wy = _q.w * y2, wz = _q.w * z2;
			return new Vector3((1f - (yy + zz)) * _v.x + (xy - wz) * _v.y + (xz + wy) * _v.z,
				(xy + wz) * _v.x + (1f - (xx + zz)) * _v.y + (yz - wx) * _v.z,
				(xz - wy) * _v.x + (yz + wx) * _v.y + (1f - (xx + yy)) * _v.z);
		}

		public bool Equals(Quaternion _other) { return x.Equals(_other.x) && y.Equals(_other.y) && z.Equals(_other.z) && w.Equals(_other.w); }
		public override bool Equals(object _other) { return _other is Quaternion && Equals((Quaternion)_other); }
		public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2) ^ (w.GetHashCode() >> 1); }
		public override string ToString() { return string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1}, {3:F1})", x, y, z, w); }
	}
}
