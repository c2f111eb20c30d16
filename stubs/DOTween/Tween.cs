// Stands in for DOTween's tweens (DG.Tweening Tween, Tweener, Sequence, eases): interpolation from start values captured after the delay, loops, callbacks.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
	public delegate void TweenCallback();

	/// <summary>
	/// This stub's Ease holds only these values, while DOTween's Ease has many more, such as the
	/// Sine, Expo and Elastic families.
	/// </summary>
	public enum Ease { Linear, InQuad, OutQuad, InCubic, OutCubic, InOutCubic, OutSine, InCirc, OutCirc, OutBack, OutBounce }

	public enum LoopType { Restart, Yoyo }

	/// <summary>
	/// Only FastBeyond360 exists here; DOTween also has Fast, WorldAxisAdd and LocalAxisAdd.
	/// </summary>
	public enum RotateMode { FastBeyond360 }

	public enum PathType { CatmullRom }

	public enum PathMode { Full3D }

	/// <summary>
	/// Only Normal exists here; DOTween also has Late, Fixed and Manual updates.
	/// </summary>
	public enum UpdateType { Normal }

	public abstract class Tween
	{
		internal const float EPSILON = 1e-4f;
		internal object m_target;
		internal object m_id;
		internal float m_duration;
		internal float m_delay;
		internal int m_loops = 1;
		internal LoopType m_loopType;
		internal Ease m_ease = Ease.OutQuad;
		internal bool m_independentUpdate;
		internal TweenCallback m_onStart;
		internal TweenCallback m_onComplete;
		internal bool m_playing = true;
		internal bool m_started;
		internal bool m_completed;
		internal bool m_killed;
		internal bool m_nested;
		// Time since the tween was created or inserted, delay included.
		internal float m_elapsed;

		internal float FullDuration
		{
			get { return m_delay + m_duration * Math.Max(1, m_loops); }
		}

		internal void Goto(float _elapsed)
		{
			if (m_killed || m_completed)
				return;
			m_elapsed = _elapsed;
			// The tolerance keeps float sums of frame times from costing an extra frame.
			if (m_elapsed < m_delay - EPSILON)
				return;
			if (!m_started)
				Start();
			if (m_killed || m_completed)
				return;
			float time = Math.Max(0f, m_elapsed - m_delay);
			int loop = m_duration > 0f ? (int)(time / m_duration) : 0;
			if (m_duration <= 0f || (m_loops >= 0 && time >= m_duration * m_loops - EPSILON))
			{
				Finish();
				return;
			}
			Render(loop, (time - loop * m_duration) / m_duration);
		}

		internal void DoComplete()
		{
			if (m_killed || m_completed)
				return;
			if (!m_started)
				Start();
			Finish();
		}

		internal void DoKill(bool _complete)
		{
			if (m_killed)
				return;
			if (_complete)
				DoComplete();
			m_killed = true;
			DOTween.Remove(this);
		}

		private void Start()
		{
			m_started = true;
			Startup();
			Fire(m_onStart);
		}

		private void Finish()
		{
			m_completed = true;
			int lastLoop = m_loops > 0 ? m_loops - 1 : (m_duration > 0f ? (int)((m_elapsed - m_delay) / m_duration) : 0);
			Render(lastLoop, 1f);
			Fire(m_onComplete);
			if (!m_nested)
				DoKill(false);
		}

		private void Render(int _loop, float _position)
		{
			if (m_loopType == LoopType.Yoyo && _loop % 2 == 1)
				_position = 1f - _position;
			Apply(Evaluate(m_ease, _position), m_completed);
		}

		internal static void Fire(TweenCallback _callback)
		{
			if (_callback == null)
				return;
			try
			{
				_callback();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		// Captures the start values, once the delay is over.
		internal virtual void Startup()
		{
		}

		internal abstract void Apply(float _eased, bool _final);

		internal static float Evaluate(Ease _ease, float _t)
		{
			const float back = 1.70158f;
			switch (_ease)
			{
				case Ease.Linear: return _t;
				case Ease.InQuad: return _t * _t;
				case Ease.InCubic: return _t * _t * _t;
				case Ease.OutCubic: return 1f + (_t - 1f) * (_t - 1f) * (_t - 1f);
				case Ease.InOutCubic: return _t < 0.5f ? 4f * _t * _t * _t : 1f - (float)Math.Pow(-2f * _t + 2f, 3) / 2f;
				case Ease.OutSine: return (float)Math.Sin(_t * Math.PI / 2);
				case Ease.InCirc: return 1f - (float)Math.Sqrt(1f - _t * _t);
				case Ease.OutCirc: return (float)Math.Sqrt(1f - (_t - 1f) * (_t - 1f));
				case Ease.OutBack: return 1f + (back + 1f) * (_t - 1f) * (_t - 1f) * (_t - 1f) + back * (_t - 1f) * (_t - 1f);
				case Ease.OutBounce:
					if (_t < 1f / 2.75f) return 7.5625f * _t * _t;
					if (_t < 2f / 2.75f) { _t -= 1.5f / 2.75f; return 7.5625f * _t * _t + 0.75f; }
					if (_t < 2.5f / 2.75f) { _t -= 2.25f / 2.75f; return 7.5625f * _t * _t + 0.9375f; }
					_t -= 2.625f / 2.75f;
					return 7.5625f * _t * _t + 0.984375f;
				default: return 1f - (1f - _t) * (1f - _t);
			}
		}
	}

	public class Tweener : Tween
	{
		internal Action m_startup;
		internal Action<float> m_apply;
		internal Action m_from;
		internal Func<int, float> m_waypointPosition;

		internal Tweener(object _target, float _duration)
		{
			m_target = _target;
			m_duration = _duration;
			DOTween.Add(this);
		}

		internal static Tweener To<T>(object _target, Func<T> _getter, Action<T> _setter, T _endValue, float _duration, Func<T, T, float, T> _lerp)
		{
			T start = default(T);
			Tweener tweener = new Tweener(_target, _duration);
			tweener.m_startup = () => start = _getter();
			tweener.m_apply = p => _setter(_lerp(start, _endValue, p));
			tweener.m_from = () =>
			{
				T current = _getter();
				_setter(_endValue);
				_endValue = current;
			};
			return tweener;
		}

		internal override void Startup()
		{
			if (m_startup != null)
				m_startup();
		}

		internal override void Apply(float _eased, bool _final)
		{
			if (m_apply != null)
				m_apply(_eased);
		}
	}

	public sealed class Sequence : Tween
	{
		private struct Item
		{
			public float Time;
			public Tween Tween;
			public TweenCallback Callback;
		}

		private readonly List<Item> m_items = new List<Item>();
		private readonly HashSet<int> m_fired = new HashSet<int>();

		internal Sequence()
		{
			m_ease = Ease.Linear;
			DOTween.Add(this);
		}

		public Sequence Append(Tween _tween)
		{
			return Insert(m_duration, _tween);
		}

		/// <summary>
		/// Nothing checks whether the sequence has already started. DOTween ignores an insert into
		/// a started sequence, but this stub still adds the tween and stretches the duration.
		/// </summary>
		public Sequence Insert(float _atPosition, Tween _tween)
		{
			_tween.m_nested = true;
			DOTween.Remove(_tween);
			m_items.Add(new Item { Time = _atPosition, Tween = _tween });
			m_duration = Math.Max(m_duration, _atPosition + _tween.FullDuration);
			return this;
		}

		public Sequence InsertCallback(float _atPosition, TweenCallback _callback)
		{
			m_items.Add(new Item { Time = _atPosition, Callback = _callback });
			m_duration = Math.Max(m_duration, _atPosition);
			return this;
		}

		public Sequence AppendCallback(TweenCallback _callback)
		{
			return InsertCallback(m_duration, _callback);
		}

		internal override void Apply(float _eased, bool _final)
		{
			float time = _eased * m_duration;
			for (int i = 0; i < m_items.Count && !m_killed; ++i)
			{
				Item item = m_items[i];
				if (time < item.Time - EPSILON && !_final)
					continue;
				if (item.Tween != null)
				{
					if (_final)
						item.Tween.DoComplete();
					else
						item.Tween.Goto(time - item.Time);
				}
				else if (m_fired.Add(i))
				{
					Fire(item.Callback);
				}
			}
		}
	}

	public class TweenParams
	{
		internal int m_loops = 1;
		internal LoopType m_loopType;

		public TweenParams SetLoops(int _loops, LoopType _loopType = LoopType.Restart)
		{
			m_loops = _loops;
			m_loopType = _loopType;
			return this;
		}
	}
}
