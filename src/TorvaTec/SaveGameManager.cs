#region Using Statements
using System;
using System.IO;
using GarneRa.FSM;
using UnityEngine;
#endregion

namespace TorvaTec
{
	/// <summary>
	/// Saves the player's persistent data to a file under Application.persistentDataPath and,
	/// when signed in, to the cloud through ISavedGames. A load reads both and keeps the copy with
	/// the longer play time, the local one on a tie.
	/// </summary>
	public class SaveGameManager : MonoBehaviour
	{
		public const string SAVE_FILE_NAME = "savegame";
		public const string BACKUP_FILE_NAME = "savegame_backup";

		public static readonly int STATE_IDLE = GarneRa.utility.Enum.Init(0);
		public static readonly int STATE_LOADING = GarneRa.utility.Enum.Inc();
		public static readonly int STATE_SAVING = GarneRa.utility.Enum.Inc();

		private static SaveGameManager m_instance;

		private Action<PersistentPlayerData> m_loadCallback;
		private PersistentPlayerData m_localData;

		public static SaveGameManager Instance
		{
			get { return m_instance != null ? m_instance : (m_instance = FindObjectOfType<SaveGameManager>()); }
		}

		public FSM Fsm { get; private set; }

		public ISavedGames SavedGames { get; private set; }

		/// <summary>
		/// Calls back with the saved data, or null when there is none (the first launch).
		/// </summary>
		public void Load(Action<PersistentPlayerData> _callback)
		{
			LoadFile(SAVE_FILE_NAME, _callback);
		}

		public void LoadBackup(Action<PersistentPlayerData> _callback)
		{
			LoadFile(BACKUP_FILE_NAME, _callback);
		}

		public void Save(PersistentPlayerData _data)
		{
			byte[] bytes = _data.ToBytes();
			WriteLocal(SAVE_FILE_NAME, bytes);
			Fsm.SetState(STATE_SAVING);
			SavedGames.SaveGame(SAVE_FILE_NAME, OnCloudSaved, bytes, _data.PlayTime);
		}

		public void SaveBackup(PersistentPlayerData _data)
		{
			byte[] bytes = _data.ToBytes();
			WriteLocal(BACKUP_FILE_NAME, bytes);
			SavedGames.SaveBackup(BACKUP_FILE_NAME, OnCloudSaved, bytes, _data.PlayTime);
		}

		public static string GetLocalPath(string _fileName)
		{
			return Path.Combine(Application.persistentDataPath, _fileName + ".bytes");
		}

		private void LoadFile(string _fileName, Action<PersistentPlayerData> _callback)
		{
			m_loadCallback = _callback;
			string path = GetLocalPath(_fileName);
			m_localData = File.Exists(path) ? PersistentPlayerData.FromBytes(File.ReadAllBytes(path)) : null;
			Fsm.SetState(STATE_LOADING);

			SavedGames.FetchAllSavedGames((bool _success) =>
			{
				// Asked even when the file is not listed: Game Center loads the newest of the file's
				// conflicting copies.
				if (_success)
				{
					SavedGames.LoadGame(_fileName, OnCloudLoaded, () => LoadingDone(null));
				}
				else
				{
					LoadingDone(null);
				}
			});
		}

		private void OnCloudLoaded(string _fileName, byte[] _data)
		{
			LoadingDone(PersistentPlayerData.FromBytes(_data));
		}

		private void LoadingDone(PersistentPlayerData _cloudData)
		{
			PersistentPlayerData data = m_localData;
			if (_cloudData != null && (data == null || _cloudData.PlayTime > data.PlayTime))
			{
				data = _cloudData;
			}
			m_localData = null;
			Fsm.SetState(STATE_IDLE);

			Action<PersistentPlayerData> callback = m_loadCallback;
			m_loadCallback = null;
			if (callback != null)
			{
				callback(data);
			}
		}

		private void OnCloudSaved(bool _success)
		{
			if (Debug.isDebugBuild)
			{
				Debug.Log("cloud save " + (_success ? "done" : "failed"));
			}
		}

		/// <summary>
		/// Saving lasts while the back end saves; a save refused while another runs ends with it.
		/// </summary>
		private bool TransitionSavingDone()
		{
			return !SavedGames.SavingInProgress;
		}

		private static void WriteLocal(string _fileName, byte[] _bytes)
		{
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllBytes(GetLocalPath(_fileName), _bytes);
		}

		private void Awake()
		{
			m_instance = this;
			Fsm = new FSM("SaveGame");
			Fsm.AddState(STATE_IDLE, null, "IDLE");
			Fsm.AddState(STATE_LOADING, null, "LOADING");
			Fsm.AddState(STATE_SAVING, null, "SAVING");
			Fsm.AddTransition(STATE_SAVING, TransitionSavingDone, STATE_IDLE);
			Fsm.SetState(STATE_IDLE);

			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				SavedGames = gameObject.AddComponent<GameCenterSavedGame>();
			}
			else
			{
				SavedGames = gameObject.AddComponent<GooglePlaySavedGame>();
			}
		}

		private void Update()
		{
			Fsm.Update();

			// Play time runs while a save is loaded; the cloud keeps the copy played longest.
			PersistentPlayerData data = Game.Instance.Player.PersistentData;
			if (data != null)
			{
				data.PlayTime += Time.deltaTime;
			}
		}
	}
}
