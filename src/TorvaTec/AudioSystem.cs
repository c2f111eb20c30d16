#region Using Statements
using DarkTonic.MasterAudio;
using UnityEngine;
#endregion

namespace TorvaTec
{
	/// <summary>
	/// Music and sound volumes through MasterAudio, and the music that follows the game: the menu
	/// playlist outside a match, and in a match calm, battle or danger from a MusicState.
	/// </summary>
	public class AudioSystem : MonoBehaviour
	{
		public const float BEATS_PER_MINUTE = 120f;

		public const string MUSIC_MENU = "Menu";
		public const string MUSIC_CALM = "Calm";
		public const string MUSIC_BATTLE = "Battle";
		public const string MUSIC_DANGER = "Danger";

		private static AudioSystem m_instance;

		private MusicState m_musicState;
		private Playfield m_playfield;
		private float m_musicStartTime;

		public static AudioSystem Instance
		{
			get { return m_instance != null ? m_instance : (m_instance = FindObjectOfType<AudioSystem>()); }
		}

		/// <summary>
		/// The playlist playing, null before the first change.
		/// </summary>
		public string CurrentMusic { get; private set; }

		/// <summary>
		/// The volume is kept in the player's data as well, so a save keeps it.
		/// </summary>
		public void SetMusicVolume(float _volume)
		{
			MasterAudio.PlaylistMasterVolume = _volume;
			PersistentPlayerData data = Game.Instance.Player.PersistentData;
			if (data != null)
			{
				data.TempMusicVolume = _volume;
			}
		}

		public float GetMusicVolume()
		{
			return MasterAudio.PlaylistMasterVolume;
		}

		public void SetSfxVolume(float _volume)
		{
			MasterAudio.MasterVolumeLevel = _volume;
			PersistentPlayerData data = Game.Instance.Player.PersistentData;
			if (data != null)
			{
				data.TempSfxVolume = _volume;
			}
		}

		public float GetSfxVolume()
		{
			return MasterAudio.MasterVolumeLevel;
		}

		/// <summary>
		/// Plays the music that fits the game now.
		/// </summary>
		public void TriggerMusicChange()
		{
			ChangeMusic(m_musicState != null ? GetMatchMusic() : MUSIC_MENU);
		}

		/// <summary>
		/// Seconds until the next beat of the music playing, counted from its start.
		/// </summary>
		public float getTimeToNextBeat()
		{
			float beat = 60f / BEATS_PER_MINUTE;
			return beat - (Time.unscaledTime - m_musicStartTime) % beat;
		}

		private string GetMatchMusic()
		{
			if (m_musicState.playerIsUnderAttack)
			{
				return MUSIC_DANGER;
			}
			return m_musicState.firstAttackHappened ? MUSIC_BATTLE : MUSIC_CALM;
		}

		private void ChangeMusic(string _music)
		{
			if (_music == CurrentMusic)
			{
				return;
			}
			CurrentMusic = _music;
			m_musicStartTime = Time.unscaledTime;
			MasterAudio.ChangePlaylistByName(_music);
		}

		private void Update()
		{
			Game game = Game.Instance;
			if (game.IsPlaying())
			{
				// A new playfield is a new match: its starting ownership is recorded once.
				if (m_musicState == null || m_playfield != game.Playfield)
				{
					m_playfield = game.Playfield;
					m_musicState = new MusicState();
					m_musicState.Reset();
				}
				m_musicState.Update();
				TriggerMusicChange();
			}
			else if (m_musicState != null && !game.IsPlayingOrPaused())
			{
				m_musicState = null;
				m_playfield = null;
				TriggerMusicChange();
			}
		}
	}
}
