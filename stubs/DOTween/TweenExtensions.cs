// Stands in for DOTween's settings and control extensions (DG.Tweening TweenSettingsExtensions, TweenExtensions); a null tween is ignored as in DOTween.
namespace DG.Tweening
{
	public static class TweenSettingsExtensions
	{
		public static T SetDelay<T>(this T _tween, float _delay) where T : Tween
		{
			_tween.m_delay = _delay;
			return _tween;
		}

		public static T SetEase<T>(this T _tween, Ease _ease) where T : Tween
		{
			_tween.m_ease = _ease;
			return _tween;
		}

		public static T SetLoops<T>(this T _tween, int _loops, LoopType _loopType = LoopType.Restart) where T : Tween
		{
			_tween.m_loops = _loops == 0 ? 1 : _loops;
			_tween.m_loopType = _loopType;
			return _tween;
		}

		public static T SetAs<T>(this T _tween, TweenParams _params) where T : Tween
		{
			return _tween.SetLoops(_params.m_loops, _params.m_loopType);
		}

		public static T SetId<T>(this T _tween, object _id) where T : Tween
		{
			_tween.m_id = _id;
			return _tween;
		}

		/// <summary>
		/// _recyclable is ignored in this stub. In DOTween it decides whether a killed tween is
		/// pooled for reuse.
		/// </summary>
		public static T SetRecyclable<T>(this T _tween, bool _recyclable) where T : Tween
		{
			return _tween;
		}

		/// <summary>
		/// _updateType is ignored and only the independent flag is stored, while DOTween also moves
		/// the tween to the update loop of that type.
		/// </summary>
		public static T SetUpdate<T>(this T _tween, UpdateType _updateType, bool _isIndependentUpdate) where T : Tween
		{
			_tween.m_independentUpdate = _isIndependentUpdate;
			return _tween;
		}

		public static T OnStart<T>(this T _tween, TweenCallback _action) where T : Tween
		{
			_tween.m_onStart = _action;
			return _tween;
		}

		public static T OnComplete<T>(this T _tween, TweenCallback _action) where T : Tween
		{
			_tween.m_onComplete = _action;
			return _tween;
		}

		// The target jumps to the given value at once and tweens back to where it was.
		public static Tweener From(this Tweener _tween)
		{
			if (_tween.m_from != null)
				_tween.m_from();
			return _tween;
		}
	}

	public static class TweenExtensions
	{
		public static void Kill(this Tween _tween, bool _complete = false)
		{
			if (_tween != null)
				_tween.DoKill(_complete);
		}

		public static T Play<T>(this T _tween) where T : Tween
		{
			if (_tween != null)
				_tween.m_playing = true;
			return _tween;
		}

		public static T Pause<T>(this T _tween) where T : Tween
		{
			if (_tween != null)
				_tween.m_playing = false;
			return _tween;
		}

		public static void GotoWaypoint(this Tween _tween, int _waypointIndex, bool _andPlay = false)
		{
			Tweener tweener = _tween as Tweener;
			if (tweener == null || tweener.m_waypointPosition == null || tweener.m_killed)
				return;
			if (!tweener.m_started)
				tweener.Goto(tweener.m_delay);
			tweener.Goto(tweener.m_delay + tweener.m_waypointPosition(_waypointIndex) * tweener.m_duration);
			tweener.m_playing = _andPlay;
		}
	}
}
