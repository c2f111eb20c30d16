/*
 * Wraps the Google Play Games saved-game client in a Unity component that loads, saves, backs up,
 * lists and deletes cloud save files for a signed-in user. Load and save each open the file with
 * automatic conflict resolution and then read or commit it, with one load and one save allowed in
 * flight at a time. Shared fields hold the caller's callbacks, the last opened file's metadata and
 * the fetched file list. Update counts down a per-operation timeout and fails the pending callback
 * when it expires. Request counters captured in each reply closure make replies from superseded
 * requests be ignored.
 */
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace TorvaTec
{
    //****************************************************************************/
    //------------------CLASS: GooglePlaySavedGame------------------------------/
    //****************************************************************************/
    public class GooglePlaySavedGame : MonoBehaviour
        , ISavedGames
    {
        /// <summary>
        /// Seconds, counted down by Time.deltaTime in Update; a save still pending after this long
        /// is reported as failed.
        /// </summary>
        public const float SAVE_TIMEOUT = 15;
        public const float LOAD_TIMEOUT = 15;

        /// <summary>
        /// Caller callbacks held from the request until a reply or timeout; the load and save ones
        /// are nulled after firing, so each fires at most once per request.
        /// </summary>
        Action<string ,byte[]>                                   m_gameDataLoaded;
        Action                                                  m_gameDataLoadFailed;
        Action<bool>                                            m_gameDataSaved;
        Action<bool>                                            m_fetchedAllSavedGames;

        float                                                   m_saveWaitTimeOut;
        float                                                   m_loadWaitTimeOut;

        /// <summary>
        /// Metadata of the last file opened by a successful load or save open; SaveGame commits
        /// straight to it when it is still open and has the same filename.
        /// </summary>
        ISavedGameMetadata                                      m_saveGame;
        /// <summary>
        /// Bytes waiting for the save open to finish, since the open reply carries no data.
        /// </summary>
        byte[]                                                  m_saveData;
        /// <summary>
        /// Play time truncated to whole units and later read as milliseconds, e.g. 1234.9 becomes
        /// 1234 and then a TimeSpan of 1.234 seconds.
        /// </summary>
        long                                                    m_totalPlayTime;

        //load info
        string                                                  m_fileName = null;

        // Counted up by each save and load, so a late reply to an earlier one is dropped.
        int                                                     m_saveRequest;
        int                                                     m_loadRequest;

        /// <summary>
        /// Stays null until a FetchAllSavedGames reply arrives, so the lookup, delete and count
        /// methods treat a missing fetch as no files.
        /// </summary>
        List<ISavedGameMetadata>                                m_savedGameList = null;


        // public
        public bool SavingInProgress { get; private set; } = false;
        public bool LoadingInProgress { get; private set; } = false;
        /// <summary>
        /// Set by any fetch reply, including a failed one.
        /// </summary>
        public bool FetchedAllSaves { get; private set; } = false;

        // functions
        public void LoadGame(string _filename, Action<string, byte[]> _loadDataCallback, Action _loadGameDataFailed)
        {
            //check if signed in
            if(!Social.localUser.authenticated)
            {
                // Each early exit fails this call only; the callbacks of a load in progress stay.
                if(_loadGameDataFailed != null)
                {
                    _loadGameDataFailed();
                }
                return;
            }
            //check if loading already
            if( LoadingInProgress )
            {
                if(Debug.isDebugBuild)
                {
                    Debug.Log("Loading  in progress - cannot load again!");
                }
                if(_loadGameDataFailed != null)
                {
                    _loadGameDataFailed();
                }
                return;
            }
            //actions
            LoadingInProgress = true;
            m_fileName = _filename;
            m_gameDataLoaded = _loadDataCallback;
            m_gameDataLoadFailed = _loadGameDataFailed;
            // The closure keeps this number; a reply is handled only if no later LoadGame has
            // bumped the counter since.
            int request = ++m_loadRequest;

            m_loadWaitTimeOut = LOAD_TIMEOUT;
            ISavedGameClient saveClient = PlayGamesPlatform.Instance.SavedGame;
            // Reads from the network only; the plugin resolves conflicts between versions by
            // keeping the one with the longest play time.
            saveClient.OpenWithAutomaticConflictResolution(_filename, DataSource.ReadNetworkOnly, ConflictResolutionStrategy.UseLongestPlaytime, delegate (SavedGameRequestStatus _status, ISavedGameMetadata _saveGame)
            {
                if(request == m_loadRequest)
                {
                    OnSavedGameOpened(_status, _saveGame);
                }
            });
        }

        /// <summary>
        /// Searches only the cached list from the last fetch, so a file saved since then is not
        /// found until the list is fetched again.
        /// </summary>
        public bool FileExists(string _fileName)
        {
            if(!Social.localUser.authenticated)
            {
                return false;
            }
            if(m_savedGameList == null)
            {
                return false;
            }
            //check list
            foreach(ISavedGameMetadata metaData in m_savedGameList)
            {
                if(metaData.Filename == _fileName)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Deletion takes two steps: the file is opened here and deleted in OnDeleteOpenedSaveGame.
        /// No result is reported, and nothing happens if the list has not been fetched or has no
        /// entry with that name.
        /// </summary>
        public void DeleteFile(string _filename)
        {
            if(!Social.localUser.authenticated)
            {
                return;
            }
            if( m_savedGameList == null)
            {
                return;
            }

            ISavedGameClient saveClient = PlayGamesPlatform.Instance.SavedGame;
            foreach(ISavedGameMetadata metaData in m_savedGameList)
            {
                if(metaData.Filename == _filename)
                {
                    //file found - load game and delete
                    saveClient.OpenWithAutomaticConflictResolution(_filename, DataSource.ReadNetworkOnly, ConflictResolutionStrategy.UseLongestPlaytime, OnDeleteOpenedSaveGame);
                    return;
                }
            } //for all files
            if(Debug.isDebugBuild)
            {
                Debug.Log(_filename + " not found in cloud savelist");
            }
        }

        /// <summary>
        /// The callback is invoked at once with false when the user is not signed in; otherwise it
        /// is stored and invoked when the fetch replies.
        /// </summary>
        public void FetchAllSavedGames(Action<bool> _fetchedAllSavedGames)
        {

            if(!Social.localUser.authenticated)
            {
                _fetchedAllSavedGames(false);
                return;
            }
            m_fetchedAllSavedGames = _fetchedAllSavedGames;
            ISavedGameClient saveClient = PlayGamesPlatform.Instance.SavedGame;
            // The reply replaces the cached list and invokes the stored callback.
            saveClient.FetchAllSavedGames(DataSource.ReadNetworkOnly, FetchedAllSavedGames);
        }

        public int NumSavedGamesAvailable()
        {
            if(m_savedGameList == null)
            {
                return 0;
            }
            return m_savedGameList.Count;
        }

        /// <summary>
        /// The list is taken as returned even when the status is not Success; only the callback's
        /// argument shows the failure.
        /// </summary>
        void FetchedAllSavedGames(SavedGameRequestStatus _status, List<ISavedGameMetadata> _savedGameMetaData)
        {
            FetchedAllSaves = true;

            m_savedGameList = _savedGameMetaData;
            m_fetchedAllSavedGames(_status == SavedGameRequestStatus.Success);
        }

        /// <summary>
        /// Play time is passed as a float and truncated to a long before use; a second save while
        /// one is pending fails at once and leaves the pending one untouched.
        /// </summary>
        public void SaveGame(string _filename, Action<bool> _savedDataCallback, byte[] _data, float _playTime)
        {
            if(!Social.localUser.authenticated)
            {
                if(_savedDataCallback != null)
                {
                    _savedDataCallback(false);
                }
                return;
            }
            if(SavingInProgress)
            {
                if(Debug.isDebugBuild)
                {
                    Debug.Log("Save still in progress - cannot save again!");
                }
                if(_savedDataCallback != null)
                {
                    _savedDataCallback(false);
                }
                return;
            }

            //timeout save
            m_saveWaitTimeOut = SAVE_TIMEOUT;
            SavingInProgress = true;
            m_gameDataSaved = _savedDataCallback;
            // Both the open reply and the commit reply check this number, so one counter guards
            // the whole save chain.
            int request = ++m_saveRequest;
            m_totalPlayTime = (long)_playTime;

            //if the current game is open for this file reuse it
            if(m_saveGame == null || !m_saveGame.IsOpen || m_saveGame.Filename != _filename)
            {
                // The open reply reads the bytes from this field.
                m_saveData = _data;

                //open savegame with cloud
                ISavedGameClient saveClient = PlayGamesPlatform.Instance.SavedGame;
                saveClient.OpenWithAutomaticConflictResolution(_filename, DataSource.ReadNetworkOnly, ConflictResolutionStrategy.UseLongestPlaytime, delegate (SavedGameRequestStatus _status, ISavedGameMetadata _saveGame)
                {
                    if(request == m_saveRequest)
                    {
                        OnSavedGameOpenedForSave(_status, _saveGame);
                    }
                });
            }
            else
            {
                // Reuse path: no open round trip, so the commit reply alone ends the save.
                SaveGameToCloud(m_saveGame, _data, TimeSpan.FromMilliseconds(m_totalPlayTime));
            }
        }
        /// <summary>
        /// A standalone save that does not touch SavingInProgress, the timeout, the request counter
        /// or the cached metadata, so it can run alongside a normal save. The callback is invoked
        /// with no null check on every path.
        /// </summary>
        public void SaveBackup(string _filename, Action<bool> _savedDataCallback, byte[] _data, float _playTime)
        {
            if(!Social.localUser.authenticated)
            {
                _savedDataCallback(false);
                return;
            }
            long totalPlayTime = (long)_playTime;
            ISavedGameClient saveClient = PlayGamesPlatform.Instance.SavedGame;
            saveClient.OpenWithAutomaticConflictResolution(_filename, DataSource.ReadNetworkOnly, ConflictResolutionStrategy.UseLongestPlaytime, delegate (SavedGameRequestStatus _status, ISavedGameMetadata _saveGame) 
            {
                if(_status != SavedGameRequestStatus.Success)
                {
                    if(Debug.isDebugBuild)
                    {
                        Debug.Log("Backup save failed! " + _status.ToString());
                    }
                    _savedDataCallback(false);
                    return;
                }
                //update backup save game
                SavedGameMetadataUpdate.Builder builder = new SavedGameMetadataUpdate.Builder();
                // Same metadata as a normal save, but the description marks it as a backup and
                // stamps the local time.
                SavedGameMetadataUpdate updatedMetadata = builder
                    .WithUpdatedPlayedTime(TimeSpan.FromMilliseconds(totalPlayTime))
                    .WithUpdatedDescription("Backup save game at " + DateTime.Now.ToString("MM/dd/yyyy H:mm:ss"))
                    .Build();
                // Commits to the metadata just opened, not to m_saveGame, and reports only whether
                // the commit succeeded.
                saveClient.CommitUpdate(_saveGame, updatedMetadata, _data,delegate(SavedGameRequestStatus _saveStatus, ISavedGameMetadata _gameData)
                {
                    _savedDataCallback(_saveStatus == SavedGameRequestStatus.Success);
                });
            });
        }

        /// <summary>
        /// Chooses the version with the larger total play time; on a tie the second one wins, e.g.
        /// 2500 ms against 1200 ms picks the first.
        /// </summary>
        private void ResolveConflict(IConflictResolver _resolver
        , ISavedGameMetadata _metadata1
        , byte[] _data1
        , ISavedGameMetadata _metadata2
        , byte[] _data2)
        {
            if(Debug.isDebugBuild)
            {
                // The log prints only the Milliseconds component (0 to 999), while the choice
                // below compares TotalMilliseconds.
                Debug.Log("numstars file 1: " + _metadata1.TotalTimePlayed.Milliseconds + " numstars file 2: " + _metadata2.TotalTimePlayed.Milliseconds);
            }
            _resolver.ChooseMetadata(_metadata1.TotalTimePlayed.TotalMilliseconds > _metadata2.TotalTimePlayed.TotalMilliseconds ? _metadata1 : _metadata2);
        }

        /// <summary>
        /// On success the opened metadata is cached so a following save to the same file can skip
        /// the open; on failure the save ends here and its callback gets false.
        /// </summary>
        private void OnSavedGameOpenedForSave(SavedGameRequestStatus _status, ISavedGameMetadata _saveGame)
        {
            //check succes
            if(_status == SavedGameRequestStatus.Success)
            {
                if(Debug.isDebugBuild)
                {
                    Debug.Log("Saved game opened for saving!");
                }

                // The commit in SaveGameToCloud writes to this cached metadata.
                m_saveGame = _saveGame;

                SaveGameToCloud(m_saveGame, m_saveData, TimeSpan.FromMilliseconds(m_totalPlayTime));
                return;
            }
            else
            {
                Debug.Log("Error - opening for saving did not work!");
                SavingInProgress = false;
                if(m_gameDataSaved != null)
                {
                    m_gameDataSaved(false);
                    m_gameDataSaved = null;
                }
            }
        }

        /// <summary>
        /// After a successful open the read keeps LoadingInProgress set; after a failed open the
        /// flag is cleared and the failure callback fires.
        /// </summary>
        private void OnSavedGameOpened(SavedGameRequestStatus _status, ISavedGameMetadata _saveGame)
        {
            if(_status == SavedGameRequestStatus.Success)
            {
                // Caching the loaded file lets a later SaveGame with the same filename commit
                // without reopening it.
                m_saveGame = _saveGame;
                LoadGameFromCloud(m_saveGame);
            }
            else
            {
                if(Debug.isDebugBuild)
                {
                    Debug.Log("opening savegame failed: " + _status);
                }
                LoadingInProgress = false;
                if(m_gameDataLoadFailed != null)
                {
                    m_gameDataLoadFailed();
                    m_gameDataLoaded = null;
                    m_gameDataLoadFailed = null;
                }
            }
        }

        /// <summary>
        /// Removes every cached entry with the deleted file's name, so FileExists and
        /// NumSavedGamesAvailable change without a new fetch.
        /// </summary>
        private void OnDeleteOpenedSaveGame(SavedGameRequestStatus _status, ISavedGameMetadata _saveGame)
        {
            if(_status == SavedGameRequestStatus.Success)
            {
                PlayGamesPlatform.Instance.SavedGame.Delete(_saveGame);
                m_savedGameList.RemoveAll(_metaData => _metaData.Filename == _saveGame.Filename);
            }
            else
            {
                Debug.Log("deleting file failed");
            }
        }

        /// <summary>
        /// Reads the current counter rather than bumping it, so the commit shares the request
        /// number that SaveGame took.
        /// </summary>
        void SaveGameToCloud(ISavedGameMetadata _saveGame, byte[] _data, TimeSpan _totalPlayTime)
        {
            SavedGameMetadataUpdate.Builder builder = new SavedGameMetadataUpdate.Builder();
            SavedGameMetadataUpdate updatedMetadata = builder
                .WithUpdatedPlayedTime(_totalPlayTime)
                .WithUpdatedDescription("Saved game at " + DateTime.Now.ToString("MM/dd/yyyy H:mm:ss") )
                .Build();

            int request = m_saveRequest;
            // The closure drops the write reply if a newer SaveGame has started in the meantime.
            PlayGamesPlatform.Instance.SavedGame.CommitUpdate(_saveGame, updatedMetadata, _data, delegate (SavedGameRequestStatus _status, ISavedGameMetadata _game)
            {
                if(request == m_saveRequest)
                {
                    OnSavedGameWritten(_status, _game);
                }
            });
        }
        /// <summary>
        /// Ends the save whatever the status: the flag is cleared and the callback receives whether
        /// the commit succeeded.
        /// </summary>
        public void OnSavedGameWritten(SavedGameRequestStatus _status, ISavedGameMetadata _game)
        {
            if(_status != SavedGameRequestStatus.Success)
            {
                Debug.Log("Error -" + _status.ToString());
            }

            SavingInProgress = false;
            if(m_gameDataSaved != null)
            {
                m_gameDataSaved(_status == SavedGameRequestStatus.Success);
                m_gameDataSaved = null;
            }
        }

        void LoadGameFromCloud(ISavedGameMetadata _saveGame)
        {
            // The flag stays set until the read answers, so the load timeout in Update applies to
            // the read as well.
            int request = m_loadRequest;
            ISavedGameClient saveClient = PlayGamesPlatform.Instance.SavedGame;
            saveClient.ReadBinaryData(_saveGame, delegate (SavedGameRequestStatus _status, byte[] _data)
            {
                if(request == m_loadRequest)
                {
                    OnLoadGameDone(_status, _data);
                }
            });
        }

        /// <summary>
        /// Success passes the file name recorded by LoadGame along with the bytes; either branch
        /// clears both load callbacks once one has fired.
        /// </summary>
        public void OnLoadGameDone(SavedGameRequestStatus _status, byte[] _data)
        {
            LoadingInProgress = false;
            if(_status == SavedGameRequestStatus.Success)
            {
                if(m_gameDataLoaded != null)
                {
                    m_gameDataLoaded(m_fileName, _data);
                    m_gameDataLoaded = null;
                    m_gameDataLoadFailed = null;
                }
                //bytes loaded!
            }
            else
            {
                if(Debug.isDebugBuild)
                {
                    Debug.Log("loading of savegame failed: " + _status);
                }
                if(m_gameDataLoadFailed != null)
                {
                    m_gameDataLoadFailed();
                    m_gameDataLoaded = null;
                    m_gameDataLoadFailed = null;
                }
            }
        }

        /// <summary>
        /// Counts both timeouts down once per frame while their flags are set. On expiry the flag
        /// is cleared and the failure callback fires. The request counters are not changed here, so
        /// a late reply is dropped only once a newer request has started.
        /// </summary>
        void Update()
        {
            //check the timeouts
            if(LoadingInProgress)
            {
                m_loadWaitTimeOut -= Time.deltaTime;
                if(m_loadWaitTimeOut <= 0.0f)
                {
                    //timeout
                    LoadingInProgress = false;
                    if(m_gameDataLoadFailed != null)
                    {
                        m_gameDataLoadFailed();
                        m_gameDataLoadFailed = null;
                        m_gameDataLoaded = null;
                    }
                }
            }
            if(SavingInProgress)
            {
                m_saveWaitTimeOut -= Time.deltaTime;
                // A timed-out save's callback gets false, and m_gameDataSaved is nulled so a late
                // write reply cannot fire it again.
                if(m_saveWaitTimeOut <= 0)
                {
                    SavingInProgress = false;
                    if(m_gameDataSaved != null)
                    {
                        m_gameDataSaved(false);
                        m_gameDataSaved = null;
                    }
                }
            }
        }

        /// <summary>
        /// Starts each component with no load or save marked as running.
        /// </summary>
        void Awake()
        {
            SavingInProgress = false;
            LoadingInProgress = false;
        }
    } //------------------CLASS: GooglePlaySavedGame------------------------------/
    //****************************************************************************/
} //------------------------------NAMESPACE: TorvaTec---------------------------/
//****************************************************************************/
