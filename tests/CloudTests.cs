// Jobs 14 to 16: cloud saves and backups, the level editor and test level, the level upload from the settings.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Example;
using GooglePlayGames;
using TorvaTec;
using TorvaTec.UI;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Each test builds its own GameStart on a fresh folder from NewDataPath, so no save, backup or
	/// upload carries over from one test to the next.
	/// </summary>
	public class CloudTests
	{
		/// <summary>
		/// A new Guid makes the folder unique on every call; nothing here deletes it afterwards.
		/// </summary>
		private static string NewDataPath()
		{
			return Path.Combine(Path.GetTempPath(), "cloud" + Guid.NewGuid());
		}

		/// <summary>
		/// The flag is static, so a test that sets it to true must set it back to false before
		/// ending. The iOS back end is chosen for IPhonePlayer and Play Games for every other
		/// platform, which covers both InlineData cases.
		/// </summary>
		private static void NoReply(RuntimePlatform _platform, bool _noReply)
		{
			if (_platform == RuntimePlatform.IPhonePlayer)
			{
				ISN_GameSaves.TestNoReply = _noReply;
			}
			else
			{
				PlayGamesPlatform.TestNoReply = _noReply;
			}
		}

		[Theory]
		[InlineData(RuntimePlatform.Android)]
		[InlineData(RuntimePlatform.IPhonePlayer)]
		public void SaveReachesTheCloudAndBackupIsRestored(RuntimePlatform _platform)
		{
			// The same folder is reused for the relaunch below, so the second GameStart sees what
			// the first one saved.
			string data = NewDataPath();
			GameStart start = new GameStart(data, false, _platform);
			start.Run("wait 1");
			// At most ten clicks pass the intro, so an intro that never ends cannot loop the test
			// forever.
			for (int i = 0; i < 10 && start.State == "INTRO"; i++)
			{
				start.Run("click Button_Next");
			}
			start.Run("wait 1");
			Assert.Equal("PLANET_SELECTION", start.State);

			// A new launch with no local save finds the save in the cloud.
			File.Delete(SaveGameManager.GetLocalPath(SaveGameManager.SAVE_FILE_NAME));
			// With the local save deleted, the only copy left is in the cloud. Reaching MAIN_MENU
			// instead of the intro shows that it was found and loaded.
			start = new GameStart(data, false, _platform);
			Assert.IsType(_platform == RuntimePlatform.IPhonePlayer ? typeof(GameCenterSavedGame) : typeof(GooglePlaySavedGame), SaveGameManager.Instance.SavedGames);
			start.Run("wait 1");
			Assert.Equal("MAIN_MENU", start.State);

			// The loaded save was backed up; with the local backup gone it is restored from the cloud.
			Assert.True(File.Exists(SaveGameManager.GetLocalPath(SaveGameManager.BACKUP_FILE_NAME)));
			// Deleting the local backup forces the restore below to fetch it from the cloud.
			File.Delete(SaveGameManager.GetLocalPath(SaveGameManager.BACKUP_FILE_NAME));
			start.Run("click Button_Settings2");
			// Coins set to 50 before the restore come back as 0 afterwards, which proves the data
			// came from the backup and not from memory.
			start.Game.Player.PersistentData.SoftCurrency = 50;
			start.Run("call SettingsPanel.OnRestoreSaveGame");
			start.Run("click Button_Yes");
			start.Run("wait 1");
			Assert.Equal(0, (int)start.Game.Player.PersistentData.SoftCurrency);
			// The restored save is the one written after the intro, so IntroWatched is true.
			Assert.True(start.Game.Player.PersistentData.IntroWatched);
		}

		[Theory]
		[InlineData(RuntimePlatform.Android)]
		[InlineData(RuntimePlatform.IPhonePlayer)]
		public void SaveWhileAnotherRunsAndWithoutReplyFails(RuntimePlatform _platform)
		{
			GameStart start = new GameStart(NewDataPath(), false, _platform);
			start.Run("wait 1");
			ISavedGames saved = SaveGameManager.Instance.SavedGames;
			byte[] bytes = { 1, 2, 3 };
			List<bool> results = new List<bool>();
			List<bool> firstResults = new List<bool>();
			// The first save takes the slot. The second is issued before any frame passes, so it
			// is refused at once with false while the first one is still pending.
			saved.SaveGame("slot", firstResults.Add, bytes, 1f);
			saved.SaveGame("slot", results.Add, bytes, 1f);
			Assert.Equal(new[] { false }, results);
			start.Run("wait 0.2");
			Assert.Equal(new[] { true }, firstResults);
			Assert.False(saved.SavingInProgress);
			// FileExists is asked only after the fetch has had 0.2 s of game time to finish.
			saved.FetchAllSavedGames(results.Add);
			start.Run("wait 0.2");
			Assert.True(saved.FileExists("slot"));

			// A load asked while another runs, at once or while it reads, fails; the first gets its data.
			List<string> loads = new List<string>();
			List<string> otherLoads = new List<string>();
			// The 'other' load is refused twice: once when asked in the same frame as 'slot', and
			// once a frame later while 'slot' is still reading. Only 'slot' gets its name back.
			saved.LoadGame("slot", (_name, _data) => loads.Add(_name), () => loads.Add("failed"));
			saved.LoadGame("other", (_name, _data) => otherLoads.Add(_name), () => otherLoads.Add("failed"));
			start.Run("frames 1");
			saved.LoadGame("other", (_name, _data) => otherLoads.Add(_name), () => otherLoads.Add("failed"));
			start.Run("wait 0.2");
			Assert.Equal(new[] { "slot" }, loads);
			Assert.Equal(new[] { "failed", "failed" }, otherLoads);

			// No reply: the save and the load fail once their 15 seconds are up; a backup's reply is
			// not the save's.
			results.Clear();
			loads.Clear();
			List<bool> backups = new List<bool>();
			// Only the save and load calls are made while NoReply is set. The backup is sent after
			// the flag is cleared, so it gets a real reply.
			NoReply(_platform, true);
			saved.SaveGame("slot", results.Add, bytes, 2f);
			saved.LoadGame("slot", (_name, _data) => loads.Add(_name), () => loads.Add("failed"));
			NoReply(_platform, false);
			saved.SaveBackup("backup", backups.Add, bytes, 2f);
			// At 14 s the backup has answered true but the save and load still wait. At 14 + 1.5 =
			// 15.5 s they are past their 15 seconds and fail with false and 'failed'.
			start.Run("wait 14");
			Assert.Equal(new[] { true }, backups);
			Assert.Empty(results);
			Assert.Empty(loads);
			Assert.True(saved.SavingInProgress);
			start.Run("wait 1.5");
			Assert.Equal(new[] { false }, results);
			Assert.Equal(new[] { "failed" }, loads);
			Assert.False(saved.SavingInProgress);
			Assert.False(saved.LoadingInProgress);

			// The game's own save waits in SAVING until the back end gives up.
			NoReply(_platform, true);
			// The manager is still in STATE_SAVING at 14 s and back in STATE_IDLE by 15.5 s.
			SaveGameManager.Instance.Save(start.Game.Player.PersistentData);
			start.Run("wait 14");
			Assert.Equal(SaveGameManager.STATE_SAVING, SaveGameManager.Instance.Fsm.GetState());
			start.Run("wait 1.5");
			Assert.Equal(SaveGameManager.STATE_IDLE, SaveGameManager.Instance.Fsm.GetState());

			// Clearing the static flag here keeps the next test's back end answering. The new save
			// then succeeds, so results reads false, true.
			NoReply(_platform, false);
			saved.SaveGame("slot", results.Add, bytes, 3f);
			start.Run("wait 0.2");
			Assert.Equal(new[] { false, true }, results);
		}

		[Fact]
		public void GameCenterLoadsTheNewestConflictingSaveAndResolvesIt()
		{
			GameStart start = new GameStart(NewDataPath(), false, RuntimePlatform.IPhonePlayer);
			// The backup's copies, newer, are not taken for the save.
			foreach (int coins in new[] { 3, 7, 9, 9 })
			{
				PersistentPlayerData copy = new PersistentPlayerData { IntroWatched = true, SoftCurrency = coins, PlayTime = 10 - coins };
				ISN_GameSaves.TestAddConflictingSave(coins < 9 ? SaveGameManager.SAVE_FILE_NAME : SaveGameManager.BACKUP_FILE_NAME, copy.ToBytes());
				Thread.Sleep(5);
			}
			start.Run("wait 1");
			Assert.Equal("MAIN_MENU", start.State);
			Assert.Equal(7, (int)start.Game.Player.PersistentData.SoftCurrency);

			ISavedGames saved = SaveGameManager.Instance.SavedGames;
			// After the conflict is resolved, a fresh fetch still finds the save name.
			saved.FetchAllSavedGames(_ok => { });
			start.Run("wait 0.2");
			Assert.True(saved.FileExists(SaveGameManager.SAVE_FILE_NAME));
		}

		[Fact]
		public void EditorTestsTheTestLevelAndReloadsIt()
		{
			GameStart start = new GameStart(NewDataPath());
			start.Run("wait 1");
			start.Run("call MainMenuPanel.Button_Editor2");
			Assert.Equal("LEVEL_EDIT", start.State);
			Assert.True(start.Game.Playfield.gameObject.activeSelf);
			// On the first entry no level is loaded yet, so the label is empty.
			Assert.Contains("LevelLabel: \n", start.Screen());

			start.Run("call LevelEditor.Button_TestLevel");
			Assert.Equal("TEST_LEVEL", start.State);
			Assert.Equal("TestLevel", start.Game.Playfield.LevelName);
			Assert.Contains("City_2_Label: 20", start.Screen());
			// Without the booster toggle, the test run hides the cards list.
			Assert.False(GameUI.Instance.PlayingPanel.CardsList.activeSelf);
			// The loop runs for at most 300 s of game time in 10 s steps and stops as soon as the
			// state leaves TEST_LEVEL.
			for (int i = 0; i < 30 && start.State == "TEST_LEVEL"; i++)
			{
				start.Run("wait 10");
			}
			// The run ends in pause, without rewards.
			Assert.Equal("PAUSED", start.State);
			Assert.NotEqual(Playfield.GAMESTATUS_PLAYING, start.Game.Playfield.GameStatus);
			// A test run earns no stars, so the count stays at 0.
			Assert.Equal(0, (int)start.Game.Player.PersistentData.NumStarsEarned);

			// Quitting with confirmation returns to the editor with TestLevel reloaded, as the
			// labels below show.
			start.Run("click Button_Quit");
			start.Run("click Button_Yes");
			Assert.Equal("LEVEL_EDIT", start.State);
			string screen = start.Screen();
			Assert.Contains("LevelLabel: TestLevel", screen);
			Assert.Contains("City_0_Label: 20", screen);

			// Only the first entry after a test run reloads the test level; boosters show the cards.
			start.Run("call LevelEditor.Button_MainMenu");
			// On the second entry City_0 is absent, so the test level is not reloaded this time.
			start.Run("call MainMenuPanel.Button_Editor2");
			Assert.DoesNotContain("City_0", start.Screen());
			// With BoosterToggle on, the test run shows the cards list.
			start.Run("set BoosterToggle true");
			start.Run("call LevelEditor.Button_TestLevel");
			Assert.True(GameUI.Instance.PlayingPanel.CardsList.activeSelf);
		}

		[Fact]
		public void TheDebugSettingsUploadTheTestLevelAndAFailedUploadIsReported()
		{
			string data = NewDataPath();
			// Passing true to MainMenu gives the debug settings that offer UploadTestLevel, per
			// this test's name.
			GameStart start = MenuTests.MainMenu(data, true);
			start.Run("click Button_Settings2");
			// Console output is captured to read the uploader's log. The finally block restores
			// the original writer even when an assert throws.
			TextWriter console = Console.Out;
			StringWriter log = new StringWriter();
			Console.SetOut(log);
			try
			{
				start.Run("call SettingsPanel.UploadTestLevel");
				start.Run("wait 6");
				// The uploaded level's name is six capital letters or digits.
				Assert.Matches("Finished Uploading Level [A-Z0-9]{6}\nFileUploader: file sucessfully uploaded\n", log.ToString());
				// The server stores uploads under Uploads in the data folder. Exactly one file
				// must be there, and it must match TestLevel.bytes byte for byte.
				string[] stored = Directory.GetFiles(Path.Combine(data, "Uploads"));
				Assert.Single(stored);
				Assert.Equal(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "Prefabs", "Resources", "Levels", "TestLevel.bytes")), File.ReadAllBytes(stored[0]));

				// Disposing the server closes its listener, so the second upload fails and is
				// reported within two frames.
				start.UploadServer.Dispose();
				start.Run("call SettingsPanel.UploadTestLevel");
				start.Run("frames 2");
				Assert.EndsWith("FileUploader: file failed to upload\n", log.ToString());
			}
			finally
			{
				Console.SetOut(console);
			}
		}
	}
}
