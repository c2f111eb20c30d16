// Stands in for DOTween's shortcut extensions (DG.Tweening ShortcutExtensions): tweens on the real values of transforms, canvas groups, images and materials.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
	public static class ShortcutExtensions
	{
		#region Transform

		public static Tweener DOMove(this Transform _target, Vector3 _endValue, float _duration)
		{
			return Tweener.To(_target, () => _target.position, _v => _target.position = _v, _endValue, _duration, Vector3.LerpUnclamped);
		}

		public static Tweener DOMoveY(this Transform _target, float _endValue, float _duration)
		{
			return Tweener.To(_target, () => _target.position.y, _y => { Vector3 p = _target.position; p.y = _y; _target.position = p; }, _endValue, _duration, Lerp);
		}

		public static Tweener DOLocalMove(this Transform _target, Vector3 _endValue, float _duration)
		{
			return Tweener.To(_target, () => _target.localPosition, _v => _target.localPosition = _v, _endValue, _duration, Vector3.LerpUnclamped);
		}

		public static Tweener DOLocalMoveY(this Transform _target, float _endValue, float _duration)
		{
			return Tweener.To(_target, () => _target.localPosition.y, _y => { Vector3 p = _target.localPosition; p.y = _y; _target.localPosition = p; }, _endValue, _duration, Lerp);
		}

		public static Tweener DOScale(this Transform _target, float _endValue, float _duration)
		{
			return Tweener.To(_target, () => _target.localScale, _v => _target.localScale = _v, Vector3.one * _endValue, _duration, Vector3.LerpUnclamped);
		}

		public static Tweener DOScaleZ(this Transform _target, float _endValue, float _duration)
		{
			return Tweener.To(_target, () => _target.localScale.z, _z => { Vector3 s = _target.localScale; s.z = _z; _target.localScale = s; }, _endValue, _duration, Lerp);
		}

		// FastBeyond360 (the only mode the game passes) turns through the euler angles, full turns included.
		public static Tweener DORotate(this Transform _target, Vector3 _endValue, float _duration, RotateMode _mode)
		{
			// _mode is ignored and the euler angles are always lerped, which DOTween does only in
			// its Beyond360 modes; its default Fast mode takes the shortest way instead.
			return Tweener.To(_target, () => _target.eulerAngles, _v => _target.eulerAngles = _v, _endValue, _duration, Vector3.LerpUnclamped);
		}

		public static Tweener DOLocalRotate(this Transform _target, Vector3 _endValue, float _duration)
		{
			return Tweener.To(_target, () => _target.localRotation, _q => _target.localRotation = _q, Quaternion.Euler(_endValue), _duration, Quaternion.SlerpUnclamped);
		}

		// Swings the scale by punch and back, vibrato times a second, dying out towards the end.
		public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato)
		{
			int swings = Math.Max(1, (int)(vibrato * duration));
			Vector3 start = Vector3.zero;
			Tweener tweener = new Tweener(target, duration);
			tweener.m_ease = Ease.Linear;
			tweener.m_startup = () => start = target.localScale;
			tweener.m_apply = _p =>
			{
				float swing = _p >= 1f ? 0f : (float)Math.Sin(Math.PI * swings * _p) * (swings > 1 ? 1f - _p : 1f);
				target.localScale = start + punch * swing;
			};
			return tweener;
		}

		// Shakes the local position through _vibrato points a second, of fading strength and turning direction, back to the start.
		public static Tweener DOShakePosition(this Transform _target, float _duration, float _strength, int _vibrato, float _randomness, bool _snapping)
		{
			int count = Math.Max(2, (int)(_vibrato * _duration));
			Vector3[] offsets = new Vector3[count + 2];
			float angle = 0f;
			for (int i = 1; i <= count; ++i)
			{
				float strength = _strength * (1f - (float)(i - 1) / count);
				offsets[i] = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f) * strength;
				// The shake is fixed, not random: the turn between points varies only with i * 7 %
				// 5, so the same arguments always shake the same way, where DOTween picks random
				// directions within _randomness.
				angle += (180f - _randomness * 0.5f + _randomness * (i * 7 % 5) / 4f) * Mathf.Deg2Rad;
			}
			Vector3 start = Vector3.zero;
			Tweener tweener = new Tweener(_target, _duration);
			tweener.m_ease = Ease.Linear;
			tweener.m_startup = () => start = _target.localPosition;
			tweener.m_apply = _p =>
			{
				float f = Mathf.Clamp01(_p) * (count + 1);
				int i = Math.Min((int)f, count);
				// The position is set unrounded, as _snapping is ignored; DOTween rounds the
				// shaken position to whole numbers when it is true.
				_target.localPosition = start + Vector3.LerpUnclamped(offsets[i], offsets[i + 1], f - i);
			};
			return tweener;
		}

		// Moves along the path from the current local position through the waypoints at constant speed.
		public static Tweener DOLocalPath(this Transform _target, Vector3[] _path, float _duration, PathType _pathType, PathMode _pathMode, int _resolution)
		{
			// _pathType and _pathMode are ignored: the path is always a Catmull-Rom curve sampled
			// _resolution times per segment, where DOTween draws straight segments for
			// PathType.Linear.
			int steps = Math.Max(1, _resolution);
			List<Vector3> points = new List<Vector3>();
			List<float> distances = new List<float>();
			Tweener tweener = new Tweener(_target, _duration);
			tweener.m_startup = () =>
			{
				Vector3[] waypoints = new Vector3[_path.Length + 1];
				waypoints[0] = _target.localPosition;
				Array.Copy(_path, 0, waypoints, 1, _path.Length);
				int last = waypoints.Length - 1;
				bool closed = last > 1 && (waypoints[0] - waypoints[last]).sqrMagnitude < 1e-6f;
				points.Clear();
				distances.Clear();
				points.Add(waypoints[0]);
				distances.Add(0f);
				for (int i = 0; i < last; ++i)
				{
					Vector3 p0 = i > 0 ? waypoints[i - 1] : (closed ? waypoints[last - 1] : waypoints[0]);
					Vector3 p3 = i + 2 <= last ? waypoints[i + 2] : (closed ? waypoints[1] : waypoints[last]);
					for (int k = 1; k <= steps; ++k)
					{
						Vector3 point = CatmullRom(p0, waypoints[i], waypoints[i + 1], p3, (float)k / steps);
						distances.Add(distances[distances.Count - 1] + (point - points[points.Count - 1]).magnitude);
						points.Add(point);
					}
				}
			};
			tweener.m_apply = _p =>
			{
				float total = distances[distances.Count - 1];
				float distance = Mathf.Clamp01(_p) * total;
				int i = 1;
				while (i < distances.Count - 1 && distances[i] < distance)
					i++;
				if (i >= distances.Count)
				{
					_target.localPosition = points[0];
					return;
				}
				float length = distances[i] - distances[i - 1];
				_target.localPosition = Vector3.LerpUnclamped(points[i - 1], points[i], length > 0f ? (distance - distances[i - 1]) / length : 1f);
			};
			tweener.m_waypointPosition = _index =>
			{
				float total = distances[distances.Count - 1];
				return total > 0f ? distances[Math.Min(Math.Max(0, _index) * steps, distances.Count - 1)] / total : 0f;
			};
			return tweener;
		}

		#endregion

		#region UI

		public static Tweener DOFade(this CanvasGroup _target, float _endValue, float _duration)
		{
			return Tweener.To(_target, () => _target.alpha, _a => _target.alpha = _a, _endValue, _duration, Lerp);
		}

		public static Tweener DOFade(this Image _target, float _endValue, float _duration)
		{
			return Tweener.To(_target, () => _target.color.a, _a => { Color c = _target.color; c.a = _a; _target.color = c; }, _endValue, _duration, Lerp);
		}

		public static Tweener DOFillAmount(this Image _target, float _endValue, float _duration)
		{
			return Tweener.To(_target, () => _target.fillAmount, _f => _target.fillAmount = _f, Mathf.Clamp01(_endValue), _duration, Lerp);
		}

		#endregion

		#region Material

		public static Tweener DOFade(this Material _target, float _endValue, string _property, float _duration)
		{
			return Tweener.To(_target, () => _target.GetColor(_property).a, _a => { Color c = _target.GetColor(_property); c.a = _a; _target.SetColor(_property, c); }, _endValue, _duration, Lerp);
		}

		public static Tweener DOFloat(this Material _target, float _endValue, string _property, float _duration)
		{
			return Tweener.To(_target, () => _target.GetFloat(_property), _f => _target.SetFloat(_property, _f), _endValue, _duration, Lerp);
		}

		public static Tweener DOColor(this Material _target, Color _endValue, string _property, float _duration)
		{
			return Tweener.To(_target, () => _target.GetColor(_property), _c => _target.SetColor(_property, _c), _endValue, _duration, LerpColor);
		}

		#endregion

		public static int DOKill(this Component _target, bool _complete = false)
		{
			return DOTween.Kill(_target, _complete);
		}

		private static float Lerp(float _a, float _b, float _t)
		{
			return _a + (_b - _a) * _t;
		}

		private static Color LerpColor(Color _a, Color _b, float _t)
		{
			return new Color(Lerp(_a.r, _b.r, _t), Lerp(_a.g, _b.g, _t), Lerp(_a.b, _b.b, _t), Lerp(_a.a, _b.a, _t));
		}

		private static Vector3 CatmullRom(Vector3 _p0, Vector3 _p1, Vector3 _p2, Vector3 _p3, float _t)
		{
			float t2 = _t * _t;
			float t3 = t2 * _t;
			return (_p1 * 2f + (_p2 - _p0) * _t + (_p0 * 2f - _p1 * 5f + _p2 * 4f - _p3) * t2 + (_p1 * 3f - _p0 - _p2 * 3f + _p3) * t3) * 0.5f;
		}
	}
}
