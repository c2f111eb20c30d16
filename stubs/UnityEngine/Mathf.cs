// Stand-in for Unity's UnityEngine.Mathf: float maths with Unity's formulas.
using System;

namespace UnityEngine
{
	/// <summary>
	/// Only part of Unity's Mathf is here; Sqrt, Pow, Atan2 and most other members are absent.
	/// </summary>
	public static class Mathf
	{
		public const float PI = 3.14159274f;
		public const float Infinity = float.PositiveInfinity;
		public const float Deg2Rad = 0.0174532924f;
		public const float Rad2Deg = 57.29578f;
		public static readonly float Epsilon = float.Epsilon;

		public static float Abs(float _f) { return Math.Abs(_f); }
		public static float Min(float _a, float _b) { return _a < _b ? _a : _b; }
		public static int Min(int _a, int _b) { return _a < _b ? _a : _b; }
		public static float Max(float _a, float _b) { return _a > _b ? _a : _b; }
		public static float Clamp(float _value, float _min, float _max) { return _value < _min ? _min : _value > _max ? _max : _value; }
		public static int Clamp(int _value, int _min, int _max) { return _value < _min ? _min : _value > _max ? _max : _value; }
		public static float Clamp01(float _value) { return Clamp(_value, 0f, 1f); }
		public static float Lerp(float _a, float _b, float _t) { return _a + (_b - _a) * Clamp01(_t); }
		public static float Round(float _f) { return (float)Math.Round(_f); }
		public static int RoundToInt(float _f) { return (int)Math.Round(_f); }
		public static int FloorToInt(float _f) { return (int)Math.Floor(_f); }
		public static float Sin(float _f) { return (float)Math.Sin(_f); }
		public static float Cos(float _f) { return (float)Math.Cos(_f); }

		public static float SmoothDamp(float _current, float _target, ref float _currentVelocity, float _smoothTime)
		{
			return SmoothDamp(_current, _target, ref _currentVelocity, _smoothTime, Infinity, Time.deltaTime);
		}

		public static float SmoothDamp(float _current, float _target, ref float _currentVelocity, float _smoothTime, float _maxSpeed, float _deltaTime)
		{
			_smoothTime = Max(0.0001f, _smoothTime);
			float omega = 2f / _smoothTime;
			float x = omega * _deltaTime;
			float exp = 1f / (1f + x + 0.48f * x * x + 0.235f * x * x * x);
			float change = _current - _target;
			float originalTo = _target;
			float maxChange = _maxSpeed * _smoothTime;
			change = Clamp(change, -maxChange, maxChange);
			_target = _current - change;
			float temp = (_currentVelocity + omega * change) * _deltaTime;
			_currentVelocity = (_currentVelocity - omega * temp) * exp;
			float output = _target + (change + temp) * exp;
			if (originalTo - _current > 0f == output > originalTo)
			{
				output = originalTo;
				_currentVelocity = (output - originalTo) / _deltaTime;
			}
			return output;
		}
	}
}
