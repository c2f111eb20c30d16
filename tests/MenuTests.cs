// Jobs 2, 3 and 4: main menu, settings, achievements and quests; then the rules they rest on.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DarkTonic.MasterAudio;
using Example;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.Events;
using GarneRa.UI.Tooltip;
using TorvaTec;
using TorvaTec.Story;
using TorvaTec.UI;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Reads results from PlayGamesPlatform after letting a few frames pass, because its callbacks
	/// arrive during those frames and not during the call.
	/// </summary>
	public class MenuTests
	{
		/// <summary>
		/// A player past the intro, relaunched on the main menu.
		/// </summary>
		internal static GameStart MainMenu(string _data, bool _debug = false)
		{
			// The first launch plays through the intro, clicking Next up to 10 times, so the save
			// records it as watched; the second launch on the same folder then opens the main
			// menu.
			GameStart start = new GameStart(_data, _debug);
			start.Run("wait 1");
			for (int i = 0; i < 10 && start.State == "INTRO"; i++)
			{
				start.Run("click Button_Next");
			}
			start.Run("wait 1");
			start = new GameStart(_data, _debug);
			start.Run("wait 1");
			Assert.Equal("MAIN_MENU", start.State);
			return start;
		}

		private static string NewData()
		{
			return Path.Combine(Path.GetTempPath(), "menu" + Guid.NewGuid());
		}

		private static T Active<T>() where T : Component
		{
			// Returns the first found instance whose object is active in the hierarchy; First
			// throws if there is none.
			return UnityEngine.Object.FindObjectsOfType<T>().First(c => c.gameObject.activeInHierarchy);
		}

		/// <summary>
		/// What the Play Games service stand-in holds for the player's achievements, once the reports
		/// sent so far have arrived.
		/// </summary>
		private static Dictionary<string, PlayGamesAchievement> Service(GameStart _start)
		{
			IAchievement[] loaded = null;
			// The first two frames let reports already sent arrive; the callback's list is read
			// after two more, and if the callback never ran, loaded stays null and ToDictionary
			// throws.
			_start.Run("frames 2");
			PlayGamesPlatform.Instance.LoadAchievements(_list => loaded = _list);
			_start.Run("frames 2");
			// The cast gives access to currentSteps and percentCompleted.
			return loaded.ToDictionary(_a => _a.id, _a => (PlayGamesAchievement)_a);
		}

		private static ulong EventCount(GameStart _start, string _eventId)
		{
			List<IEvent> events = null;
			PlayGamesPlatform.Instance.Events.FetchAllEvents(DataSource.ReadCacheOrNetwork, (_status, _list) => events = _list);
			_start.Run("frames 2");
			// Gives 0 when the service reports no event with that id.
			return events.Where(_e => _e.Id == _eventId).Select(_e => _e.CurrentCount).FirstOrDefault();
		}

		/// <summary>
		/// The planet map with its story dialogs read.
		/// </summary>
		private static void ToMap(GameStart _start)
		{
			_start.Run("click Button_Start");
			Assert.Equal("PLANET_SELECTION", _start.State);
			// Escape closes one dialog page at a time, up to 10 pages.
			for (int i = 0; i < 10 && GameUI.Instance.DialogPanel.gameObject.activeSelf; i++)
			{
				_start.Run("key Escape");
			}
		}

		/// <summary>
		/// Each drag is written as "source target", with five seconds after each one and twenty
		/// more for the level to end in a win.
		/// </summary>
		private static void WinTutorial(GameStart _start, string _planet, params string[] _drags)
		{
			_start.Run("tap");
			_start.Run("tap " + _planet);
			_start.Run("wait 1");
			_start.Run("click Button_Play");
			_start.Run("wait 2");
			foreach (string drag in _drags)
			{
				_start.Run("drag " + drag);
				_start.Run("wait 5");
			}
			_start.Run("wait 20");
			Assert.Equal("LEVEL_SUCCEEDED", _start.State);
			_start.Run("click Button_Next");
			_start.Run("wait 6");
		}

		[Fact]
		public void MainMenuStartsSettingsAsksBeforeQuittingAndSignsOutAndIn()
		{
			GameStart start = MainMenu(NewData());
			MainMenuPanel menu = Active<MainMenuPanel>();
			// "Sign out" shows that the player is signed in right after launch.
			Assert.Equal("Sign out", menu.GameCenterGooglePlayConnected.text);
			ToMap(start);
			// Escape leaves the map for the main menu, from where the settings open.
			start.Run("key Escape");
			start.Run("click Button_Settings2");
			Assert.Equal("SETTINGS", start.State);
			start.Run("key Escape");
			Assert.Equal("MAIN_MENU", start.State);

			start.Run("key Escape");
			// Escape on the main menu asks before quitting; Escape on that question or No closes
			// it without quitting.
			Assert.True(MainMenuPanel.YesNoRequester.gameObject.activeSelf);
			Assert.Equal("Do you really want to leave the game?", MainMenuPanel.YesNoRequester.Text.text);
			start.Run("key Escape");
			Assert.False(MainMenuPanel.YesNoRequester.gameObject.activeSelf);
			start.Run("key Escape");
			start.Run("click Button_No");
			Assert.False(MainMenuPanel.YesNoRequester.gameObject.activeSelf);
			Assert.False(start.Quit);

			start.Run("click GameCenterGooglePlayButton");
			Assert.Equal("Sign in", menu.GameCenterGooglePlayConnected.text);
			// Signing out is kept in PlayerPrefs as 0 and signing in as 1.
			Assert.Equal(0, PlayerPrefs.GetInt("ConnectToGameServices"));
			foreach (string button in new[] { "AchievementButton", "LeaderboardButton", "QuestButton" })
			{
				// Waiting four seconds lets the previous tooltip disappear, so each button's own
				// tooltip is checked.
				start.Run("wait 4");
				Assert.False(menu.ToolTip.gameObject.activeSelf);
				start.Run("click " + button);
				Assert.True(menu.ToolTip.gameObject.activeSelf);
				Assert.Equal("Please connect to Google Play Game Services", menu.ToolTip.Text.text);
			}
			start.Run("click GameCenterGooglePlayButton");
			start.Run("frames 2");
			Assert.Equal("Sign out", menu.GameCenterGooglePlayConnected.text);
			Assert.Equal(1, PlayerPrefs.GetInt("ConnectToGameServices"));
			start.Run("wait 4");
			start.Run("click AchievementButton");
			Assert.False(menu.ToolTip.gameObject.activeSelf);

			start.Run("key Escape");
			start.Run("click Button_Yes");
			Assert.True(start.Quit);
		}

		[Fact]
		public void SettingsChangeVolumesAndOptionsCheatOnlyInDebugRestoreTheBackupAndSaveOnBack()
		{
			string data = NewData();
			GameStart start = MainMenu(data, true);
			start.Run("click Button_Settings2");
			SettingsPanel settings = Active<SettingsPanel>();
			PersistentPlayerData saved = start.Game.Player.PersistentData;
			start.Run("set MusicVolumeSlider 0.456");
			start.Run("call SettingsPanel.OnChangeMusicVolumeSlider");
			start.Run("set SfxVolumeSlider 0.3");
			start.Run("call SettingsPanel.OnChangeSfxVolumeSlider");
			// 0.456 shows as 45%, so the percentage is truncated and not rounded to 46.
			Assert.Equal("Music Volume:45%", settings.MusicVolumeSliderLabel.text);
			Assert.Equal("SFX Volume:30%", settings.SfxVolumeSliderLabel.text);
			Assert.Equal(0.456f, MasterAudio.PlaylistMasterVolume);
			Assert.Equal(0.3f, MasterAudio.MasterVolumeLevel);
			start.Run("set PowerSaveToggle true");
			start.Run("call SettingsPanel.OnChangePowerSaveToggle");
			Assert.True(saved.PowerSave);
			// Power save caps the frame rate at 30; switching it off gives 60 again, and turning
			// best quality off keeps 60.
			Assert.Equal(30, Application.targetFrameRate);
			start.Run("set PowerSaveToggle false");
			start.Run("call SettingsPanel.OnChangePowerSaveToggle");
			Assert.Equal(60, Application.targetFrameRate);
			start.Run("set BestQualityToggle false");
			start.Run("call SettingsPanel.OnChangeBestQuality");
			Assert.False(saved.BestQuality);
			Assert.Equal(60, Application.targetFrameRate);

			// The debug panel is shown only in a debug launch.
			Assert.True(settings.DebugPanel.activeSelf);
			start.Run("call SettingsPanel.CheatStars");
			start.Run("call SettingsPanel.CheatCurrency");
			start.Run("call SettingsPanel.CheatGear");
			Assert.Equal(10, (int)saved.NumStarsEarned);
			Assert.Equal("50", settings.CurrencyLabel.text);
			// Each cheat adds a fixed amount: 10 stars, 50 currency, one gear draw.
			Assert.Equal("Gear Draws: 1", settings.GearLabel.text);
			start.Run("call SettingsPanel.ResetSaveGame");
			Assert.Equal(0, (int)saved.NumStarsEarned);
			// ResetSaveGame clears the same data object in place, including the intro flag.
			Assert.False(saved.IntroWatched);

			start.Run("call SettingsPanel.OnRestoreSaveGame");
			start.Run("click Button_Yes");
			start.Run("wait 1");
			// Restoring loads a different data object from the backup, one with the intro watched.
			Assert.NotSame(saved, start.Game.Player.PersistentData);
			Assert.True(start.Game.Player.PersistentData.IntroWatched);

			start.Run("call SettingsPanel.TestSave");
			start.Run("click Button_Save");
			Assert.Equal("Saved: 0 stars, 0 currency, 0 gear", settings.SaveTestPanel.GetComponent<TestSaveGamePanel>().StatusText.text);

			start.Run("set LeftHandedToggle true");
			start.Run("call SettingsPanel.OnChangeLeftHanded");
			// The left-handed option and the volume are saved when Escape returns to the menu, and
			// the next launch reads them back.
			start.Run("call SettingsPanel.OnChangeMusicVolumeSlider");
			start.Run("key Escape");
			Assert.Equal("MAIN_MENU", start.State);

			start = new GameStart(data);
			start.Run("wait 1");
			Assert.True(start.Game.Player.PersistentData.LeftHanded);
			Assert.Equal(0.456f, MasterAudio.PlaylistMasterVolume);
			start.Run("click Button_Settings2");
			settings = Active<SettingsPanel>();
			// Outside debug the panel is hidden, and calling the cheats and the reset changes
			// nothing.
			Assert.False(settings.DebugPanel.activeSelf);
			foreach (string cheat in new[] { "CheatStars", "CheatCurrency", "CheatGear", "ResetSaveGame" })
			{
				start.Run("call SettingsPanel." + cheat);
			}
			Assert.Equal(0, (int)start.Game.Player.PersistentData.NumStarsEarned);
			Assert.Equal(0, (int)start.Game.Player.PersistentData.SoftCurrency);
			Assert.Empty(start.Game.Player.PersistentData.GachaDraws);
			Assert.True(start.Game.Player.PersistentData.IntroWatched);

			// a first launch has no backup yet, and restoring none keeps the progress
			start = new GameStart(NewData());
			start.Run("wait 1");
			for (int i = 0; i < 10 && start.State == "INTRO"; i++)
			{
				start.Run("click Button_Next");
			}
			start.Run("wait 1");
			// A first launch ends on the map after the intro; Escape steps back from it toward the
			// main menu.
			for (int i = 0; i < 10 && start.State == "PLANET_SELECTION"; i++)
			{
				start.Run("key Escape");
			}
			start.Run("wait 1");
			start.Run("click Button_Settings2");
			PersistentPlayerData progress = start.Game.Player.PersistentData;
			start.Run("call SettingsPanel.OnRestoreSaveGame");
			start.Run("click Button_Yes");
			start.Run("wait 1");
			// With no backup, restoring keeps the same data object and its progress.
			Assert.Same(progress, start.Game.Player.PersistentData);
			Assert.True(start.Game.Player.PersistentData.IntroWatched);
		}

		[Fact]
		public void AchievementsUnlockOnceStepByDifferenceAndReveal()
		{
			string data = NewData();
			GameStart start = MainMenu(data);
			start.Run("click Button_Settings2");
			start.Run("set LeftHandedToggle true");
			start.Run("call SettingsPanel.OnChangeLeftHanded");
			Dictionary<string, PlayGamesAchievement> service = Service(start);
			// Left-handed play unlocks its achievement at 100% and removes it from the local list,
			// so it is not checked again.
			Assert.Equal(100.0, service["YOUR_ACHIEVEMENT_ID_LEFTHANDED"].percentCompleted);
			Assert.Equal(0.0, service["CgkI-tyai7EKEAIQFw"].percentCompleted);
			Assert.DoesNotContain(AchievementManager.Instance.AchievementList, _a => _a.Id == "YOUR_ACHIEVEMENT_ID_LEFTHANDED");
			start.Run("key Escape");

			// The saved unlock is not reported again, even to a service that has lost it.
			File.Delete(Path.Combine(data, "PlayGamesServer.json"));
			start = new GameStart(data);
			start.Run("wait 1");
			start.Run("click Button_Settings2");
			Assert.True(start.Game.Player.PersistentData.LeftHanded);
			service = Service(start);
			Assert.True(service.ContainsKey("CgkI-tyai7EKEAIQFw"));
			// After relaunch the unlock saved on the player side is not sent again, so the service
			// no longer has it.
			Assert.False(service.ContainsKey("YOUR_ACHIEVEMENT_ID_LEFTHANDED"));

			start.Run("key Escape");
			ToMap(start);
			WinTutorial(start, "Planets_0", "City_0 City_1", "City_0 City_2");
			WinTutorial(start, "Planets_1", "City_0 City_1", "City_0 City_2", "City_1 City_3", "City_2 City_3");
			// Two tutorial wins give two stars, sent to the service as two steps.
			Assert.Equal(2, (int)start.Game.Player.PersistentData.NumStarsEarned);
			Assert.Equal(2, Service(start)["YOUR_ACHIEVEMENT_ID_OBSERVER"].currentSteps);
		}

		[Fact]
		public void TheQuestListAcceptsAQuestItsEliteWinCompletesAndTheMilestonePaysRetron()
		{
			string path = NewData();
			GameStart start = MainMenu(path);
			PersistentPlayerData data = start.Game.Player.PersistentData;
			data.NumStarsEarned = 10;
			data.RatingPopup = Game.MAX_RATING_POPUPS;
			data.LastDailyReward = (long)(DateTime.Now - DateTime.MinValue).TotalMilliseconds;
			// The rating popup and daily reward are kept from showing, and gear 4 is owned for the
			// elite level below.
			data.AddGear(4, 1);
			start.Run("click QuestButton");
			start.Run("frames 3");
			// Opening the quest list accepts the quest named Conquer Shahar.
			Assert.Contains(GooglePlayQuestManager.Instance.QuestList, _quest => _quest.Name == "Conquer Shahar");

			// Progress saved while the quest was inactive is sent at the next launch.
			data.AddQuestCompletion(GooglePlayQuestManager.EventIds[0], 1);
			SaveGameManager.Instance.Save(data);
			start.Run("wait 1");
			start = new GameStart(path);
			start.Run("wait 1");
			data = start.Game.Player.PersistentData;
			// The next launch sends the saved quest progress and then clears it from the data.
			Assert.Empty(data.QuestCompletion);
			Assert.Equal(1ul, EventCount(start, GooglePlayQuestManager.EventIds[0]));

			// Shahar, the elite planet of system 3, won.
			start.Run("click Button_Start");
			start.Run("wait 8");
			start.Run("click Button_System3");
			start.Run("wait 1");
			for (int i = 0; i < 10 && GameUI.Instance.DialogPanel.gameObject.activeSelf; i++)
			{
				start.Run("key Escape");
				start.Run("frames 2");
			}
			start.Run("tap Planets_1");
			start.Run("tap Planets_1");
			start.Run("click Button_Play");
			start.Run("click Gear_4");
			start.Run("click Button_Play");
			Assert.Equal("PLAYING", start.State);
			PlayerData human = start.Game.Playfield.CityList[0].Owner;
			foreach (City city in start.Game.Playfield.CityList)
			{
				// Every city is given to the owner of the first city, which ends the level as a
				// win.
				city.TakeOver(human);
			}
			start.Run("frames 2");
			Assert.Equal("LEVEL_SUCCEEDED", start.State);
			Assert.Equal(2ul, EventCount(start, GooglePlayQuestManager.EventIds[0]));
			// 11 stars at 5% per step give 55%, the same rate as 9 steps giving 45% further down.
			Assert.Equal(55.0, Service(start)["YOUR_ACHIEVEMENT_ID_OBSERVER"].percentCompleted);
			start.Run("click Button_Next");
			start.Run("wait 6");

			int currency = data.SoftCurrency;
			for (int i = 0; i < 5 && start.State != "MAIN_MENU"; i++)
			{
				start.Run("key Escape");
			}
			start.Run("wait 1");
			// Signed out before the claim is answered: the failed claim pays nothing.
			start.Run("click QuestButton");
			// Signing out right after the quest button leaves the claim unanswered, and no
			// currency is paid.
			start.Run("click GameCenterGooglePlayButton");
			start.Run("wait 1");
			Assert.Equal(currency, (int)data.SoftCurrency);
			start.Run("click GameCenterGooglePlayButton");
			start.Run("wait 1");
			start.Run("click QuestButton");
			start.Run("wait 1");
			start.Run("click Button_Start");
			start.Run("wait 1");
			// After signing in again and opening the quest list, the milestone adds 50 currency,
			// shown on the map.
			Assert.Contains("CurrencyLabel: " + (currency + 50) + "\n", start.Screen());
		}
	
		[Fact]
		public void TriggersHoldOnlyInTheirStateAtTheirThresholdAndWaitForTheSignIn()
		{
			GameStart start = MainMenu(NewData());
			PersistentPlayerData data = start.Game.Player.PersistentData;
			data.LeftHanded = true;
			data.PlayTime = 3590f;
			data.PointsForPaidMode = 375;
			// These values give no achievement on the main menu.
			Assert.Null(AchievementManager.Instance.CheckForAchievements());
			start.Run("click GameCenterGooglePlayButton");
			start.Run("click Button_Settings2");
			// Signed out, the left-handed achievement found in the settings stays in the local
			// list and waits; after signing in it reaches the service.
			Assert.Contains(AchievementManager.Instance.AchievementList, _a => _a.Id == "YOUR_ACHIEVEMENT_ID_LEFTHANDED");
			start.Run("key Escape");
			start.Run("click GameCenterGooglePlayButton");
			start.Run("click Button_Settings2");
			Assert.True(Service(start).ContainsKey("YOUR_ACHIEVEMENT_ID_LEFTHANDED"));
			start.Run("key Escape");

			ToMap(start);
			Dictionary<string, PlayGamesAchievement> service = Service(start);
			Assert.True(service.ContainsKey("YOUR_ACHIEVEMENT_ID_SUPPORTER_BRONZE"));
			// 375 points are enough for bronze but not silver, and 3590 seconds are not enough for
			// veteran.
			Assert.False(service.ContainsKey("YOUR_ACHIEVEMENT_ID_SUPPORTER_SILVER"));
			Assert.False(service.ContainsKey("YOUR_ACHIEVEMENT_ID_VETERAN"));
			// An entry whose gear-mode trigger is unmet does not hold back a later one.
			AchievementData outfitter = AchievementManager.Instance.AchievementList.First(_a => _a.Trigger2 == "GearMode");
			AchievementManager.Instance.AchievementList.Remove(outfitter);
			AchievementManager.Instance.AchievementList.Insert(0, outfitter);
			data.NumStarsEarned = 2;
			// At 3600 seconds with two stars, veteran is reported.
			data.PlayTime = 3600f;
			Assert.True(Service(start).ContainsKey("YOUR_ACHIEVEMENT_ID_VETERAN"));
		}

		[Fact]
		public void StepsLoadFromTheServiceAndQuestEventsNeedAPrimePlanetAndWaitForTheAcceptedQuest()
		{
			string data = NewData();
			GameStart start = MainMenu(data);
			string observer = "YOUR_ACHIEVEMENT_ID_OBSERVER";
			AchievementManager.Instance.IncrementAchievement(observer, 9);
			// Nine steps are reported as 45%.
			Assert.Equal(45.0, Service(start)[observer].percentCompleted);
			start = new GameStart(data);
			start.Run("wait 1");
			// After relaunch the local step count is read back from the service.
			Assert.Equal(9, AchievementManager.Instance.AchievementList.First(_a => _a.Id == observer).CurrentSteps);
			AchievementManager.Instance.IncrementAchievement(observer, 9);
			Assert.Equal(9, Service(start)[observer].currentSteps);
			// Asking for 9 again sends nothing, and 12 moves the service to 12, so only the
			// difference to the given total is added.
			AchievementManager.Instance.IncrementAchievement(observer, 12);
			Assert.Equal(12, Service(start)[observer].currentSteps);

			// Planet 5 is not a prime planet, so its event is refused with an exception.
			Assert.Throws<ApplicationException>(() => GooglePlayQuestManager.Instance.IncrementEvent(5, 1));

			// A prime win before its quest is accepted is kept and sent once the quest is.
			string eventId = GooglePlayQuestManager.EventIds[0];
			GooglePlayQuestManager.Instance.IncrementEvent(GooglePlayQuestManager.PrimePlanetIds[0], 1);
			// A prime win before its quest is accepted reaches the service only when the quest
			// list is opened, and it is then cleared from the data.
			Assert.Equal(0ul, EventCount(start, eventId));
			start.Run("click QuestButton");
			start.Run("frames 3");
			Assert.Equal(1ul, EventCount(start, eventId));
			Assert.Empty(start.Game.Player.PersistentData.QuestCompletion);
		}
	}
}
