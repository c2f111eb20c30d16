// Stands in for Master Audio (DarkTonic.MasterAudio.MasterAudio): no device here, so sounds, volumes and playlist changes are only recorded.
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
	public class MasterAudio : MonoBehaviour
	{
		private static readonly List<string> s_playedSounds = new List<string>();

		static MasterAudio()
		{
			EngineLoop.ResetEvent += () =>
			{
				s_playedSounds.Clear();
				MasterVolumeLevel = 1f;
				PlaylistMasterVolume = 1f;
				CurrentPlaylistName = null;
			};
		}

		// The sound groups asked for, in order.
		public static IList<string> PlayedSounds
		{
			get { return s_playedSounds; }
		}

		public static float MasterVolumeLevel { get; set; } = 1f;

		public static float PlaylistMasterVolume { get; set; } = 1f;

		public static string CurrentPlaylistName { get; private set; }

		public static bool PlaySoundAndForget(string _soundGroupName, float _volumePercentage = 1f, float? _pitch = null, float _delaySoundTime = 0f, string _variationName = null)
		{
			s_playedSounds.Add(_soundGroupName);
			return true;
		}

		public static void ChangePlaylistByName(string _playlistName, bool _start = true)
		{
			CurrentPlaylistName = _playlistName;
		}
	}
}
