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

		public bool Equals(Color _other) { return r.Equals(_other.r) && g.Equals(_other.g) && b.Equals(_other.b) && a.Equals(_other.a); }
		public override bool Equals(object _other) { return _other is Color && Equals((Color)_other); }
		public override int GetHashCode() { return r.GetHashCode() ^ (g.GetHashCode() << 2) ^ (b.GetHashCode() >> 2) ^ (a.GetHashCode() >> 1); }
		public override string ToString() { return string.Format(System.Globalization.CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a); }
	}

	public struct Color32
	{
		public byte r;
		public byte g;
		public byte b;
		public byte a;

		public Color32(byte _r, byte _g, byte _b, byte _a) { r = _r; g = _g; b = _b; a = _a; }

		public static implicit operator Color(Color32 _c) { return new Color(_c.r / 255f, _c.g / 255f, _c.b / 255f, _c.a / 255f); }
		public override string ToString() { return string.Format("RGBA({0}, {1}, {2}, {3})", r, g, b, a); }
	}
}
