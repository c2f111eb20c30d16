// Stand-in for Unity's UnityEngine.Color and Color32: colours with Unity's formulas.
using System;

namespace UnityEngine
{
	public struct Color : IEquatable<Color>
	{
		public float r;
		public float g;
		public float b;
		public float a;

		public Color(float _r, float _g, float _b, float _a) { r = _r; g = _g; b = _b; a = _a; }
		public Color(float _r, float _g, float _b) { r = _r; g = _g; b = _b; a = 1f; }

		public static Color white { get { return new Color(1f, 1f, 1f, 1f); } }
		public static Color black { get { return new Color(0f, 0f, 0f, 1f); } }
		public static Color gray { get { return new Color(0.5f, 0.5f, 0.5f, 1f); } }
		public static Color grey { get { return new Color(0.5f, 0.5f, 0.5f, 1f); } }

		public static Color Lerp(Color _a, Color _b, float _t) { _t = Mathf.Clamp01(_t); return new Color(_a.r + (_b.r - _a.r) * _t, _a.g + (_b.g - _a.g) * _t, _a.b + (_b.b - _a.b) * _t, _a.a + (_b.a - _a.a) * _t); }

		public static Color operator +(Color _a, Color _b) { return new Color(_a.r + _b.r, _a.g + _b.g, _a.b + _b.b, _a.a + _b.a); }
		public static Color operator -(Color _a, Color _b) { return new Color(_a.r - _b.r, _a.g - _b.g, _a.b - _b.b, _a.a - _b.a); }
		public static Color operator *(Color _a, Color _b) { return new Color(_a.r * _b.r, _a.g * _b.g, _a.b * _b.b, _a.a * _b.a); }
		public static Color operator *(Color _a, float _d) { return new Color(_a.r * _d, _a.g * _d, _a.b * _d, _a.a * _d); }
		public static Color operator *(float _d, Color _a) { return _a * _d; }
		public static Color operator /(Color _a, float _d) { return new Color(_a.r / _d, _a.g / _d, _a.b / _d, _a.a / _d); }
		public static bool operator ==(Color _a, Color _b) { return (Vector4)_a == (Vector4)_b; }
		public static bool operator !=(Color _a, Color _b) { return !(_a == _b); }
		public static implicit operator Vector4(Color _c) { return new Vector4(_c.r, _c.g, _c.b, _c.a); }
		public static implicit operator Color(Vector4 _v) { return new Color(_v.x, _v.y, _v.z, _v.w); }

		public bool Equals(Color _other) { return r.Equals(_other.r) && g.Equals(_other.g) && b.Equals(_other.b) && a.Equals(_other.a); }
		public override bool Equals(object _other) { return _other is Color && Equals((Color)_other); }
		public override int GetHashCode() { return ((Vector4)this).GetHashCode(); }
		public override string ToString() { return string.Format(System.Globalization.CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a); }
	}

	public struct Color32
	{
		public byte r;
		public byte g;
		public byte b;
		public byte a;

		public Color32(byte _r, byte _g, byte _b, byte _a) { r = _r; g = _g; b = _b; a = _a; }

		public static implicit operator Color32(Color _c)
		{
			return new Color32((byte)Math.Round(Mathf.Clamp01(_c.r) * 255f), (byte)Math.Round(Mathf.Clamp01(_c.g) * 255f), (byte)Math.Round(Mathf.Clamp01(_c.b) * 255f), (byte)Math.Round(Mathf.Clamp01(_c.a) * 255f));
		}

		public static implicit operator Color(Color32 _c) { return new Color(_c.r / 255f, _c.g / 255f, _c.b / 255f, _c.a / 255f); }
		public override string ToString() { return string.Format("RGBA({0}, {1}, {2}, {3})", r, g, b, a); }
	}
}
