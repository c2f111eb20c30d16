// Stand-in for Unity's UnityEngine.Application, RuntimePlatform and NetworkReachability.
using System;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		IPhonePlayer = 8, Android = 11
	}

	public enum NetworkReachability
	{
		NotReachable,
		ReachableViaLocalAreaNetwork = 2
	}

	public static class Application
	{
		static string s_PersistentDataPath;

		public static string persistentDataPath
		{
			get
			{
				string path = s_PersistentDataPath ?? Path.Combine(Directory.GetCurrentDirectory(), "PersistentData");
				Directory.CreateDirectory(path);
				return path;
			}
			// Unity's persistentDataPath is read-only. This one can be set, and otherwise lies in
			// a PersistentData folder under the current directory.
			set { s_PersistentDataPath = value; }
		}

		public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); } }
		public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
		public static int targetFrameRate { get; set; } = -1;
		public static string bundleIdentifier { get { return "com.example.game"; } }
		/// <summary>
		/// This always reports a local network, unlike Unity, which reports the real connection.
		/// </summary>
		public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }

		public static void Quit()
		{
			if (EngineLoop.QuitRequested)
				return;
			EngineLoop.QuitRequested = true;
			EngineLoop.SendApplicationQuit();
		}

		public static void OpenURL(string _url) { Debug.Log("OpenURL: " + _url); }
		public static void CaptureScreenshot(string _filename) { Debug.Log("CaptureScreenshot: " + _filename); }

		internal static void Reset()
		{
			s_PersistentDataPath = null;
			platform = RuntimePlatform.Android;
			targetFrameRate = -1;
		}
	}
}
