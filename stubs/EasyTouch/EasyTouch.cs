// Stands in for EasyTouch (HedgehogTeam.EasyTouch): the gesture events the game listens to, raised by the start through the Raise methods.
using UnityEngine;

namespace HedgehogTeam.EasyTouch
{
	public class EasyTouch : MonoBehaviour
	{
		public enum SwipeDirection { None, Left, Right }

		public delegate void GestureHandler(Gesture _gesture);

		public static event GestureHandler On_SimpleTap;
		public static event GestureHandler On_SwipeEnd;
		public static event GestureHandler On_TouchStart;
		public static event GestureHandler On_TouchDown;
		public static event GestureHandler On_TouchUp;
		public static event GestureHandler On_Pinch;

		static EasyTouch()
		{
			EngineLoop.ResetEvent += () =>
			{
				On_SimpleTap = On_SwipeEnd = On_TouchStart = On_TouchDown = On_TouchUp = null;
				On_Pinch = null;
			};
		}

		/// <summary>
		/// EasyTouch has no such public Raise methods: it raises these events from its own touch
		/// processing, which this stub lacks.
		/// </summary>
		public static void RaiseSimpleTap(Gesture _gesture) { On_SimpleTap?.Invoke(_gesture); }
		public static void RaiseSwipeEnd(Gesture _gesture) { On_SwipeEnd?.Invoke(_gesture); }
		public static void RaiseTouchStart(Gesture _gesture) { On_TouchStart?.Invoke(_gesture); }
		public static void RaiseTouchDown(Gesture _gesture) { On_TouchDown?.Invoke(_gesture); }
		public static void RaiseTouchUp(Gesture _gesture) { On_TouchUp?.Invoke(_gesture); }
		public static void RaisePinch(Gesture _gesture) { On_Pinch?.Invoke(_gesture); }
	}
}
