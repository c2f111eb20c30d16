/*
 * Stores and loads game data through the ISN_GameSaves cloud saved-games service.
 * FetchAllSavedGames rebuilds a per-name cache in m_gameSaves and moves any name that came back
 * with more than one save into m_savesConflicts. LoadGame only reads these caches, so a fetch has
 * to run first; it loads either the single cached save or the newest conflicting one. A successful
 * load of a conflicting name also starts a resolution with the loaded data, and the resolved save
 * then goes back into m_gameSaves. Saves and loads each allow one call in flight, tracked by a
 * flag and a countdown that Update decrements, so a missing reply ends in a failure callback.
 */
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

namespace TorvaTec
{
	public class GameCenterSavedGame : MonoBehaviour, ISavedGames
	{
		/// <summary>
		/// Seconds that Update counts down before a pending save is reported as failed. Its handler
		/// is detached at that point, so a reply arriving later is ignored.
		/// </summary>
		public const float SAVE_TIMEOUT = 15f;

		public const float LOAD_TIMEOUT = 15f;

		/// <summary>
		/// Holds names with exactly one save after CheckSavesForDuplicates, plus names that
		/// ActionConflictResolved adds back.
		/// </summary>
		private Dictionary<string, List<GK_SavedGame>> m_gameSaves = new Dictionary<string, List<GK_SavedGame>>();

		/// <summary>
		/// Holds names the fetch returned more than once. An entry stays until a resolution
		/// succeeds or DeleteFile removes it.
		/// </summary>
		private Dictionary<string, List<GK_SavedGame>> m_savesConflicts = new Dictionary<string, List<GK_SavedGame>>();

		private Action<string, byte[]> m_gameDataLoaded;

		private Action m_gameDataLoadFailed;

		private Action<bool> m_gameDataSaved;

		private Action<bool> m_backupDataSaved;

		private Action<bool> m_fetchedAllSavedGames;

		public bool SavingInProgress { get; private set; }

		public bool LoadingInProgress { get; private set; }

		public bool ConnectedToCloud;

		private float m_saveWaitTimeOut;

		private float m_loadWaitTimeOut;

		private string m_saveFileName;

		private string m_loadFileName;

		private string m_backupFileName;

		/// <summary>
		/// Holds the save whose ActionDataLoaded handler is attached during a load, so that Update
		/// can detach it on timeout.
		/// </summary>
		private GK_SavedGame m_loadSavedGame;

		/// <summary>
		/// Fails at once when offline or when a save is already running. The handler is attached
		/// per call and detached in ActionGameSaveResult or at the timeout, so each save gets
		/// exactly one result.
		/// </summary>
		public void SaveGame(string _fileName, Action<bool> _savedDataCallback, byte[] _data, float _playTime)
		{
			if (!Game.Instance.ConnectedToCloud)
			{
				_savedDataCallback(false);
				Debug.Log("SaveGame: Not connected to cloud!!");
				return;
			}
			if (SavingInProgress)
			{
				_savedDataCallback(false);
				Debug.Log("Save still in progress - cannot save again!");
				return;
			}
			ISN_GameSaves.ActionGameSaved += ActionGameSaveResult;
			m_saveWaitTimeOut = SAVE_TIMEOUT;
			SavingInProgress = true;
			m_gameDataSaved = _savedDataCallback;
			m_saveFileName = _fileName;
			ISN_GameSaves.Instance.SaveGame(_data, _fileName);
		}

		/// <summary>
		/// This path has no in-progress guard and no timeout. It shares the ActionGameSaved event
		/// with SaveGame, so each handler takes only the results for its own file name.
		/// </summary>
		public void SaveBackup(string _filename, Action<bool> _savedDataCallback, byte[] _data, float _playTime)
		{
			ISN_GameSaves.ActionGameSaved += ActionGameSaveResultBackup;
			m_backupDataSaved = _savedDataCallback;
			m_backupFileName = _filename;
			ISN_GameSaves.Instance.SaveGame(_data, _filename);
		}

		private void ActionGameSaveResultBackup(GK_SaveResult _result)
		{
			// ActionGameSaved is shared with SaveGame, so a result for another name leaves this
			// handler attached. A result with no SavedGame counts as this backup's result.
			if (_result.SavedGame != null && _result.SavedGame.Name != m_backupFileName)
			{
				return;
			}
			ISN_GameSaves.ActionGameSaved -= ActionGameSaveResultBackup;
			m_backupDataSaved(_result.IsSucceeded);
			Debug.Log("saved file in cloud with filename: " + m_backupFileName);
		}

		/// <summary>
		/// Every early exit reports through this call's failure callback only; the callbacks of a
		/// load in progress stay.
		/// </summary>
		public void LoadGame(string _fileName, Action<string, byte[]> _loadDataCallback, Action _loadDataFailedCallback)
		{
			if (!Game.Instance.ConnectedToCloud)
			{
				Debug.Log("SaveGame: Not connected to cloud!!");
				if (_loadDataFailedCallback != null)
				{
					_loadDataFailedCallback();
				}
				return;
			}
			if (LoadingInProgress)
			{
				Debug.Log("Loading  in progress - cannot load again!");
				if (_loadDataFailedCallback != null)
				{
					_loadDataFailedCallback();
				}
				return;
			}
			m_gameDataLoaded = _loadDataCallback;
			m_gameDataLoadFailed = _loadDataFailedCallback;
			m_loadFileName = _fileName;
			LoadingInProgress = true;
			m_loadWaitTimeOut = LOAD_TIMEOUT;
			// While the file name has conflicting saves, the newest of them is loaded.
			List<GK_SavedGame> currentConflict = GetCurrentConflict(_fileName);
			GK_SavedGame savedGame;
			if (currentConflict != null)
			{
				savedGame = GetNewestSaveGame(currentConflict);
			}
			else
			{
				List<GK_SavedGame> saves;
				// After a fetch each list in m_gameSaves has one entry, so saves[0] is the only
				// save for the name.
				savedGame = m_gameSaves.TryGetValue(_fileName, out saves) ? saves[0] : null;
			}
			if (savedGame != null)
			{
				Debug.Log("Savegames fetched - Loading  data");
				m_loadSavedGame = savedGame;
				savedGame.ActionDataLoaded += ActionGameSaveLoaded;
				savedGame.LoadData();
				return;
			}
			// With nothing cached for the name, the flag is cleared at once so the next LoadGame
			// is not refused.
			LoadingInProgress = false;
			Debug.Log("Savegames fetched - no savegames found");
			if (m_gameDataLoadFailed != null)
			{
				m_gameDataLoadFailed();
				m_gameDataLoaded = null;
				m_gameDataLoadFailed = null;
			}
		}

		public void FetchAllSavedGames(Action<bool> _fetchedAllSaveGames)
		{
			if (!Game.Instance.ConnectedToCloud)
			{
				_fetchedAllSaveGames(false);
				return;
			}
			m_fetchedAllSavedGames = _fetchedAllSaveGames;
			ISN_GameSaves.ActionSavesFetched += ActionAvailableGameSavesLoaded;
			ISN_GameSaves.Instance.FetchSavedGames();
		}

		public bool FileExists(string _fileName)
		{
			if (!Game.Instance.ConnectedToCloud)
			{
				return false;
			}
			foreach (KeyValuePair<string, List<GK_SavedGame>> gameSafe in m_gameSaves)
			{
				if (gameSafe.Key == _fileName)
				{
					return true;
				}
			}
			// A conflicting name also counts as existing, because it is held only in
			// m_savesConflicts.
			return m_savesConflicts.ContainsKey(_fileName);
		}

		public void DeleteFile(string _name)
		{
			if (Game.Instance.ConnectedToCloud)
			{
				ISN_GameSaves.ActionSaveRemoved += SaveGameWasRemoved;
				ISN_GameSaves.Instance.DeleteSavedGame(_name);
				// The local caches are dropped without waiting for the removal result;
				// SaveGameWasRemoved only detaches itself.
				m_gameSaves.Remove(_name);
				m_savesConflicts.Remove(_name);
			}
		}

		public int NumSavedGamesAvailable()
		{
			if (m_gameSaves == null)
			{
				return 0;
			}
			return m_gameSaves.Count;
		}

		private void SaveGameWasRemoved(GK_SaveRemoveResult _result)
		{
			ISN_GameSaves.ActionSaveRemoved -= SaveGameWasRemoved;
		}

		private void Awake()
		{
			SavingInProgress = false;
			LoadingInProgress = false;
		}

		private void Update()
		{
			if (LoadingInProgress)
			{
				// At 60 frames per second each frame subtracts about 0.0167, so 15 seconds reach
				// zero after about 900 frames.
				m_loadWaitTimeOut -= Time.deltaTime;
				if (m_loadWaitTimeOut <= 0f)
				{
					LoadingInProgress = false;
					// Detaching here keeps a late reply from reaching ActionGameSaveLoaded after
					// the failure callback has already run.
					m_loadSavedGame.ActionDataLoaded -= ActionGameSaveLoaded;
					if (m_gameDataLoadFailed != null)
					{
						m_gameDataLoadFailed();
						m_gameDataLoaded = null;
						m_gameDataLoadFailed = null;
						Debug.Log("cloud loading timed out");
					}
				}
			}
			if (SavingInProgress)
			{
				m_saveWaitTimeOut -= Time.deltaTime;
				if (m_saveWaitTimeOut <= 0f)
				{
					SavingInProgress = false;
					// Detaching here means a save result arriving after the timeout no longer
					// reaches ActionGameSaveResult.
					ISN_GameSaves.ActionGameSaved -= ActionGameSaveResult;
					if (m_gameDataSaved != null)
					{
						m_gameDataSaved(false);
						m_gameDataSaved = null;
						Debug.Log("cloud saveing timed out");
					}
				}
			}
		}

		private void ActionAvailableGameSavesLoaded(GK_FetchResult _result)
		{
			ISN_GameSaves.ActionSavesFetched -= ActionAvailableGameSavesLoaded;
			if (!_result.IsSucceeded)
			{
				Debug.Log("Failed: " + _result.Error.Description + " with code " + _result.Error.Code);
				if (m_fetchedAllSavedGames != null)
				{
					m_fetchedAllSavedGames(false);
					m_fetchedAllSavedGames = null;
				}
				return;
			}
			// The cache is rebuilt from scratch on each fetch, but m_savesConflicts is not
			// cleared, so conflicts from an earlier fetch stay.
			m_gameSaves.Clear();
			foreach (GK_SavedGame savedGame in _result.SavedGames)
			{
				if (!m_gameSaves.ContainsKey(savedGame.Name))
				{
					m_gameSaves.Add(savedGame.Name, new List<GK_SavedGame>());
				}
				// For example, a fetch returning "slot" twice and "opts" once gives {slot:[a,b],
				// opts:[c]} before the duplicate check.
				m_gameSaves[savedGame.Name].Add(savedGame);
			}
			CheckSavesForDuplicates();
			if (m_fetchedAllSavedGames != null)
			{
				m_fetchedAllSavedGames(true);
				m_fetchedAllSavedGames = null;
			}
		}

		private void CheckSavesForDuplicates()
		{
			// The loop runs over a copy because removing keys from m_gameSaves while enumerating
			// it would throw. Continuing the example, "slot" moves to conflicts and "opts" stays.
			// An existing conflict entry is kept rather than replaced by the new list.
			Dictionary<string, List<GK_SavedGame>> savesCopy = new Dictionary<string, List<GK_SavedGame>>(m_gameSaves);
			foreach (KeyValuePair<string, List<GK_SavedGame>> item in savesCopy)
			{
				if (item.Value.Count > 1)
				{
					if (!m_savesConflicts.ContainsKey(item.Key))
					{
						m_savesConflicts.Add(item.Key, item.Value);
					}
					m_gameSaves.Remove(item.Key);
				}
			}
		}

		/// <summary>
		/// Returns the conflict list of the file name, or null when it has none.
		/// </summary>
		private List<GK_SavedGame> GetCurrentConflict(string _fileName)
		{
			List<GK_SavedGame> value;
			return m_savesConflicts.TryGetValue(_fileName, out value) ? value : null;
		}

		/// <summary>
		/// Picks the latest ModificationDate in the conflict list. On a tie the first one seen
		/// wins, because only strictly newer dates replace it.
		/// </summary>
		private GK_SavedGame GetNewestSaveGame(List<GK_SavedGame> _conflict)
		{
			// An empty list, or one where every date equals DateTime.MinValue, yields null, and
			// LoadGame then reports failure.
			DateTime newestDate = DateTime.MinValue;
			GK_SavedGame newest = null;
			foreach (GK_SavedGame item in _conflict)
			{
				if (item.ModificationDate > newestDate)
				{
					newestDate = item.ModificationDate;
					newest = item;
				}
			}
			return newest;
		}

		private void ActionGameSaveLoaded(GK_SaveDataLoaded _result)
		{
			// The flag is cleared before the result is checked, so both success and failure end
			// the load.
			LoadingInProgress = false;
			_result.SavedGame.ActionDataLoaded -= ActionGameSaveLoaded;
			if (_result.IsFailed)
			{
				if (m_gameDataLoadFailed != null)
				{
					m_gameDataLoadFailed();
					m_gameDataLoaded = null;
					m_gameDataLoadFailed = null;
				}
				return;
			}
			List<GK_SavedGame> currentConflict = GetCurrentConflict(_result.SavedGame.Name);
			if (currentConflict != null)
			{
				// Resolution uses the data just loaded, which is the newest conflicting save. It
				// runs alongside, and the caller receives the data below without waiting for it.
				ISN_GameSaves.ActionSavesResolved += ActionConflictResolved;
				ISN_GameSaves.Instance.ResolveConflictingSavedGames(currentConflict, _result.SavedGame.Data);
				Debug.Log("GameCenter Load -> Resolving save game conflicts!");
			}
			if (m_gameDataLoaded != null)
			{
				Debug.Log("loading done " + m_loadFileName + " result: " + _result.SavedGame.Data);
				m_gameDataLoaded(m_loadFileName, _result.SavedGame.Data);
				m_gameDataLoaded = null;
				m_gameDataLoadFailed = null;
			}
		}

		private void ActionGameSaveResult(GK_SaveResult _result)
		{
			// Results for another file name, such as a backup, are skipped and this handler stays
			// attached.
			if (_result.SavedGame != null && _result.SavedGame.Name != m_saveFileName)
			{
				return;
			}
			SavingInProgress = false;
			ISN_GameSaves.ActionGameSaved -= ActionGameSaveResult;
			if (m_gameDataSaved != null)
			{
				m_gameDataSaved(_result.IsSucceeded);
				m_gameDataSaved = null;
			}
			Debug.Log("saved file in cloud with filename: " + m_saveFileName);
		}

		private void ActionConflictResolved(GK_SavesResolveResult _result)
		{
			ISN_GameSaves.ActionSavesResolved -= ActionConflictResolved;
			if (_result.IsSucceeded)
			{
				Debug.Log("Conflict resolved");
				foreach (GK_SavedGame savedGame in _result.SavedGames)
				{
					// The conflict entry is dropped, and the resolved save is added only when the
					// name is absent, so an existing cache entry is kept.
					m_savesConflicts.Remove(savedGame.Name);
					if (!m_gameSaves.ContainsKey(savedGame.Name))
					{
						m_gameSaves.Add(savedGame.Name, new List<GK_SavedGame>());
						m_gameSaves[savedGame.Name].Add(savedGame);
					}
				}
			}
			else
			{
				Debug.Log("Conflict resolve failed: " + _result.Error.Description);
			}
		}
	}
}
