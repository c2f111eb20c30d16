// Stands in for DOTween's static control (DG.Tweening DOTween, DOVirtual): tweens are updated once a frame by UnityEngine.EngineLoop.FrameUpdate.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
	public static class DOTween
	{
		private static readonly List<Tween> s_tweens = new List<Tween>();

		/// <summary>
		/// Both capacities are ignored, as the stub keeps one growing list; DOTween presizes its
		/// tween pools with them.
		/// </summary>
		public static void SetTweensCapacity(int _tweenersCapacity, int _sequencesCapacity)
		{
		}

		public static Sequence Sequence()
		{
			return new Sequence();
		}

		public static int Kill(object _targetOrId, bool _complete = false)
		{
			return Each(_targetOrId, t => t.DoKill(_complete));
		}

		public static int KillAll(bool _complete = false)
		{
			return Each(null, t => t.DoKill(_complete));
		}

		public static int Pause(object _targetOrId)
		{
			return Each(_targetOrId, t => t.m_playing = false);
		}

		public static int Play(object _targetOrId)
		{
			return Each(_targetOrId, t => t.m_playing = true);
		}

		internal static void Add(Tween _tween)
		{
			s_tweens.Add(_tween);
			// Added again each time, so the updater survives an engine reset that drops handlers.
			EngineLoop.FrameUpdate -= Update;
			EngineLoop.FrameUpdate += Update;
			EngineLoop.ResetEvent -= Clear;
			EngineLoop.ResetEvent += Clear;
		}

		internal static void Remove(Tween _tween)
		{
			s_tweens.Remove(_tween);
		}

		private static int Each(object _targetOrId, Action<Tween> _action)
		{
			int count = 0;
			foreach (Tween tween in s_tweens.ToArray())
			{
				if (tween.m_killed)
					continue;
				if (_targetOrId != null && !ReferenceEquals(tween.m_target, _targetOrId) && !Equals(tween.m_id, _targetOrId))
					continue;
				_action(tween);
				count++;
			}
			return count;
		}

		private static void Update()
		{
			foreach (Tween tween in s_tweens.ToArray())
			{
				if (tween.m_killed || !tween.m_playing)
					continue;
				UnityEngine.Object target = tween.m_target as UnityEngine.Object;
				// A tween whose target was destroyed is dropped silently.
				if (!ReferenceEquals(target, null) && !target)
				{
					tween.DoKill(false);
					continue;
				}
				try
				{
					tween.Goto(tween.m_elapsed + (tween.m_independentUpdate ? Time.unscaledDeltaTime : Time.deltaTime));
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					tween.DoKill(false);
				}
			}
		}

		private static void Clear()
		{
			foreach (Tween tween in s_tweens)
				tween.m_killed = true;
			s_tweens.Clear();
		}
	}

	public static class DOVirtual
	{
		public static Tween DelayedCall(float _delay, TweenCallback _callback, bool _ignoreTimeScale = true)
		{
			Tweener tweener = new Tweener(null, _delay);
			tweener.m_ease = Ease.Linear;
			tweener.m_onComplete = _callback;
			tweener.m_independentUpdate = _ignoreTimeScale;
			return tweener;
		}
	}
}
