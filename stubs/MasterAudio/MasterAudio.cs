// Stands in for Master Audio (DarkTonic.MasterAudio.MasterAudio): no device here, so nothing plays; the volumes are kept and each playlist change is logged.
using UnityEngine;

namespace DarkTonic.MasterAudio
{
	public class MasterAudio : MonoBehaviour
	{
		static MasterAudio()
		{
			EngineLoop.ResetEvent += () =>
			{
				MasterVolumeLevel = 1f;
				PlaylistMasterVolume = 1f;
			};
		}

		public static float MasterVolumeLevel { get; set; } = 1f;

		public static float PlaylistMasterVolume { get; set; } = 1f;

		public static bool PlaySoundAndForget(string _soundGroupName, float _volumePercentage = 1f, float? _pitch = null, float _delaySoundTime = 0f, string _variationName = null)
		{
			return true;
		}

		public static void ChangePlaylistByName(string _playlistName)
		{
			Debug.Log("MasterAudio: playlist " + _playlistName);
		}
	}
}
