/*
 * Runs the whole game as one scene-level controller: a singleton MonoBehaviour builds a state
 * machine of screens (init, intro, menu, planet map, playing, results, shops, editor, exit) and
 * ticks it every frame. Each state handler opens or closes its GameUI panel on enter and leave,
 * and some also poll for story dialogs and achievements. Awake reads the stored Google Play
 * preference and activates Play Games. STATE_INIT then signs in or loads the save, and
 * LoadingFinished sets m_loadingDone, which both init transitions wait for. Playing states build a
 * Playfield from resources and leave for the result states when its GameStatus turns won or lost,
 * where rewards are written into Player.PersistentData and saved.
 */
#region Using Statements
using System;
using CodeStage.AntiCheat.ObscuredTypes;
using I2.Loc;
using UnityEngine;
using UnityEngine.Advertisements;
using DG.Tweening;
using GarneRa.FSM;
using GarneRa.utility;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using TorvaTec.UI;
using TorvaTec.Story;

#endregion

namespace TorvaTec
{
	/// <summary>
	/// One instance is expected in the scene. Other code reaches it through Instance and drives
	/// screen changes by calling GameFsm.SetState directly; only a few transitions are automatic.
	/// </summary>
	public class Game : MonoBehaviour
	{
		public enum StateEvents
		{
			ON_UPDATE,
			ON_ENTER,
			ON_LEAVE
		}
		/// <summary>
		/// The inspector clamps this to 0..4. The same value indexes DifficultyNames and every
		/// per-difficulty array of GachaManager used for rewards, so those arrays need at least
		/// NUM_DIFFICULTIES entries.
		/// </summary>
		[RangeAttribute(0, NUM_DIFFICULTIES - 1)]
		public int Difficulty;
		public string[] DifficultyNames;
		/// <summary>
		/// Star thresholds for the rating popup, indexed by how many popups were already shown
		/// (PersistentData.RatingPopup). With RatingPopup at 1, the popup comes back once
		/// NumStarsEarned reaches 9. There are three entries, matching MAX_RATING_POPUPS, and that
		/// cap keeps the index in range.
		/// </summary>
		public static readonly int[] RATING_POPUP_STARS = { 7, 9, 12 };
		public static Color PickSelectionColor = new Color(36f/255f, 115f/255, 193/255f);
		public static Color InvalidPickSelectionColor = new Color(255f, 0f, 0f);
		
		/// <summary>
		/// C# runs static field initializers in textual order, so each state id depends on its
		/// position in this list of GarneRa.utility.Enum calls. Moving or inserting a line changes
		/// the ids of the states after it.
		/// </summary>
		public static readonly int STATE_INIT = GarneRa.utility.Enum.Init(0);
		public static readonly int STATE_INTRO = GarneRa.utility.Enum.Inc();
		public static readonly int STATE_MAIN_MENU = GarneRa.utility.Enum.Inc();
		public static readonly int STATE_PLAYING = GarneRa.utility.Enum.Inc();
		public static readonly int STATE_PLANET_SELECTION = GarneRa.utility.Enum.Inc();
		public static readonly int STATE_LEVEL_SUCCEEDED = GarneRa.utility.Enum.Inc();
		public static readonly int STATE_LEVEL_FAILED = GarneRa.utility.Enum.Inc();
		public static readonly int STATE_LEVEL_EDIT = GarneRa.utility.Enum.Inc();
		public static readonly int STATE_SETTINGS = GarneRa.utility.Enum.Inc();
		public static readonly int STATE_SHOP = GarneRa.utility.Enum.Inc();
		public static readonly int STATE_SHOP_PAID = GarneRa.utility.Enum.Inc();
		public static readonly int STATE_DEVELOPER_TRANSMISSION = GarneRa.utility.Enum.Inc();
		public static readonly int STATE_PAUSED = GarneRa.utility.Enum.Inc();
		public static readonly int STATE_TEST_LEVEL = GarneRa.utility.Enum.Inc();
		public static readonly int STATE_EXIT = GarneRa.utility.Enum.Inc();
		public static readonly int STATE_LEVEL_EDITOR = GarneRa.utility.Enum.Inc();
		public static readonly int STATE_ACHIEVEMENTS = GarneRa.utility.Enum.Inc();
		public static readonly int STATE_SAVE = GarneRa.utility.Enum.Inc();
	    public const string VERSION_CODE = "V1.0.8.64";

		/// <summary>
		/// Cached by the Instance getter on first use.
		/// </summary>
		private static Game m_instance;

		/// <summary>
		/// Editor asset folder for writing levels. LOAD_LEVEL_PATH is the matching
		/// Resources-relative prefix used when levels are loaded with a ".bytes" suffix.
		/// </summary>
		public const string SAVE_LEVEL_PATH = "Assets/Prefabs/Resources/Levels/";
	    public const string LOAD_LEVEL_PATH = "Levels/";
	    /// <summary>
	    /// PlayerPrefs key that stores the Google Play connection choice as 1 or 0.
	    /// </summary>
	    public const string CONNECT_GAME_SERVICE = "ConnectToGameServices";
	    public const float FADE_SPEED = 0.25f;
		public const int MAX_RATING_POPUPS = 3;
		public const int DIFFICULTY_EASY = 0;
		public const int DIFFICULTY_NORMAL = 1;
		public const int DIFFICULTY_HARD = 2;
		public const int DIFFICULTY_VERYHARD = 3;
		public const int DIFFICULTY_INSANE = 4;
		public const int NUM_DIFFICULTIES = 5;
		/// <summary>
		/// Subtracted from Difficulty on elite planets before progress is stored. For example,
		/// Difficulty 3 on an elite planet is recorded as 1.
		/// </summary>
		public const int ELITE_DIFFICULTY = 2;

		/// <summary>
		/// Static, so screenshot numbering starts again at 0 in every run.
		/// </summary>
		private static int m_screenshotCounter = 0;

		public static Game Instance
		{
			// Falls back to a scene search the first time, and returns null if no Game exists.
			get { return m_instance != null ? m_instance : (m_instance = FindObjectOfType<Game>()); }
		}

		public FSM GameFsm { get; set; }
		public bool ExitToMainMenu { get; set; }
		public bool AutoLoadTestLevel { get; set; }
		public Playfield Playfield { get; private set; }
		public Player Player { get; private set; }
		public int Planet { get; set; }
		public GearData SelectedGear { get; set; }
		public PlanetSystemData PlanetData { get; set; }
		public bool ConnectedToCloud { get; set; }
		public bool ConnectToGameServices { get; set; }
		public GameObject AmazonGameCirclePrefab;

	    /// <summary>
	    /// Set true only on the first launch, when the preference key did not exist yet.
	    /// </summary>
	    private bool m_askForGCConnection;
	    /// <summary>
	    /// Gates both init transitions. It is cleared before every SaveGameManager.Load and set
	    /// only in LoadingFinished, so the game cannot leave STATE_INIT until a save or a fresh
	    /// default is in place.
	    /// </summary>
	    private bool m_loadingDone;

		/// <summary>
		/// Builds the Player and the state machine here so that Start, which runs after every
		/// Awake, can enter STATE_INIT on a ready FSM.
		/// </summary>
		private void Awake()
		{
		    ConnectToGameServices = true;
			Time.timeScale = 1.0f;
            if (SystemInfo.deviceType == DeviceType.Desktop)
            {
                Input.simulateMouseWithTouches = true;
            }

            // The Player stays inactive until a level or test level activates it.
            Player = Utils.InstantiateFromResource<Player>("Player", transform, "Player");
	        Player.gameObject.SetActive(false);

            InitStateMachine();
            // Raises DOTween's pool to 512 tweeners and 50 sequences, which avoids runtime growth
            // when many tweens run at once.
            DOTween.SetTweensCapacity(512, 50);

            // On first launch, the default (true) is written out so later launches take the else
            // branch.
            if (!PlayerPrefs.HasKey(CONNECT_GAME_SERVICE))
		    {
		        m_askForGCConnection = true;
                PlayerPrefs.SetInt(CONNECT_GAME_SERVICE, ConnectToGameServices ? 1 : 0);
                PlayerPrefs.Save();
		    }
		    else
		    {
                // Any stored value above 0 means connect.
                ConnectToGameServices = PlayerPrefs.GetInt(CONNECT_GAME_SERVICE) > 0;
		        m_askForGCConnection = false;
		    }

            // disable GP if not available, like for other stores
            if (!IsPlayServicesAvailable())
            {
                ConnectToGameServices = false;
                PlayerPrefs.SetInt(CONNECT_GAME_SERVICE, ConnectToGameServices ? 1 : 0);
                PlayerPrefs.Save();
            }
            // Saved-games support has to be enabled in the config before InitializeInstance.
            // Activate makes Play Games the Social platform, so the Social.localUser calls in
            // StateInit go through it.
            PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder().EnableSavedGames().Build();

            PlayGamesPlatform.InitializeInstance(config);
            PlayGamesPlatform.Activate();
		}

		/// <summary>
		/// Closes the analytics session on quit. OnApplicationPause below stops it on background
		/// and starts a new one on resume.
		/// </summary>
		private void OnApplicationQuit()
		{
            GoogleAnalyticsV4.instance.StopSession();
		}

        void OnApplicationPause(bool _paused)
        {
            if (_paused)
            {
                GoogleAnalyticsV4.instance.StopSession();
            }
            else
            {
                GoogleAnalyticsV4.instance.StartSession();
            }
        }
        
		/// <summary>
		/// Entering STATE_INIT starts authentication or save loading. Everything after it follows
		/// from FSM transitions.
		/// </summary>
		private void Start()
		{
			GameFsm.SetState(STATE_INIT);
		}

		/// <summary>
		/// Looks up the localized name through the key in DifficultyNames and prefixes a rich-text
		/// color tag chosen by difficulty; VERYHARD and INSANE share one color. An index outside
		/// DifficultyNames throws before the switch. An index inside it but outside 0..4 returns an
		/// empty string.
		/// </summary>
		public string GetDifficultyText(int _difficulty)
		{
			string difficultyText = string.Empty;

			string diff = ScriptLocalization.Get(DifficultyNames[_difficulty]);
			switch (_difficulty)
			{
				case DIFFICULTY_EASY: difficultyText += "<color=#95ed16>" + diff; break;
				case DIFFICULTY_NORMAL: difficultyText += "<color=#fbef67>" + diff; break;
				case DIFFICULTY_HARD: difficultyText += "<color=#dd5728>" + diff; break;
				case DIFFICULTY_VERYHARD:
				case DIFFICULTY_INSANE: difficultyText += "<color=#e8341c>" + diff; break;
			}
			return difficultyText;
		}

		/// <summary>
		/// Resets the save and re-enters STATE_INIT, whose enter handler runs the load path again
		/// and resets m_loadingDone.
		/// </summary>
		public void OnCheatDetected()
		{
			Player.PersistentData.ResetSaveGame();
			GameFsm.SetState(STATE_INIT);
		}

		/// <summary>
		/// The state machine advances first. The back-button handling below then reads the state as
		/// it stands after this frame's update.
		/// </summary>
		public void Update()
		{
			GameFsm.Update();

			// Debug builds only: Space writes a numbered PNG into the persistent data folder.
			if (Debug.isDebugBuild && Input.GetKeyUp(KeyCode.Space))
			{
				Application.CaptureScreenshot(Application.persistentDataPath + "/Screenshot"+ m_screenshotCounter + ".png");
				m_screenshotCounter++;
			}

            HandleAndroidBackButton();

		}

		/// <summary>
		/// Both values are kept. Planet is the key into saved progress and rewards, and PlanetData
		/// supplies the story name used to pick the terrain prefab and level file.
		/// </summary>
		public void PlanetSelected(PlanetSystemData _planetData)
		{
			Planet = _planetData.Id;
			PlanetData = _planetData;
		}

		/// <summary>
		/// True only in the playing or test-level state while no story dialog is open. Pausing, or
		/// any dialog, makes it false.
		/// </summary>
		public bool IsPlaying()
		{
			return (GameFsm.GetState() == STATE_PLAYING || GameFsm.GetState() == STATE_TEST_LEVEL) &&
			       !GameUI.Instance.DialogPanel.gameObject.activeSelf;
		}

		/// <summary>
		/// Unlike IsPlaying, this ignores open dialogs and also counts the paused state.
		/// </summary>
		public bool IsPlayingOrPaused()
		{
			return GameFsm.GetState() == STATE_PLAYING || GameFsm.GetState() == STATE_TEST_LEVEL ||
			       GameFsm.GetState() == STATE_PAUSED;
		}

		/// <summary>
		/// Takes the equipped gear out of the inventory when a level starts and saves at once.
		/// Tutorials and runs without gear keep the inventory unchanged. StateLevelFailed gives one
		/// back if the gear was recovered.
		/// </summary>
		public void RemovePlayerGear()
		{
            if (Playfield.Tutorial)
            {
                return;
            }

		    if (Player.CurrentGear == null)
		    {
		        return;
		    }

            Player.PersistentData.RemoveGear(Player.CurrentGear.Id);
            SaveGameManager.Instance.Save(Player.PersistentData);
        }

        /// <summary>
        /// Tweens are killed without completing before the destroy, so none keep animating
        /// destroyed objects. DestroyImmediate removes the object in the same frame, so a later
        /// null check and re-instantiation do not see the old playfield.
        /// </summary>
        public void DestroyPlayfield()
		{
			DOTween.KillAll(false);
			DestroyImmediate(Playfield.gameObject);
			Playfield = null;
		    Resources.UnloadUnusedAssets();
		}

		/// <summary>
		/// BestQuality switches the main camera's shadow component, if present, and sets 2x MSAA;
		/// otherwise anti-aliasing is off.
		/// </summary>
		public void UpdateQualitySettings()
		{
            LostPolygon.SwiftShadows.ShadowsCameraEvents shc = Camera.main.GetComponent<LostPolygon.SwiftShadows.ShadowsCameraEvents>();
            if (shc)
            {
                shc.enabled = Player.PersistentData.BestQuality;
            }
            QualitySettings.antiAliasing = Player.PersistentData.BestQuality ? 2 : 0;
		}

        /// <summary>
        /// Returns false, showing nothing, while any dialog or popup is visible, once three rating
        /// popups were shown, or while stars are below the next threshold. Example: RatingPopup 0
        /// and 8 stars gives threshold 7, so the popup opens and true is returned. The cap check
        /// must stay before the array lookup, because index 3 would be out of range.
        /// </summary>
        public bool CheckForRatingPopup(Action _openGachaDraw)
        {
            if (GameUI.Instance.DialogPanel.gameObject.activeSelf)
            {
                return false;
            }
            if (GameUI.Instance.RatingPopup.gameObject.activeSelf)
            {
                return false;
            }
            if (GameUI.Instance.DailyRewardPopup.gameObject.activeSelf)
            {
                return false;
            }
            if (Player.PersistentData.RatingPopup >= MAX_RATING_POPUPS)
            {
                return false;
            }

	        if (Player.PersistentData.NumStarsEarned < RATING_POPUP_STARS[Player.PersistentData.RatingPopup])
            {
                return false;
            }

            GameUI.Instance.ShowRatingPopup(_openGachaDraw);
            return true;
        }

        /// <summary>
        /// Uses the same popup guards as the rating check, then requires the minimum star count.
        /// The popup opens only once the current time, as milliseconds since DateTime.MinValue, is
        /// strictly past LastDailyReward plus NextDailyReward. While that sum is at or after now,
        /// it returns false.
        /// </summary>
        public bool CheckForDailyRewardPopup(Action _openGachaDraw)
        {
            if (GameUI.Instance.DialogPanel.gameObject.activeSelf)
            {
                return false;
            }
            if (GameUI.Instance.RatingPopup.gameObject.activeSelf)
            {
                return false;
            }
            if (GameUI.Instance.DailyRewardPopup.gameObject.activeSelf)
            {
                return false;
            }
            if (Player.PersistentData.NumStarsEarned < GachaManager.MinStarsDailyRewards)
            {
                return false;
            }

            // Both sides are cast to double so the sum cannot overflow an integer type before the
            // comparison.
            if ((double)Player.PersistentData.LastDailyReward + (double)GachaManager.NextDailyReward >=
				((DateTime.Now - DateTime.MinValue).TotalMilliseconds))
            {
                return false;
            }
            GameUI.Instance.ShowDailyRewardPopup(_openGachaDraw);
            return true;
        }

        /// <summary>
        /// Acts only on the frame Escape goes down. Overlays take priority in a fixed order: an
        /// active dialog advances, then the rating popup is deferred, then the daily reward is
        /// confirmed. Only after those does the current state decide. Intro, init, editor and
        /// test-level states ignore the key.
        /// </summary>
        void HandleAndroidBackButton()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                DialogPanel dialogPanel = GameUI.Instance.DialogPanel.GetComponent<DialogPanel>();

                if (dialogPanel.DialogActive)
                {
                    dialogPanel.AdvanceDialog();
                    return;
                }

                if (GameUI.Instance.RatingPopup.gameObject.activeSelf)
                {
                    GameUI.Instance.RatingPopup.GetComponent<RatingPopup>().OnLater();
                    return;
                }

                if (GameUI.Instance.DailyRewardPopup.gameObject.activeSelf)
                {
                    GameUI.Instance.DailyRewardPopup.GetComponent<DailyRewardPopup>().OkButton();
                    return;
                }

                int state = GameFsm.GetState();
                if (state == STATE_MAIN_MENU)
                {
		            // With no yes/no requester visible, the press goes to QuitGame. With one
		            // visible, the press only hides it.
		            if( !MainMenuPanel.YesNoRequester.gameObject.activeSelf)
		            {
			            MainMenuPanel.QuitGame();
		            }
				    else
				    {
					    MainMenuPanel.YesNoRequester.Hide();
				    }
                }
                else if (state == STATE_PLAYING)
                {
                    GameUI.Instance.PlayingPanel.GetComponent<PlayingPanel>().TogglePause();
                }
                else if (state == STATE_PLANET_SELECTION)
                {
                    // Nested overlays on the planet map close first, in this order: feedback, gear
                    // requester, then gear reward. Only then does the key navigate away.
                    var panel = GameUI.Instance.PlanetSelectionPanel.GetComponent<PlanetSelectionPanel>();
                    if (panel.FeedbackPanel.gameObject.activeSelf)
                    {
                        panel.CloseFeedback();
                    }
                    else if (panel.GearRequesterPanel && panel.GearRequesterPanel.gameObject.activeSelf)
                    {
                        panel.GearRequesterPanel.OnButton("1");
                    }
                    else if (panel.CurrentGearReward && panel.CurrentGearReward.gameObject.activeSelf)
                    {
                        panel.CurrentGearReward.OnOkButton();
                    }
                    else
                    {
                        // In gear selection mode, Back returns to the system view; otherwise it
                        // leaves for the main menu.
                        if (GameUI.Instance.PlanetSelectionPanel.GetComponent<PlanetSelectionPanel>()
                            .GearSelectionMode)
                        {
                            PlanetSelectionPanel.Button_BackToSystem();
                        }
                        else
                        {
                            PlanetSelectionPanel.Button_MainMenu2();
                        }
                    }
                }
                else if (state == STATE_LEVEL_SUCCEEDED)
                {
                    WinPanel.Button_Next();
                }
                else if (state == STATE_LEVEL_FAILED)
                {
                    LosePanel.Button_Back();
                }
                else if (state == STATE_SETTINGS)
                {
                    SettingsPanel.Button_Back();
                }
                else if (state == STATE_PAUSED)
                {
                    // As on the main menu, an open confirmation is dismissed before Back resumes
                    // the game.
                    PausePanel pausePanel = GameUI.Instance.PausePanel.GetComponent<PausePanel>();
                    if (!pausePanel.YesNoRequester.gameObject.activeSelf)
                    {
                        PausePanel.Button_Resume();
                    }
                    else
                    {
                        pausePanel.YesNoRequester.Hide();
                    }
                }
                else if (state == STATE_SHOP)
                {
                    ShopPanel shopPanel = GameUI.Instance.ShopPanel.GetComponent<ShopPanel>();
                    if (shopPanel.CurrentGearReward && shopPanel.CurrentGearReward.gameObject.activeSelf)
                    {
                        shopPanel.CurrentGearReward.OnOkButton();
                    }
                    else
                    {
                        ShopPanel.Button_Back();
                    }
                }
                else if (state == STATE_SHOP_PAID)
                {
                    ShopPanelPaid shopPanel = GameUI.Instance.ShopPaidPanel.GetComponent<ShopPanelPaid>();
                    if (shopPanel.CurrentGearReward && shopPanel.CurrentGearReward.gameObject.activeSelf)
                    {
                        shopPanel.CurrentGearReward.OnOkButton();
                    }
                    else
                    {
                        ShopPanelPaid.Button_Back();
                    }
                }
                else if (state == STATE_DEVELOPER_TRANSMISSION)
                {
                    GameUI.Instance.DeveloperTransmissionPanel.GetComponent<DeveloperTransmissionPanel>().OnOkButton();
                }
            }
        }

        /// <summary>
        /// Tutorial levels get fixed gear chosen by level name and ignore SelectedGear. Otherwise
        /// it returns the pool entry for the selected gear's id, or null when nothing is selected
        /// or the id is not in the pool.
        /// </summary>
        private GearData GetGearData(string _levelName)
        {
            if (Playfield.Tutorial)
            {
                return GachaManager.Instance.GetTutorialGear(_levelName);
            }

            if (SelectedGear == null)
            {
                return null;
            }
            return !GachaManager.Instance.GearPool.ContainsKey(SelectedGear.Id)
                ? null
                : GachaManager.Instance.GearPool[SelectedGear.Id];
        }

        /// <summary>
        /// Does nothing while any dialog or popup is showing, so dialogs never stack. Otherwise it
        /// shows whatever dialog StoryManager reports as triggered, if any. Several states call
        /// this on every update, so a trigger is picked up the first frame the screen is free.
        /// </summary>
        private void CheckForDialog()
        {
            if (GameUI.Instance.DialogPanel.gameObject.activeSelf)
            {
                return;
            }
            if (GameUI.Instance.RatingPopup.gameObject.activeSelf)
            {
                return;
            }
            if (GameUI.Instance.DailyRewardPopup.gameObject.activeSelf)
            {
                return;
            }

            var dialogData = StoryManager.Instance.CheckDialogTriggers();
            if (dialogData == null)
            {
                return;
            }
            GameUI.Instance.ShowDialog(dialogData);
        }

        /// <summary>
        /// Only the dialog panel blocks this. Each call unlocks at most one achievement, so when it
        /// is polled every frame, several pending achievements unlock over successive frames.
        /// </summary>
        private void CheckForAchievement()
        {
            if (GameUI.Instance.DialogPanel.gameObject.activeSelf)
            {
                return;
            }
           var achievementData = AchievementManager.Instance.CheckForAchievements();
            if (achievementData == null)
            {
                return;
            }
            AchievementManager.Instance.UnlockAchievement(achievementData.Id);
        }

        /// <summary>
        /// Automatic transitions exist only for init, intro, playing and test level; every other
        /// state changes only through explicit SetState calls. Both init transitions require
        /// m_loadingDone, and IntroWatched picks the intro or the main menu. The intro itself moves
        /// on to planet selection.
        /// </summary>
        private void InitStateMachine()
		{
			GameFsm = new FSM("Game");
			GameFsm.AddState(STATE_INIT, StateInit, "INIT", true);
			GameFsm.AddTransition(STATE_INIT, TransitionHasSeenIntro, STATE_MAIN_MENU);
			GameFsm.AddTransition(STATE_INIT, TransitionHasNotSeenIntro, STATE_INTRO);
			
			GameFsm.AddState(STATE_INTRO, StateIntro, "INTRO", true);
			GameFsm.AddTransition(STATE_INTRO, TransitionHasSeenIntro, STATE_PLANET_SELECTION);

            //Main Menu
            GameFsm.AddState(STATE_MAIN_MENU, StateMainMenu, "MAIN_MENU", true);
            
            //Planet Selection
			GameFsm.AddState(STATE_PLANET_SELECTION, StatePlanetSelection, "PLANET_SELECTION", true);

			//Settings
			GameFsm.AddState(STATE_SETTINGS, StateSettings, "SETTINGS", true);

            //Shop
            GameFsm.AddState(STATE_SHOP, StateShop, "SHOP", true);

            //Shop paid
            GameFsm.AddState(STATE_SHOP_PAID, StateShopPaid, "SHOP PAID", true);

            // DeveloperTransmission
            GameFsm.AddState(STATE_DEVELOPER_TRANSMISSION, StateDeveloperTransmission, "Developer Transmission", true);

            //Playing
            GameFsm.AddState(STATE_PAUSED, StatePaused, "PAUSED", true);

			GameFsm.AddState(STATE_PLAYING, StatePlaying, "PLAYING", true);
			GameFsm.AddTransition(STATE_PLAYING, TransitionLevelFailed, STATE_LEVEL_FAILED);
			GameFsm.AddTransition(STATE_PLAYING, TransitionLevelSucceeded, STATE_LEVEL_SUCCEEDED);
			
			GameFsm.AddState(STATE_TEST_LEVEL, StateTestLevel, "TEST_LEVEL", true);
			// A finished test level, won or lost, goes to PAUSED instead of a result screen.
			GameFsm.AddTransition(STATE_TEST_LEVEL, TransitionLevelFailed, STATE_PAUSED);
			GameFsm.AddTransition(STATE_TEST_LEVEL, TransitionLevelSucceeded, STATE_PAUSED);

			//Results
			GameFsm.AddState(STATE_LEVEL_SUCCEEDED, StateLevelSucceeded, "LEVEL_SUCCEEDED", true);
			GameFsm.AddState(STATE_LEVEL_FAILED, StateLevelFailed, "LEVEL_FAILED", true);

			//Edit
			GameFsm.AddState(STATE_LEVEL_EDIT, StateLevelEdit, "LEVEL_EDIT", true);

			//Exit
			GameFsm.AddState(STATE_EXIT, StateExit, "EXIT", true);
		}

		/// <summary>
		/// Three load paths exist. Without game services, the save loads at once. When already
		/// signed in, it also loads at once. Otherwise sign-in runs first and its callback loads
		/// the save whatever the outcome. The splash stays up until a transition leaves this state.
		/// </summary>
		private void StateInit(int _event)
		{
		    if (_event == FSM.ON_ENTER)
			{
                GameUI.Instance.Splash(_event, true);

                if (!ConnectToGameServices)
		        {
	                m_loadingDone = false;
	                SaveGameManager.Instance.Load(LoadingFinished);
                }
                else
                {
                    if (!Social.localUser.authenticated)
                    {
                        Social.localUser.Authenticate(OnGooglePlayConnectionResult);
                    }
                    else
                    {
                        m_loadingDone = false;
                        SaveGameManager.Instance.Load(LoadingFinished);
                    }
                }
            }
            else if (_event == FSM.ON_LEAVE)
			{
                GameUI.Instance.Splash(_event, true);
			}
		}

        /// <summary>
        /// Asks Android's GoogleApiAvailability through JNI whether Play services can be used on
        /// the current activity.
        /// </summary>
        bool IsPlayServicesAvailable()
        {
            AndroidJavaClass client = new AndroidJavaClass("com.google.android.gms.common.GoogleApiAvailability");
            AndroidJavaObject instance = client.CallStatic<AndroidJavaObject>("getInstance");

            AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject activity = unity.GetStatic<AndroidJavaObject>("currentActivity");

            int result = instance.Call<int>("isGooglePlayServicesAvailable", activity);
            return result == 0; // SUCCESS
        }

	    /// <summary>
	    /// A failed sign-in still loads the save, just without cloud access, and ConnectedToCloud
	    /// keeps its value. On success, achievements are fetched from the service before loading.
	    /// </summary>
	    private void OnGooglePlayConnectionResult(bool _success)
	    {
            if (_success)
            {
                ConnectedToCloud = true;
                AchievementManager.Instance.LoadAllAchievementsFromService();
            }
            m_loadingDone = false;
            SaveGameManager.Instance.Load(LoadingFinished);
        }

		/// <summary>
		/// When the intro finishes, IntroDoneCallback sets IntroWatched, which fires the transition
		/// to planet selection.
		/// </summary>
		private void StateIntro(int _event)
		{
			if (_event == FSM.ON_ENTER)
			{
			    Camera.main.GetComponent<GameCamera>().ActivateAmplifyColor(false);
                UpdateQualitySettings();

                GameUI.Instance.Intro(_event, true);
				GameUI.Instance.IntroPanel.GetComponent<IntroPanel>().Init(StoryManager.Instance.IntroData, IntroDoneCallback);

                AudioSystem.Instance.TriggerMusicChange();
                CheckForDialog();
            }
            else if (_event == FSM.ON_LEAVE)
            {
                GameUI.Instance.Intro(_event, true);
            }
		}

		/// <summary>
		/// Removes intro objects left over from a previous intro run before the menu appears.
		/// </summary>
		private void StateMainMenu(int _event)
		{
			if (_event == FSM.ON_ENTER)
			{
                Camera.main.GetComponent<GameCamera>().ActivateAmplifyColor(false);
                GameUI.Instance.RemoveIntro();
                UpdateQualitySettings();

                GameUI.Instance.MainMenu(_event, true);
                AudioSystem.Instance.TriggerMusicChange();
                CheckForDialog();
            }
            else if (_event == FSM.ON_LEAVE)
            {
                GameUI.Instance.MainMenu(_event, true);
            }
        }

	    /// <summary>
	    /// Dialogs and achievements are polled on every frame while the map is shown.
	    /// </summary>
	    private void StatePlanetSelection(int _event)
		{
			if (_event == FSM.ON_ENTER)
			{
                Camera.main.GetComponent<GameCamera>().ActivateAmplifyColor(true);

                GameUI.Instance.PlanetMap(_event, true);

				CheckForDialog();
			}
			else if (_event == FSM.ON_UPDATE)
			{
				CheckForDialog();
			    CheckForAchievement();
			}
			else if (_event == FSM.ON_LEAVE)
			{
				GameUI.Instance.PlanetMap(_event, true);
			}
		}
		
		private void StateSettings(int _event)
		{
			if (_event == FSM.ON_ENTER)
			{
                Camera.main.GetComponent<GameCamera>().ActivateAmplifyColor(false);

                GameUI.Instance.Settings(_event, true);
			}
			else if (_event == FSM.ON_UPDATE)
			{
				CheckForAchievement();
			}
			else if (_event == FSM.ON_LEAVE)
			{
				GameUI.Instance.Settings(_event, true);
			}
		}

        private void StateShop(int _event)
        {
            if (_event == FSM.ON_ENTER)
            {
                Camera.main.GetComponent<GameCamera>().ActivateAmplifyColor(false);

                GameUI.Instance.Shop(_event, true);
            }
            else if (_event == FSM.ON_UPDATE)
            {
                CheckForDialog();
            }
            else if (_event == FSM.ON_LEAVE)
            {
                GameUI.Instance.Shop(_event, true);
            }
        }

        private void StateShopPaid(int _event)
        {
            if (_event == FSM.ON_ENTER)
            {
                Camera.main.GetComponent<GameCamera>().ActivateAmplifyColor(false);

                GameUI.Instance.ShopPaid(_event, true);
            }
            else if (_event == FSM.ON_UPDATE)
            {
                CheckForDialog();
            }
            else if (_event == FSM.ON_LEAVE)
            {
                GameUI.Instance.ShopPaid(_event, true);
            }
        }

	    private void StateDeveloperTransmission(int _event)
	    {
            if (_event == FSM.ON_ENTER)
            {
                Camera.main.GetComponent<GameCamera>().ActivateAmplifyColor(false);
                GameUI.Instance.DeveloperTransmission(_event, true);
            }
            else if (_event == FSM.ON_LEAVE)
            {
                GameUI.Instance.DeveloperTransmission(_event, true);
            }
        }

		/// <summary>
		/// An existing, initialized Playfield is reused, for example when resuming after a pause,
		/// so setup runs only for a fresh one. The prefab is "Playfield_" plus the terrain id for
		/// the planet's story.
		/// </summary>
		private void StatePlaying(int _event)
		{
			if (_event == FSM.ON_ENTER)
			{
			    Camera.main.GetComponent<GameCamera>().ActivateAmplifyColor(true);

                //Init playfield on enter playing state
                if (Playfield == null)
				{
					int terrainId = Playfield.TerrainId(PlanetData.StoryName);
					Playfield = Utils.InstantiateFromResource<Playfield>("Playfield_" + terrainId, transform, "Playfield");
				}

				if (!Playfield.Initialized)
				{
					Playfield.gameObject.SetActive(true);
					Player.gameObject.SetActive(true);
					Playfield.Init(0, 0, Screen.width, Screen.height, 1.0f);
                    // The level file name drops the spaces from the story name, so a story named
                    // "Red Moon" loads "Levels/RedMoon.bytes".
                    Playfield.LoadLevel(LOAD_LEVEL_PATH + PlanetData.StoryName.Replace(" ", string.Empty) + ".bytes");
					Playfield.ActivatePlayerAis();
					// Reads HumanPlayers[0] and the level name, both taken after LoadLevel. Then
					// the level is recorded as played and the gear is consumed, which also saves.
					Player.Init(Playfield.HumanPlayers[0], GetGearData(Playfield.LevelName));
					Player.PersistentData.AddPlayedLevel(Planet);
				    RemovePlayerGear();
                }
				CheckForDialog();
				// The second argument is false when returning from LEVEL_FAILED or PAUSED, and
				// true for any other entry.
				GameUI.Instance.Playing(_event, GameFsm.GetLastState() != STATE_LEVEL_FAILED && GameFsm.GetLastState() != STATE_PAUSED);
			}
			else if (_event == FSM.ON_LEAVE)
			{
				GameUI.Instance.Playing(_event, false);
			}
		}

		/// <summary>
		/// Freezes the tweens with ids "connection" and "virus" while paused and restarts them on
		/// leave. The flag tells the pause UI whether the move is to or from the settings screen.
		/// </summary>
		private void StatePaused(int _event)
		{
			if (_event == FSM.ON_ENTER)
			{
				GameUI.Instance.Pause(_event, GameFsm.GetLastState() == STATE_SETTINGS);
				DOTween.Pause("connection");
				DOTween.Pause("virus");
			}
			else if (_event == FSM.ON_LEAVE)
			{
				DOTween.Play("connection");
				DOTween.Play("virus");
				GameUI.Instance.Pause(_event, GameFsm.NewState == STATE_SETTINGS);
			}
		}
		
		/// <summary>
		/// Leaving the failure screen refunds one unit of the gear consumed at level start when the
		/// player recovered it, and saves. The UI flag is false only when the next state is
		/// PLAYING.
		/// </summary>
		private void StateLevelFailed(int _event)
		{
			if (_event == FSM.ON_ENTER)
			{
                GameUI.Instance.LevelFailed(_event, false);
			    CheckForDialog();
            }
			else if (_event == FSM.ON_LEAVE)
			{
			    if (Player.GearRecovered && Player.CurrentGear != null)
			    {
			        Player.PersistentData.AddGear(Player.CurrentGear.Id, 1);
			        SaveGameManager.Instance.Save(Player.PersistentData);
			    }
				GameUI.Instance.LevelFailed(_event, GameFsm.NewState != STATE_PLAYING);
			}
		}
	
		/// <summary>
		/// Rewards are computed before the win panel opens, because RewardCoins writes the coin
		/// amount into WinPanel.
		/// </summary>
		private void StateLevelSucceeded(int _event)
		{
			if (_event == FSM.ON_ENTER)
			{
				AddPlayerRewards();
				GameUI.Instance.LevelSucceeded(_event, false);
				CheckForDialog();
				CheckForAchievement();
			}
			else if (_event == FSM.ON_LEAVE)
			{
				GameUI.Instance.LevelSucceeded(_event, true);
			}
		}
	
		/// <summary>
		/// Creates the editor prefab only if no playfield exists. A test level loads automatically
		/// when returning from a test run, and the flag is then cleared. The Player is set up with
		/// no gear and hidden. Leaving the editor destroys the playfield.
		/// </summary>
		private void StateLevelEdit(int _event)
		{
			if (_event == FSM.ON_ENTER)
			{
				if (Playfield == null)
				{
					Playfield = Utils.InstantiateFromResource<Playfield>("Playfield_Editor", transform, "Playfield");
					Camera.main.GetComponent<GameCamera>().ActivateAmplifyColor(true);
                }
				
				Playfield.gameObject.SetActive(true);
				Playfield.Init(0, 0, Screen.width, Screen.height, 1.0f);

				GameUI.Instance.LevelEdit(_event);
				GameUI.Instance.LevelEditorPanel.GetComponent<LevelEditor>().Init();

				if (AutoLoadTestLevel)
				{
					Playfield.LoadLevel("Levels/TestLevel.bytes");
				}
				AutoLoadTestLevel = false;

				// prepare playfield
				Player.Init(Playfield.HumanPlayers[0], null);
				Player.gameObject.SetActive(false);
			}
			else if (_event == FSM.ON_LEAVE)
			{
				GameUI.Instance.LevelEdit(_event);
				DestroyPlayfield();
			}
		}
	
		/// <summary>
		/// Unlike StatePlaying, the playing UI opens before the playfield is built. The level is
		/// always the fixed test file.
		/// </summary>
		private void StateTestLevel(int _event)
		{
			if (_event == FSM.ON_ENTER)
			{
				Camera.main.GetComponent<GameCamera>().ActivateAmplifyColor(true);

                GameUI.Instance.Playing(_event, true);
				
				if (Playfield == null)
				{
					int terrainId = Playfield.TerrainId("TestLevel");
					Playfield = Utils.InstantiateFromResource<Playfield>("Playfield_" + terrainId, transform, "Playfield");
				}
				
				if (!Playfield.Initialized)
				{
					Playfield.gameObject.SetActive(true);
					Player.gameObject.SetActive(true);
					Playfield.Init(0, 0, Screen.width, Screen.height, 1.0f);
					Playfield.LoadLevel("Levels/TestLevel.bytes");
					Playfield.ActivatePlayerAis();

					Player.Init(Playfield.HumanPlayers[0], GetGearData(Playfield.LevelName));

				}
			}
			else if (_event == FSM.ON_LEAVE)
			{
				// Makes the editor reload the test level on its next enter.
				AutoLoadTestLevel = true;
				GameUI.Instance.Playing(_event, true);
			}
		}

        /// <summary>
        /// A win counts as a new record when the planet has no stored difficulty, or when the
        /// elite-adjusted difficulty beats the stored one. Example: elite, Difficulty 4, stored 1
        /// gives adjusted 2, which is a new record. Only a record earns a star and updates
        /// achievements, the leaderboard and elite events. Gacha draws and coins follow below, and
        /// the save is written at the end in every case.
        /// </summary>
        private void AddPlayerRewards()
        {
            PersistentPlayerData playerData = Player.PersistentData;
            int eliteLevelDiff = PlanetData.Elite ? ELITE_DIFFICULTY : 0;

            bool firstWonOrNewDifficulty = false;
            if (!playerData.LevelDifficulty.ContainsKey(Planet))
            {
                firstWonOrNewDifficulty = true;
            }
            else if (Difficulty - eliteLevelDiff > playerData.LevelDifficulty[Planet])
            {
                firstWonOrNewDifficulty = true;
            }

            if (firstWonOrNewDifficulty)
            {
				// True when the adjusted difficulty reaches the planet's top difficulty. With
				// Difficulties 3, an adjusted 2 sets it.
				bool firstWonOnCurrentDifficulty = (Difficulty - eliteLevelDiff) >= (PlanetData.Difficulties - 1);
                Player.PersistentData.SetDifficultyForPlanet(Planet, Difficulty - eliteLevelDiff, firstWonOnCurrentDifficulty, PlanetData.Elite);
                Player.PersistentData.NumStarsEarned++;
                AchievementManager.Instance.IncrementAchievement("YOUR_ACHIEVEMENT_ID_OBSERVER", (int)Player.PersistentData.NumStarsEarned);
                AchievementManager.Instance.IncrementAchievement("YOUR_ACHIEVEMENT_ID_OBSERVER_HIDE_UNLOCK", (int)Player.PersistentData.NumStarsEarned);
				AchievementManager.Instance.SubmitScoreToLeaderBoard();
                if (PlanetData.Elite)
                {
                    GooglePlayQuestManager.Instance.IncrementEvent(Planet, 1);
                }
            }

            if (PlanetData.Elite)
            {
                // Elite wins always grant draws sized by EliteDifficultyCount[Difficulty], record
                // or not.
                Player.PersistentData.AddGachaDraws(4, GachaManager.Instance.EliteDifficultyCount[Difficulty]);
            }
            else
            {
                if (!Playfield.Tutorial)
                {
                    // Once paid mode is unlocked, every win rolls for draws. Random.Range(0f, 1f)
                    // can return 1, so a possibility of 1 always grants draws and 0 grants them
                    // only on a roll of exactly 0. A failed roll pays coins.
                    if (Player.PersistentData.PointsForPaidMode >= GachaManager.NeededPointsForPaidMode)
                    {
                        if (GachaManager.Instance.PossibilityGachaCountPaid[Difficulty] >= UnityEngine.Random.Range(0f, 1f))
                        {
                            Player.PersistentData.AddGachaDraws(Difficulty,
                                GachaManager.Instance.DifficultyGachaCountPaid[Difficulty]);
                        }
                        else
                        {
                            RewardCoins();
                        }
                    }
                    else
                    {
                        // Before paid mode, only a record rolls for draws. A repeated win pays
                        // half coins.
                        if (firstWonOrNewDifficulty)
                        {
                            if (GachaManager.Instance.PossibilityGachaCount[Difficulty] >= UnityEngine.Random.Range(0f, 1f))
                            {
                                Player.PersistentData.AddGachaDraws(Difficulty,
                                    GachaManager.Instance.DifficultyGachaCount[Difficulty]);
                            }
                            else
                            {
                                RewardCoins();
                            }
                        }
                        else
                        {
                            RewardCoins(true);
                        }
                    }
                }
                else if (firstWonOrNewDifficulty)
                {
                    RewardCoins();
                }
            }
            SaveGameManager.Instance.Save(Player.PersistentData);
        }

	    private void IntroDoneCallback()
	    {
	        Player.PersistentData.IntroWatched = true;
	    }

        /// <summary>
        /// The coin table depends on whether paid mode is unlocked. Half rewards truncate toward
        /// zero, so 25 becomes 12. The amount is added to the soft currency and passed to the win
        /// panel for display.
        /// </summary>
        private void RewardCoins(bool _halfReward = false)
        {
            int coinRewards = Player.PersistentData.PointsForPaidMode < GachaManager.NeededPointsForPaidMode
                ? GachaManager.Instance.CoinRewardsWon[Difficulty]
                : GachaManager.Instance.CoinRewardsWonPaid[Difficulty];
            if (_halfReward)
            {
                coinRewards = (int)(coinRewards*.5f);
            }
            Player.PersistentData.SoftCurrency += coinRewards;
            GameUI.Instance.LevelSuceededPanel.GetComponent<WinPanel>().RewardedCoins = coinRewards;
        }

        /// <summary>
        /// Quits on any event, including the first enter.
        /// </summary>
        private void StateExit(int _event)
		{
            Application.Quit();
		}

		/// <summary>
		/// Both intro predicates stay false until loading has finished, whatever IntroWatched says.
		/// </summary>
		private bool TransitionHasSeenIntro()
		{
            return m_loadingDone && Player.PersistentData.IntroWatched;
		}
		
		private bool TransitionHasNotSeenIntro()
		{
			return m_loadingDone && !Player.PersistentData.IntroWatched;
		}
		
		/// <summary>
		/// Shared by the playing and test-level transitions. They read Playfield, so they only make
		/// sense while one exists.
		/// </summary>
		private bool TransitionLevelFailed()
		{
			return Playfield.GameStatus == Playfield.GAMESTATUS_LOST;
		}
		
		private bool TransitionLevelSucceeded()
		{
			return Playfield.GameStatus == Playfield.GAMESTATUS_WON;
		}

        /// <summary>
        /// A null result starts a fresh default save. Frame rate becomes 30 in power-save mode and
        /// 60 otherwise, and the volumes come from the save. m_loadingDone is set after this setup,
        /// so the init transitions fire only once the data is in place. Only a real loaded save
        /// puts the save manager back to idle and writes a backup.
        /// </summary>
        private void LoadingFinished(PersistentPlayerData _data)
		{
            Player.PersistentData = _data ?? new PersistentPlayerData();
            StoryManager.Instance.Reset();
            Application.targetFrameRate = Player.PersistentData.PowerSave ? 30 : 60;
            AudioSystem.Instance.SetMusicVolume(Player.PersistentData.TempMusicVolume);
            AudioSystem.Instance.SetSfxVolume(Player.PersistentData.TempSfxVolume);

            StoryManager.Instance.RemoveSavedTriggeredDialogs();
            AchievementManager.Instance.RemoveSavedAchievements();
            // The quests replay the progress stored in the save, so they load once it is there.
            GooglePlayQuestManager.Instance.LoadEventsAndQuests();

            m_loadingDone = true;

		    if (_data != null)
		    {
		        SaveGameManager.Instance.Fsm.SetState(SaveGameManager.STATE_IDLE);
                SaveGameManager.Instance.SaveBackup(Player.PersistentData);
            }
		}
	}
}
