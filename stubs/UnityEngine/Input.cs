// Stand-in for Unity's UnityEngine.Input: keys and mouse set by the start for a frame.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		static readonly HashSet<KeyCode> s_Pending = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_Pressed = new HashSet<KeyCode>();
		static bool s_MouseSet;
		static bool s_MouseTarget;
		static bool s_Mouse;
		static bool s_MouseDown;
		static bool s_MouseUp;

		public static Vector3 mousePosition { get; private set; }
		public static bool simulateMouseWithTouches { get; set; } = true;

		public static void PressKey(KeyCode _key) { s_Pending.Add(_key); }

		public static void SetMouse(Vector3 _position, bool _down)
		{
			mousePosition = _position;
			s_MouseSet = true;
			s_MouseTarget = _down;
		}

		public static bool GetKey(KeyCode _key) { return s_Pressed.Contains(_key); }
		public static bool GetKeyDown(KeyCode _key) { return s_Pressed.Contains(_key); }
		public static bool GetKeyUp(KeyCode _key) { return s_Pressed.Contains(_key); }
		public static bool GetMouseButton(int _button) { return _button == 0 && s_Mouse; }
		public static bool GetMouseButtonDown(int _button) { return _button == 0 && s_MouseDown; }
		public static bool GetMouseButtonUp(int _button) { return _button == 0 && s_MouseUp; }

		internal static void BeginFrame()
		{
			s_Pressed.UnionWith(s_Pending);
			s_Pending.Clear();
			s_MouseDown = s_MouseUp = false;
			if (s_MouseSet)
			{
				s_MouseDown = s_MouseTarget && !s_Mouse;
				s_MouseUp = !s_MouseTarget && s_Mouse;
				s_Mouse = s_MouseTarget;
				s_MouseSet = false;
			}
		}

		internal static void EndFrame()
		{
			s_Pressed.Clear();
			s_MouseDown = s_MouseUp = false;
		}

		internal static void Reset()
		{
			s_Pending.Clear();
			s_Pressed.Clear();
			s_MouseSet = s_MouseTarget = s_Mouse = s_MouseDown = s_MouseUp = false;
			mousePosition = Vector3.zero;
			simulateMouseWithTouches = true;
		}
	}
}
