// Jobs 5, 6 and 7: the planet map, the level start from it, and its draws, popups and dialogs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Example;
using TorvaTec;
using TorvaTec.UI;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Drives the game through text commands given to GameStart.Run and reads displayed labels from
	/// Screen() as "Name: text" lines.
	/// </summary>
	public class MapTests
	{
		/// <summary>
		/// A later launch over a save made by the setup, entered from the main menu onto the map.
		/// The map's dialogs are seen and no popup is due unless the setup says otherwise.
		/// </summary>
		private static GameStart OpenMap(Action<PersistentPlayerData> _setup)
		{
			// Each call writes into a new temp folder, so no save carries over between calls.
			string data = Path.Combine(Path.GetTempPath(), "map" + Guid.NewGuid());
			Directory.CreateDirectory(data);
			PersistentPlayerData save = new PersistentPlayerData();
			// The defaults keep the intro, the two map dialogs, the rating popup and the daily
			// reward from showing; _setup runs after them, so a test can undo any of them.
			save.IntroWatched = true;
			save.AddTriggeredDialog("Welcome");
			save.AddTriggeredDialog("ShopUnlocked");
			save.RatingPopup = Game.MAX_RATING_POPUPS;
			save.LastDailyReward = (long)(DateTime.Now - DateTime.MinValue).TotalMilliseconds;
			_setup(save);
			// The save file is written before GameStart, so the launch loads it rather than making
			// a new one.
			File.WriteAllBytes(Path.Combine(data, SaveGameManager.SAVE_FILE_NAME + ".bytes"), save.ToBytes());
			GameStart start = new GameStart(data);
			start.Run("wait 1");
			Assert.Equal("MAIN_MENU", start.State);
			start.Run("click Button_Start");
			// Gives the change from the main menu to the map time to finish.
			start.Run("wait 1.5");
			Assert.Equal("PLANET_SELECTION", start.State);
			return start;
		}

		private static PlanetSelectionPanel Map
		{
			get { return GameUI.Instance.PlanetSelectionPanel; }
		}

		private static PersistentPlayerData Saved()
		{
			// Reads the save file from disk, so these checks prove that a value was written and
			// not only held in memory.
			return PersistentPlayerData.FromBytes(File.ReadAllBytes(SaveGameManager.GetLocalPath(SaveGameManager.SAVE_FILE_NAME)));
		}

		private static int ShownSystem
		{
			get { return Map.PlanetSystem.SystemData.Id; }
		}

		[Fact]
		public void MapNavigatesSelectsAndUnlocksWhatNewStarsOpen()
		{
			GameStart start = OpenMap(_save =>
			{
				// 11 stars earned against 5 already shown on the map leaves 6 new stars for the
				// map to play out; a RatingPopup of 1 is below the maximum, so the rating popup
				// can still come.
				_save.NumStarsEarned = 11;
				_save.NumStarsInPlanetSelection = 5;
				_save.LastSelectedSystem = 3;
				_save.SoftCurrency = 42;
				_save.RatingPopup = 1;
			});
			Assert.Equal(3, ShownSystem);
			Assert.Contains("StarsLabel: 11/68\n", start.Screen());
			Assert.Contains("CurrencyLabel: 42\n", start.Screen());

			// the stars earned since the last visit open Shahar, system 4 and galaxy 2, one after another
			GalaxySelectionItem galaxy1 = Map.GalaxyInfos[0].SelectionItem;
			GalaxySelectionItem galaxy2 = Map.GalaxyInfos[1].SelectionItem;
			GameObject shaharLock = Map.PlanetSystem.Planets[1].Lock;
			// The three locks in the order they are expected to open.
			GameObject[] locks = { shaharLock, galaxy1.Lock[3], galaxy2.Lock[0] };
			Assert.All(locks, _lock => Assert.True(_lock.activeSelf));
			Assert.True(Map.UnlockedPanel.gameObject.activeSelf);
			List<GameObject> unlocked = new List<GameObject>();
			// Up to 60 steps of 0.25 s, stopping when the rating popup appears; each step records
			// the locks that have just opened, so the comparison below also checks their order.
			for (int i = 0; i < 60 && !GameUI.Instance.RatingPopup.gameObject.activeSelf; i++)
			{
				unlocked.AddRange(locks.Where(_lock => !_lock.activeSelf && !unlocked.Contains(_lock)));
				start.Run("wait 0.25");
			}
			Assert.Equal(locks, unlocked);
			Assert.False(Map.UnlockedPanel.gameObject.activeSelf);
			Assert.Equal(5, ShownSystem);
			Assert.Equal(1, Map.ActiveGalaxy);
			// The stars shown are saved as 11, so the same unlocks are not played again at the
			// next visit.
			Assert.Equal(11, (int)Saved().NumStarsInPlanetSelection);
			// then the map accepts popups
			Assert.True(GameUI.Instance.RatingPopup.gameObject.activeSelf);
			start.Run("key Escape");
			Assert.False(GameUI.Instance.RatingPopup.gameObject.activeSelf);

			// a locked planet shakes its lock, an open one is selected with its info, empty space deselects
			start.Run("tap");
			start.Run("tap Planets_1");
			start.Run("wait 0.3");
			// After 0.3 s the lock of the locked planet is scaled off one, while no planet gets
			// selected.
			Assert.NotEqual(Vector3.one, Map.PlanetSystem.Planets[1].Lock.transform.localScale);
			Assert.Null(Map.PlanetVisual);
			start.Run("tap Planets_0");
			Assert.Equal("Kora", Map.PlanetVisual.Data.Name);
			Assert.Contains("NameLabel: Vesper Kora\nDifficultyLabel: <color=#95ed16>Easy\n", start.Screen());
			start.Run("swipe right");
			start.Run("tap");
			start.Run("wait 1");
			Assert.Null(Map.PlanetVisual);
			Assert.False(Map.PlanetInfo.gameObject.activeSelf);
			// The swipe made while a planet was selected did not move the map away from system 5.
			Assert.Equal(5, ShownSystem);

			// arrows change the galaxy, swipes and system buttons the system, a locked system tells its stars
			start.Run("call PlanetSelectionPanel.OnScrollLeft");
			Assert.Equal(0, Map.ActiveGalaxy);
			start.Run("call PlanetSelectionPanel.OnScrollRight");
			Assert.Equal(1, Map.ActiveGalaxy);
			start.Run("swipe right");
			start.Run("wait 1.5");
			Assert.Equal(4, ShownSystem);
			// The galaxy follows the shown system: system 4 is in galaxy 0 and system 5 in galaxy
			// 1.
			Assert.Equal(0, Map.ActiveGalaxy);
			start.Run("swipe left");
			start.Run("wait 1.5");
			Assert.Equal(5, ShownSystem);
			start.Run("click Button_System2");
			start.Run("wait 1.5");
			Assert.Equal(2, ShownSystem);
			// Choosing a system with its button is also stored as the last selected system.
			Assert.Equal(2, (int)start.Game.Player.PersistentData.LastSelectedSystem);
			start.Run("click Button_System6");
			start.Run("wait 1.5");
			// System 6 is locked, so the map stays on system 2 and the tooltip names the 14 stars
			// it needs.
			Assert.Equal(2, ShownSystem);
			Assert.Equal("Collect <sprite=0> 14 to unlock that system!", Map.ToolTip.Text.text);
			Assert.True(Map.ToolTip.gameObject.activeSelf);

			// a scene left while the system slides out loads no system into the planets it clears
			start.Run("click Button_System1");
			// Only 10 frames pass, so the slide to system 1 is still running when the next launch
			// replaces the scene.
			start.Run("frames 10");
			TextWriter console = Console.Out;
			StringWriter log = new StringWriter();
			// Console output is captured during that launch and restored in finally even if the
			// launch throws.
			Console.SetOut(log);
			try
			{
				new GameStart(Path.Combine(Path.GetTempPath(), "map" + Guid.NewGuid()));
			}
			finally
			{
				Console.SetOut(console);
			}
			Assert.DoesNotContain("Exception", log.ToString());
		}

		[Fact]
		public void PlayStartsTutorialsAtOnceAndOtherPlanetsThroughGearSelection()
		{
			// With all 8 stars already shown, nothing unlocks; planet 0 of the shown system is a
			// tutorial, so Play starts the level at once at difficulty 0.
			GameStart start = OpenMap(_save => _save.NumStarsEarned = _save.NumStarsInPlanetSelection = 8);
			start.Run("tap");
			start.Run("tap Planets_0");
			start.Run("click Button_Play");
			Assert.Equal("PLAYING", start.State);
			Assert.Equal(0, start.Game.Difficulty);

			// Ferra was won on its top difficulty, elite Shahar on the easiest
			start = OpenMap(_save =>
			{
				_save.NumStarsEarned = 8;
				_save.NumStarsInPlanetSelection = 8;
				_save.LastSelectedSystem = 3;
				_save.LevelDifficulty[5] = 2;
				_save.LevelDifficulty[11] = 0;
				_save.AddGear(3, 1);
			});
			start.Run("tap");
			start.Run("tap Planets_0");
			// Ferra's saved difficulty of 2 is shown as Hard and is the difficulty the level
			// starts with below.
			Assert.Contains("DifficultyLabel: <color=#dd5728>Hard\n", start.Screen());
			start.Run("click Button_Play");
			// Outside tutorials, the first Play opens gear selection, listing owned gear with its
			// count.
			Assert.True(Map.GearSelectionMode);
			Assert.Contains("Gear_3: Scout Kit x1\n", start.Screen());
			start.Run("click Button_Play");
			// Play with no gear chosen opens the gear requester; Cancel closes it and leaves gear
			// selection on.
			Assert.True(Map.GearRequesterPanel.gameObject.activeSelf);
			start.Run("click Button_Cancel");
			Assert.False(Map.GearRequesterPanel.gameObject.activeSelf);
			Assert.True(Map.GearSelectionMode);
			start.Run("click Button_Play");
			start.Run("click Button_Shop");
			Assert.Equal("SHOP", start.State);
			// Returning from the shop lands back on the map with gear selection still on.
			start.Run("key Escape");
			start.Run("wait 1.5");
			Assert.Equal("PLANET_SELECTION", start.State);
			Assert.True(Map.GearSelectionMode);
			start.Run("click Button_Play");
			start.Run("click Button_PlayWithoutGear");
			Assert.Equal("PLAYING", start.State);
			Assert.Null(start.Game.SelectedGear);
			Assert.Equal(2, start.Game.Difficulty);

			start = OpenMap(_save =>
			{
				_save.NumStarsEarned = 8;
				_save.NumStarsInPlanetSelection = 8;
				_save.LastSelectedSystem = 3;
				_save.LevelDifficulty[11] = 0;
				_save.AddGear(3, 1);
			});
			start.Run("tap");
			start.Run("tap Planets_1");
			// Shahar is elite; its saved difficulty 0 is shown as Very Hard and the level starts
			// at 1 + ELITE_DIFFICULTY.
			Assert.Contains("DifficultyLabel: <color=#e8341c>Very Hard\n", start.Screen());
			start.Run("click Button_Play");
			start.Run("click Gear_3");
			start.Run("click Button_Play");
			Assert.Equal("PLAYING", start.State);
			// The gear clicked before Play is the gear the level starts with.
			Assert.Equal(3, start.Game.SelectedGear.Id);
			Assert.Equal(1 + Game.ELITE_DIFFICULTY, start.Game.Difficulty);
		}

		[Fact]
		public void MapShowsDialogRatingAndDailyRewardThenRevealsAndSavesDraws()
		{
			GameStart start = OpenMap(_save =>
			{
				_save.NumStarsEarned = 9;
				_save.NumStarsInPlanetSelection = 9;
				_save.LastSelectedSystem = 2;
				_save.RatingPopup = 0;
				// With LastDailyReward at 0 the daily reward is due, and removing Welcome makes
				// that dialog show again.
				_save.LastDailyReward = 0;
				_save.AddGachaDraws(2, 11);
				_save.TriggeredDialogs.Remove("Welcome");
			});
			DialogPanel dialog = GameUI.Instance.DialogPanel;
			Assert.True(dialog.DialogActive);
			Assert.Equal("Welcome aboard. This is the star map of the Helion system.", dialog.Text.text);
			start.Run("key Escape");
			Assert.StartsWith("Select a planet", dialog.Text.text);
			// The rating popup stays hidden while a dialog page is open.
			Assert.False(GameUI.Instance.RatingPopup.gameObject.activeSelf);
			start.Run("key Escape");
			Assert.False(dialog.gameObject.activeSelf);
			// Closing the last page stores Welcome as triggered again.
			Assert.Contains("Welcome", start.Game.Player.PersistentData.TriggeredDialogs);

			// 7 stars show the rating popup; "later" counts one and opens the pending eleven draws,
			// rolled in pairs but for the last, and revealed one by one
			start.Run("frames 2");
			Assert.True(GameUI.Instance.RatingPopup.gameObject.activeSelf);
			UnityEngine.Random.InitState(5);
			start.Run("key Escape");
			// Escape on the rating popup counts one showing and saves it as 1.
			Assert.Equal(1, (int)Saved().RatingPopup);
			// At this point the file still holds one pending draws entry, while two frames later
			// the in-memory list is already empty.
			Assert.Single(Saved().GachaDraws);
			ShopGearReward reward = Map.CurrentGearReward;
			Vector3 rest = reward.transform.localPosition;
			Func<int> shown = () => reward.Gear.transform.Cast<Transform>().Count(_slot => _slot.gameObject.activeSelf);
			start.Run("frames 2");
			Assert.Equal(1, shown());
			Assert.Empty(start.Game.Player.PersistentData.GachaDraws);
			// The OK button stays disabled until the reveal ends, about three seconds later.
			Assert.False(reward.OkButton.enabled);
			start.Run("wait 3");
			Assert.True(reward.OkButton.enabled);
			// One shown slot per kind of gear owned, and more than one kind was drawn.
			Assert.Equal(start.Game.Player.PersistentData.Gears.Count, shown());
			Assert.True(shown() > 1);
			Assert.Equal(11, start.Game.Player.PersistentData.Gears.Values.Sum(_count => (int)_count));
			// Drawn gear is not in the save file yet; it is written only when the reveal is
			// closed.
			Assert.Empty(Saved().Gears);
			// the reveal's shakes overlap, and the last one ends where the panel rests
			start.Run("wait 1");
			Assert.Equal(rest, reward.transform.localPosition);
			start.Run("key Escape");
			start.Run("wait 0.5");
			Assert.Null(Map.CurrentGearReward);
			Assert.Equal(11, Saved().Gears.Values.Sum(_count => (int)_count));
			Assert.Empty(Saved().GachaDraws);

			// 9 stars show it again; "rate" ends it, and with no draws pending no reveal opens
			start.Run("frames 2");
			Assert.True(GameUI.Instance.RatingPopup.gameObject.activeSelf);
			start.Run("call RatingPopup.RateGame");
			// Rating ends the popup by saving 3 showings, and with no draws pending no reveal
			// opens.
			Assert.Equal(3, (int)Saved().RatingPopup);
			Assert.Null(Map.CurrentGearReward);

			// the daily reward is due: its draw is revealed and saved
			start.Run("frames 2");
			Assert.False(GameUI.Instance.RatingPopup.gameObject.activeSelf);
			// The daily reward popup waits until the rating popup is gone.
			Assert.True(GameUI.Instance.DailyRewardPopup.gameObject.activeSelf);
			start.Run("click Button_Collect");
			Assert.NotNull(Map.CurrentGearReward);
			start.Run("wait 1");
			start.Run("key Escape");
			start.Run("wait 0.5");
			Assert.Null(Map.CurrentGearReward);
			// 11 drawn earlier plus the 1 from the daily reward.
			Assert.Equal(12, Saved().Gears.Values.Sum(_count => (int)_count));
			Assert.Empty(Saved().GachaDraws);
			Assert.False(GameUI.Instance.DailyRewardPopup.gameObject.activeSelf);

			// the back key closes the top layer, then leaves gear selection, then the map
			start.Run("tap");
			start.Run("tap Planets_0");
			start.Run("click FeedbackButton");
			start.Run("key Escape");
			// Each Escape closes only the top layer: the feedback panel, then the gear requester,
			// then gear selection, and only then the map.
			Assert.False(Map.FeedbackPanel.activeSelf);
			start.Run("click Button_Play");
			start.Run("click Button_Play");
			start.Run("key Escape");
			Assert.False(Map.GearRequesterPanel.gameObject.activeSelf);
			Assert.True(Map.GearSelectionMode);
			start.Run("key Escape");
			Assert.False(Map.GearSelectionMode);
			Assert.Equal("PLANET_SELECTION", start.State);
			start.Run("key Escape");
			Assert.Equal("MAIN_MENU", start.State);
		}

		[Fact]
		public void PlanetDataFitsTheMapAndEachPlanetHasItsLevel()
		{
			new GameStart(Path.Combine(Path.GetTempPath(), "map" + Guid.NewGuid()));
			PlanetSystemDatabase database = UnityEngine.Object.FindObjectOfType<PlanetSystemDatabase>();
			List<PlanetSystemData> systems = database.SystemDatabase.Values.ToList();
			// Twelve systems with ids 1 to 12, in that order.
			Assert.Equal(Enumerable.Range(1, 12), systems.Select(_system => _system.Id));
			for (int i = 0; i < systems.Count; i++)
			{
				// Systems are grouped NUM_SYSTEMS at a time into galaxies numbered from 1.
				Assert.Equal(i / GalaxySelectionItem.NUM_SYSTEMS + 1, systems[i].SystemOrGalaxy);
				// The first system needs no stars, and each later one needs more than the one
				// before.
				Assert.True(i == 0 ? systems[i].Stars == 0 : systems[i].Stars > systems[i - 1].Stars);
			}
			foreach (PlanetSystemData planet in database.PlanetDatabase.Values)
			{
				// A planet never needs fewer stars than its system, and an elite planet must be
				// one of the prime planets.
				Assert.True(planet.Stars >= database.SystemDatabase[planet.SystemOrGalaxy].Stars, planet.Name);
				Assert.True(!planet.Elite || GooglePlayQuestManager.PrimePlanetIds.Contains(planet.Id), planet.Name);
				// Each planet's level is a text asset under Levels/ named by its story name with
				// the spaces removed.
				Assert.NotNull(Resources.Load<TextAsset>("Levels/" + planet.StoryName.Replace(" ", string.Empty)));
			}
			Assert.Contains(database.PlanetDatabase.Values, _planet => Playfield.IsSelectedPlanetTutorial(_planet.StoryName));
		}

		[Fact]
		public void AMissingOrLockedSavedSystemShowsTheFirst()
		{
			// System 99 does not exist, so the map shows system 1 and stores 1 as the last
			// selected.
			OpenMap(_save => _save.LastSelectedSystem = 99);
			Assert.Equal(1, ShownSystem);
			Assert.Equal(1, (int)Game.Instance.Player.PersistentData.LastSelectedSystem);
			OpenMap(_save =>
			{
				// 4 stars are too few to open system 3, so the map falls back to system 1.
				_save.NumStarsEarned = _save.NumStarsInPlanetSelection = 4;
				_save.LastSelectedSystem = 3;
			});
			Assert.Equal(1, ShownSystem);
		}

		[Fact]
		public void PopupsWaitForTheirStarsAndTheirDay()
		{
			// Milliseconds since DateTime.MinValue, the same scale OpenMap uses for
			// LastDailyReward.
			long now = (long)(DateTime.Now - DateTime.MinValue).TotalMilliseconds;
			long minute = 60 * 1000;
			// too few stars to rate, and a daily reward a minute short of a day ago
			OpenMap(_save =>
			{
				// 6 stars are below the 7 at which the rating popup appears.
				_save.NumStarsEarned = _save.NumStarsInPlanetSelection = 6;
				_save.RatingPopup = 0;
				// The last reward is one minute short of NextDailyReward ago, so it is not due.
				_save.LastDailyReward = now - GachaManager.NextDailyReward + minute;
			}).Run("wait 1");
			Assert.False(GameUI.Instance.RatingPopup.gameObject.activeSelf);
			Assert.False(GameUI.Instance.DailyRewardPopup.gameObject.activeSelf);
			// a day ago, but too few stars for daily rewards
			OpenMap(_save =>
			{
				_save.NumStarsEarned = _save.NumStarsInPlanetSelection = GachaManager.MinStarsDailyRewards - 1;
				// Here the reward is due by time, a minute past NextDailyReward, but one star
				// short of MinStarsDailyRewards.
				_save.LastDailyReward = now - GachaManager.NextDailyReward - minute;
			}).Run("wait 1");
			Assert.False(GameUI.Instance.DailyRewardPopup.gameObject.activeSelf);
		}

		[Fact]
		public void EasyDrawsStayBelowEpicAndTutorialsHaveTheirGear()
		{
			new GameStart(Path.Combine(Path.GetTempPath(), "map" + Guid.NewGuid()));
			GachaManager gacha = GachaManager.Instance;
			for (int i = 0; i < 200; i++)
			{
				// the easy table gives no epic or legendary gear
				Assert.True(gacha.DrawGacha(0, Game.DIFFICULTY_EASY).Rarity <= CardData.RARITY_RARE);
			}
			Assert.Equal(1, gacha.GetTutorialGear("Tutorial 1").Id);
			// A story name with no tutorial gear gives null.
			Assert.Null(gacha.GetTutorialGear("Calyx"));
		}
	}
}
