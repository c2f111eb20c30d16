// Stand-in for Unity's UnityEngine.Input: keys pressed by the start for a frame; the mouse never moves.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// GetKey, GetKeyDown and GetKeyUp read one set, so a pressed key counts as down, held and up
	/// in that same frame, unlike Unity.
	/// </summary>
	public static class Input
	{
		static readonly HashSet<KeyCode> s_Pending = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_Pressed = new HashSet<KeyCode>();

		public static Vector3 mousePosition { get; }
		public static bool simulateMouseWithTouches { get; set; } = true;

		public static void PressKey(KeyCode _key) { s_Pending.Add(_key); }

		public static bool GetKey(KeyCode _key) { return s_Pressed.Contains(_key); }
		public static bool GetKeyDown(KeyCode _key) { return s_Pressed.Contains(_key); }
		public static bool GetKeyUp(KeyCode _key) { return s_Pressed.Contains(_key); }

		internal static void BeginFrame()
		{
			s_Pressed.UnionWith(s_Pending);
			s_Pending.Clear();
		}

		internal static void EndFrame()
		{
			s_Pressed.Clear();
		}

		internal static void Reset()
		{
			s_Pending.Clear();
			s_Pressed.Clear();
			simulateMouseWithTouches = true;
		}
	}
}
