// Jobs 8 and 9: playing a level (cities, links, cuts, barriers, pause) and its results; the board's rules.
using System;
using System.IO;
using Example;
using TorvaTec;
using TorvaTec.UI;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class PlayingTests
	{
		private static string NewData()
		{
			return Path.Combine(Path.GetTempPath(), "play" + Guid.NewGuid());
		}

		/// <summary>
		/// Through the intro and the map's first dialog onto the first tutorial planet, which starts at once.
		/// </summary>
		private static GameStart StartTutorial(string _data)
		{
			GameStart start = new GameStart(_data);
			start.Run("wait 1");
			for (int i = 0; i < 10 && start.State == "INTRO"; i++)
			{
				start.Run("click Button_Next");
			}
			start.Run("wait 1");
			start.Run("key Escape");
			start.Run("key Escape");
			start.Run("tap Planets_0");
			start.Run("tap Planets_0");
			start.Run("wait 1");
			start.Run("click Button_Play");
			start.Run("wait 3");
			Assert.Equal("PLAYING", start.State);
			return start;
		}

		private static City City(GameStart _start, int _index)
		{
			return _start.Game.Playfield.CityList[_index];
		}

		private static float Count(GameStart _start, int _index)
		{
			return City(_start, _index).Container.VirusCount;
		}

		private static string Point(Vector3 _world, Vector2 _shift)
		{
			Vector2 point = (Vector2)Camera.main.WorldToScreenPoint(_world) + _shift;
			return (int)point.x + "," + (int)point.y;
		}

		private static StatusBar StatusBar()
		{
			return GameUI.Instance.PlayingPanel.GetComponent<StatusBar>();
		}

		[Fact]
		public void TutorialBoardProducesLinksTakesSupportsCutsAndPauses()
		{
			GameStart start = StartTutorial(NewData());
			Playfield playfield = start.Game.Playfield;
			Assert.Equal("Tutorial 1", playfield.LevelName);
			string screen = start.Screen();
			Assert.Contains("City_0_Label: " + Mathf.FloorToInt(Count(start, 0)), screen);
			Assert.Contains("City_1_Label: 5", screen);
			Assert.Contains("City_2_Label: 10", screen);

			// An own city produces one virus a second, a neutral one none.
			float own = Count(start, 0);
			start.Run("wait 2");
			Assert.InRange(Count(start, 0) - own, 1.5f, 2.5f);
			Assert.Equal(5f, Count(start, 1));

			// A drag to a neutral city links it, shows the help and takes it over.
			start.Run("drag City_0 City_1");
			Assert.True(City(start, 0).ConnectionHandler.HasConnectionTo(City(start, 1)));
			Assert.Equal("Take a neutral city", StatusBar().StatusBarHeader.text);
			start.Run("wait 6");
			Assert.True(City(start, 1).Owner.IsHuman());
			Assert.Empty(playfield.ConnectionList);

			// The barrier stands between City_1 and City_2.
			start.Run("drag City_1 City_2");
			Assert.Empty(playfield.ConnectionList);
			Assert.Equal("A barrier blocks this link.", StatusBar().StatusBarText.text);

			// A link to an own city supports it beyond its production.
			start.Run("drag City_0 City_1");
			Assert.Equal("Support", StatusBar().StatusBarHeader.text);
			float supported = Count(start, 1);
			start.Run("wait 4");
			Assert.True(Count(start, 1) - supported > 5f);

			// A drag across the link cuts it.
			Vector3 middle = (City(start, 0).Position + City(start, 1).Position) / 2f;
			start.Run("drag " + Point(middle, new Vector2(-60f, 60f)) + " " + Point(middle, new Vector2(60f, -60f)));
			start.Run("frames 2");
			Assert.Empty(playfield.ConnectionList);
			Assert.Empty(City(start, 0).ConnectionHandler.Connections);

			// A tap on a city shows its stats.
			start.Run("tap City_0");
			Assert.True(StatusBar().StatusBarPanel.gameObject.activeSelf);
			Assert.Equal("Node Status", StatusBar().StatusBarHeader.text);
			// A tap on a city while a tap beside them still fades the stats out shows them again.
			start.Run("tap");
			start.Run("tap City_0");
			start.Run("wait 1");
			Assert.True(StatusBar().StatusBarPanel.gameObject.activeSelf);

			// A pinch zooms the camera by the pinch times its factor.
			float distance = GameCamera.Instance.CameraDistance;
			start.Run("pinch 40");
			Assert.Equal(distance - 40f * GameCamera.Instance.PinchFactor, GameCamera.Instance.CameraDistance);

			// Back pauses, the board holds still and resumes as it was.
			start.Run("drag City_0 City_2");
			start.Run("key Escape");
			Assert.Equal("PAUSED", start.State);
			float paused = Count(start, 2);
			float pausedOwn = Count(start, 0);
			start.Run("wait 3");
			Assert.Equal(paused, Count(start, 2));
			Assert.Equal(pausedOwn, Count(start, 0));
			start.Run("click Button_Resume");
			Assert.Equal("PLAYING", start.State);
			Assert.Same(playfield, start.Game.Playfield);
			Assert.Single(playfield.ConnectionList);
			start.Run("wait 5");
			Assert.True(Count(start, 2) < paused);

			// Back resumes too; quitting from pause asks, then leads to the map.
			start.Run("key Escape");
			start.Run("key Escape");
			Assert.Equal("PLAYING", start.State);
			start.Run("key Escape");
			start.Run("click Button_Quit");
			Assert.Contains("Do you really want to quit the level?", start.Screen());
			start.Run("click Button_Yes");
			Assert.Equal("PLANET_SELECTION", start.State);
			Assert.Null(start.Game.Playfield);
		}

		[Fact]
		public void WinningGivesStarAndCoinsSavedAndNextLevelLoadsFresh()
		{
			string data = NewData();
			GameStart start = StartTutorial(data);
			start.Run("drag City_0 City_1");
			start.Run("wait 6");
			start.Run("drag City_0 City_2");
			for (int i = 0; i < 20 && start.State == "PLAYING"; i++)
			{
				start.Run("wait 1");
			}
			Assert.Equal("LEVEL_SUCCEEDED", start.State);
			// A first tutorial win: a star and the coins of its difficulty, no draws.
			int coins = GachaManager.Instance.CoinRewardsWon[0];
			string screen = start.Screen();
			Assert.Contains("StarsLabel: 1\n", screen);
			Assert.Contains("CoinsLabel: +" + coins, screen);
			Assert.Equal(1, (int)start.Game.Player.PersistentData.NumStarsEarned);
			Assert.Equal(coins, (int)start.Game.Player.PersistentData.SoftCurrency);

			// Back is Next: the map; the second tutorial then starts on a new board.
			start.Run("key Escape");
			Assert.Equal("PLANET_SELECTION", start.State);
			Assert.Null(start.Game.Playfield);
			start.Run("wait 4");
			start.Run("tap Planets_1");
			start.Run("tap Planets_1");
			start.Run("wait 1");
			start.Run("click Button_Play");
			start.Run("wait 3");
			Assert.Equal("PLAYING", start.State);
			Assert.Equal("Tutorial 2", start.Game.Playfield.LevelName);
			Assert.Equal(4, start.Game.Playfield.CityList.Count);
			Assert.True(City(start, 1).Owner.IsNeutral());
			Assert.Empty(start.Game.Playfield.ConnectionList);

			// The rewards were saved.
			start = new GameStart(data);
			start.Run("wait 1");
			Assert.Equal(1, (int)start.Game.Player.PersistentData.NumStarsEarned);
			Assert.Equal(coins, (int)start.Game.Player.PersistentData.SoftCurrency);
		}

		[Fact]
		public void ProductionAttackDefenceAndCapture()
		{
			GameStart start = StartTutorial(NewData());
			City own = City(start, 0);
			City neutral = City(start, 1);

			// One virus per ProdSpeed seconds, up to Space.
			own.Data.ProdSpeed = 0.25f;
			start.Run("wait 1");
			own.Container.VirusCount = 10f;
			start.Run("wait 1");
			Assert.InRange(Count(start, 0), 13f, 15f);
			own.Data.Space = 16;
			start.Run("wait 2");
			Assert.Equal(16f, Count(start, 0));

			// Each virus takes Attack / Defense; the one going below zero takes the city and its links go.
			own.Data.Attack = 3f;
			own.Data.SendSpeed = 1f;
			own.Data.LineSpeed = 1000f;
			neutral.Data.Defense = 2f;
			start.Run("drag City_0 City_1");
			start.Run("wait 1.5");
			Assert.Equal(3.5f, Count(start, 1));
			start.Run("wait 1");
			Assert.Equal(2f, Count(start, 1));
			Assert.True(neutral.Owner.IsNeutral());
			start.Run("wait 2");
			Assert.True(neutral.Owner.IsHuman());
			Assert.Equal(1f, Count(start, 1));
			start.Run("frames 2");
			Assert.Empty(own.ConnectionHandler.Connections);
			Assert.Empty(start.Game.Playfield.ConnectionList);
		}

		[Fact]
		public void CounterLinksFightAndPartWhenCut()
		{
			GameStart start = StartTutorial(NewData());
			City own = City(start, 0);
			City enemy = City(start, 2);
			enemy.TakeOver(new PlayerData(2, PlayerData.PlayerType.AI, AiControlData.ATTACKER_TYPE));
			own.Container.VirusCount = 20f;
			enemy.Container.VirusCount = 20f;
			own.Data.ProdSpeed = enemy.Data.ProdSpeed = 1000f;

			start.Run("drag City_0 City_2");
			Assert.True(enemy.ConnectionHandler.AddConnection(own));
			Connection attack = start.Game.Playfield.ConnectionList[0];
			Connection counter = start.Game.Playfield.ConnectionList[1];
			Assert.Same(counter, attack.CounterConnection);
			Assert.Same(attack, counter.CounterConnection);

			// Equal viruses meet on the way and die: neither city is hit, each only loses what it sends.
			start.Run("wait 7");
			Assert.True(own.Owner.IsHuman());
			Assert.Equal(20f - Count(start, 0), 20f - Count(start, 2), 1);
			Assert.True(Count(start, 0) > 4f);

			// Cutting one link leaves the other uncountered.
			own.ConnectionHandler.CutConnection(attack);
			start.Run("frames 2");
			Assert.False(counter.IsBeingCountered());
			Assert.Single(start.Game.Playfield.ConnectionList);
		}

		[Fact]
		public void LineOfSightAndWinAndLossChecks()
		{
			GameStart start = StartTutorial(NewData());
			Playfield playfield = start.Game.Playfield;
			City own = City(start, 0);

			// The barrier blocks the line through it only, not one passing beside or ending before it.
			Assert.False(Playfield.LineOfSightCheck(City(start, 1), City(start, 2)));
			Assert.False(NodeConnectionHandler.Connectable(playfield.CityList, playfield.BarrierList, City(start, 1), City(start, 2)));
			Assert.True(Playfield.LineOfSightCheck(own, City(start, 2)));
			playfield.BarrierList[0].transform.position = new Vector3(30f, 0f, -14f);
			Assert.True(Playfield.LineOfSightCheck(City(start, 1), City(start, 2)));

			// A neutral or enemy city left keeps the game on; all cities won; none held lost.
			var enemy = new PlayerData(2, PlayerData.PlayerType.AI);
			Assert.Equal(Playfield.GAMESTATUS_PLAYING, playfield.GameStatus);
			City(start, 1).TakeOver(own.Owner);
			City(start, 2).TakeOver(enemy);
			Assert.Equal(Playfield.GAMESTATUS_PLAYING, playfield.GameStatus);
			City(start, 2).TakeOver(own.Owner);
			Assert.Equal(Playfield.GAMESTATUS_WON, playfield.GameStatus);
			foreach (City city in playfield.CityList)
			{
				city.TakeOver(enemy);
			}
			Assert.Equal(Playfield.GAMESTATUS_LOST, playfield.GameStatus);
			start.Run("frames 1");
			Assert.Equal("LEVEL_FAILED", start.State);
			Assert.Equal(0, (int)start.Game.Player.PersistentData.NumStarsEarned);

			// Back leads from the lost level to the map.
			start.Run("key Escape");
			Assert.Equal("PLANET_SELECTION", start.State);
			Assert.Null(start.Game.Playfield);
		}

		[Fact]
		public void BackOnPauseResumesThePausedTestLevel()
		{
			GameStart start = new GameStart(NewData());
			start.Run("wait 1");
			start.Run("call MainMenuPanel.Button_Editor2");
			start.Run("call LevelEditor.Button_TestLevel");
			start.Run("call PlayingPanel.TogglePause");
			Assert.Equal("PAUSED", start.State);
			start.Run("key Escape");
			Assert.Equal("TEST_LEVEL", start.State);
		}
	}
}
