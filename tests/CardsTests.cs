// Jobs 10 and 11 and the loss of job 9: gear cards in play, the computer opponents, the music, a lost level.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Example;
using TorvaTec;
using TorvaTec.UI;
using Xunit;

namespace Tests
{
	public class CardsTests
	{
		/// <summary>
		/// A save with 10 stars and one gear, through the intro to the map, then the planet of the
		/// system with that gear: Calyx (2, Planets_0), Dorn (2, Planets_1), Shahar (3, Planets_1).
		/// </summary>
		private static GameStart StartLevel(int _system, string _planet, int _gear, string _data = null)
		{
			GameStart start = ToMap(_data, _gear);
			start.Run("click Button_System" + _system);
			start.Run("wait 1");
			start.Run("tap " + _planet);
			start.Run("tap " + _planet);
			start.Run("click Button_Play");
			start.Run("click Gear_" + _gear);
			Assert.Equal("Menu", AudioSystem.Instance.CurrentMusic);
			start.Run("click Button_Play");
			Assert.Equal("PLAYING", start.State);
			return start;
		}

		/// <summary>
		/// The map after the intro, with 10 stars and the gear (0: none) in the save, no popup due.
		/// </summary>
		private static GameStart ToMap(string _data, int _gear)
		{
			GameStart start = new GameStart(_data ?? Path.Combine(Path.GetTempPath(), "cards" + Guid.NewGuid()));
			start.Run("wait 1");
			PersistentPlayerData data = start.Game.Player.PersistentData;
			data.NumStarsEarned = 10;
			data.NumStarsInPlanetSelection = 10;
			data.RatingPopup = Game.MAX_RATING_POPUPS;
			data.LastDailyReward = (long)(DateTime.Now - DateTime.MinValue).TotalMilliseconds;
			if (_gear > 0)
			{
				data.AddGear(_gear, 1);
			}
			for (int i = 0; i < 10 && start.State == "INTRO"; i++)
			{
				start.Run("click Button_Next");
			}
			start.Run("wait 1");
			for (int i = 0; i < 10 && GameUI.Instance.DialogPanel.gameObject.activeSelf; i++)
			{
				start.Run("call DialogPanel.AdvanceDialog");
			}
			return start;
		}

		private static CardData Card(string _name)
		{
			return GachaManager.Instance.CardPool[_name];
		}

		[Fact]
		public void HandShowsTheGearHeldCardMarksTargetsDroppedCardActsForItsDurationAndTheNextComes()
		{
			// Assault Kit: Armory, Armory, Overdrive in hand; Cutter, Relay, Factory to come.
			GameStart start = StartLevel(2, "Planets_0", 4);
			start.Run("wait 3");
			GearPlayingPanel panel = GameUI.Instance.PlayingPanel.CurrentGearPanel;
			Assert.Equal(new[] { "Armory", "Armory", "Overdrive" }, panel.PlayCardHandlerList.Take(3).Select(h => h.CardData.Name));
			Assert.Contains("CardCount: 6/6", start.Screen());

			List<City> cities = start.Game.Playfield.CityList;
			// Held: pressed and not yet dragged (the start's drag presses and releases at once).
			PlayCardHandler slot = panel.PlayCardHandlerList[2];
			slot.OnPointerDown(null);
			Assert.Equal(new[] { true, false, false, false, false }, cities.Select(c => c.IsMarked()));
			Assert.Contains("StatusBarHeader: Overdrive", start.Screen());
			slot.OnPointerUp(null);
			Assert.False(cities[0].IsMarked());

			start.Run("drag PlayCardHandlerList_2 City_4");
			Assert.Null(cities[4].Data.CardBooster);
			start.Run("drag PlayCardHandlerList_2 City_0");
			NodeData data = cities[0].Data;
			Assert.Equal("Overdrive", data.CardBooster.Name);
			Assert.Equal(1f / 1.5f, data.ProdSpeed, 4);
			Assert.Equal(1.5f, data.Attack, 4);
			start.Run("tap City_0");
			Assert.Matches("BoosterText: .*\\+50% production and \\+50% attack for (9|10)s", start.Screen());
			start.Run("wait 1");
			string screen = start.Screen();
			Assert.Contains("CardCount: 5/6", screen);
			Assert.Contains("CardLabel: Overdrive", screen);
			Assert.Equal("Cutter", panel.PlayCardHandlerList[2].CardData.Name);

			start.Run("wait 9");
			Assert.Null(data.CardBooster);
			Assert.Equal(1f, data.ProdSpeed);
			Assert.Equal(1f, data.Attack);
		}

		[Fact]
		public void OpponentsOfEachTypeTakeNeutralCitiesAttackPlayCardsAndTheMusicFollows()
		{
			// Shahar: an ATTACKER (2) with the Assault Kit and a DEFENDER (3) with the Fortress Kit.
			GameStart start = StartLevel(3, "Planets_1", 4);
			Assert.Equal("Calm", AudioSystem.Instance.CurrentMusic);
			Playfield playfield = start.Game.Playfield;
			var neutralTakers = new HashSet<int>();
			var attackers = new HashSet<int>();
			var cards = new HashSet<string>();
			var music = new HashSet<string>();
			for (int i = 0; i < 120 && start.State == "PLAYING" && !music.Contains("Danger"); i++)
			{
				start.Run("wait 1");
				music.Add(AudioSystem.Instance.CurrentMusic);
				foreach (Connection connection in playfield.ConnectionList)
				{
					if (connection.EndCity.Owner.IsNeutral())
						neutralTakers.Add(connection.StartCity.Owner.Id);
					else if (connection.EndCity.Owner.IsHuman())
						attackers.Add(connection.StartCity.Owner.Id);
				}
				foreach (InfoBar info in GameUI.Instance.PlayingPanel.CardInfoPanels.Where(p => p.gameObject.activeSelf))
				{
					cards.Add(info.CardLabel.text);
				}
			}
			Assert.Equal(new[] { 2, 3 }, neutralTakers.OrderBy(id => id));
			Assert.NotEmpty(attackers);
			Assert.Contains(cards, c => GachaManager.Instance.GearPool[4].Gear.Any(g => g.Name == c));
			Assert.Contains(cards, c => GachaManager.Instance.GearPool[6].Gear.Any(g => g.Name == c));
			Assert.Contains("Battle", music);
			Assert.Contains("Danger", music);
			Assert.DoesNotContain(playfield.CityList, c => c.Owner.IsNeutral());
		}

		[Fact]
		public void LevelLeftAloneIsLostRecoveredGearComesBackAndBackLeadsToTheMap()
		{
			string data = Path.Combine(Path.GetTempPath(), "cards" + Guid.NewGuid());
			GameStart start = StartLevel(2, "Planets_0", 4, data);
			Assert.DoesNotContain(4, start.Game.Player.PersistentData.Gears.Keys);
			for (int i = 0; i < 30 && start.State == "PLAYING"; i++)
			{
				start.Run("wait 5");
			}
			Assert.Equal("LEVEL_FAILED", start.State);
			Assert.DoesNotContain(start.Game.Playfield.CityList, c => c.Owner.IsHuman());
			Assert.Equal("Menu", AudioSystem.Instance.CurrentMusic);
			start.Run("click Button_Back");
			Assert.Equal("PLANET_SELECTION", start.State);
			Assert.Equal(1, (int)start.Game.Player.PersistentData.Gears[4]);
			start = new GameStart(data);
			start.Run("wait 1");
			Assert.Equal(1, (int)start.Game.Player.PersistentData.Gears[4]);
		}

		[Fact]
		public void GearOnceUsedIsNotRecoveredAndTutorialGearIsNeverTaken()
		{
			GameStart start = StartLevel(2, "Planets_0", 4);
			start.Run("wait 3");
			start.Run("drag PlayCardHandlerList_0 City_0");
			Playfield playfield = start.Game.Playfield;
			playfield.CityList[0].TakeOver(playfield.Players[2]);
			start.Run("wait 1");
			Assert.Equal("LEVEL_FAILED", start.State);
			start.Run("click Button_Back");
			Assert.DoesNotContain(4, start.Game.Player.PersistentData.Gears.Keys);

			// The tutorial planet starts at once with its own gear, and a loss gives nothing.
			start = ToMap(null, 0);
			start.Run("tap Planets_0");
			start.Run("tap Planets_0");
			start.Run("click Button_Play");
			Assert.Equal("PLAYING", start.State);
			Assert.Equal("Recruit Kit", start.Game.Player.CurrentGear.Name);
			Assert.False(start.Game.Player.GearRecovered);
			Assert.Empty(start.Game.Player.PersistentData.Gears);
		}

		[Fact]
		public void CardEffectsChangeTheirTargetAsTheirNamesSay()
		{
			// Dorn: the human's City_0, neutral City_1 and City_2, the opponent's City_3, a barrier.
			GameStart start = StartLevel(2, "Planets_1", 4);
			start.Run("wait 3");
			Playfield playfield = start.Game.Playfield;
			PlayerData human = playfield.HumanPlayers[0];
			PlayerData ai = playfield.Players[2];
			List<City> cities = playfield.CityList;
			City own = cities[0];
			City enemy = cities[3];

			// An upgrade stays: +50% storage.
			playfield.PlayCard(Card("Depot"), own, human);
			Assert.Equal("Depot", own.Data.CardUpgrade.Name);
			Assert.Equal(75, own.Data.Space);
			own.Container.VirusCount = 70f;
			playfield.PlayCard(Card("Reinforce"), own, human);
			Assert.Equal(75f, own.Container.VirusCount);

			// A negative card sits in the debuff slot, the node info shows it with its time left,
			// and Purge takes it off.
			playfield.PlayCard(Card("Sabotage"), own, ai);
			Assert.Equal("Sabotage", own.Data.CardDebuff.Name);
			Assert.Null(own.Data.CardBooster);
			Assert.Equal(2f, own.Data.ProdSpeed, 4);
			start.Run("tap City_0");
			Assert.Matches("DebuffText: .*-50% production of an enemy city for (19|20)s", start.Screen());
			playfield.PlayCard(Card("Purge"), own, human);
			Assert.Null(own.Data.CardDebuff);
			Assert.Equal(1f, own.Data.ProdSpeed);

			// Shield Wall keeps the enemy's links out for its duration, not the own ones.
			City taken = cities[2];
			playfield.PlayCard(Card("Takeover"), taken, human);
			Assert.Equal(human, taken.Owner);
			Assert.True(NodeConnectionHandler.Connectable(cities, playfield.BarrierList, enemy, taken));
			playfield.PlayCard(Card("Shield Wall"), taken, human);
			Assert.Equal("Shield Wall", taken.Data.CardBooster.Name);
			Assert.False(NodeConnectionHandler.Connectable(cities, playfield.BarrierList, enemy, taken));
			Assert.True(NodeConnectionHandler.Connectable(cities, playfield.BarrierList, own, taken));
			start.Run("wait 10");
			Assert.Null(taken.Data.CardBooster);
			// Played again while the old shield still fades out, the shield shows again.
			playfield.PlayCard(Card("Shield Wall"), taken, human);
			start.Run("wait 1");
			Assert.True(taken.Visuals.ShieldObject.activeSelf);
			Assert.Equal(75, own.Data.Space);

			// Cutter cuts the enemy's links, Virus Bomb leaves no fewer than 0, Neutralizer frees
			// the city, Breach clears the barrier.
			Assert.True(enemy.ConnectionHandler.AddConnection(taken));
			playfield.PlayCard(Card("Cutter"), enemy, human);
			Assert.Equal(0, enemy.ConnectionHandler.ActiveConnections);
			// The city at the other end of the cut links can be taken in the same frame.
			playfield.PlayCard(Card("Neutralizer"), taken, ai);
			Assert.True(taken.Owner.IsNeutral());
			enemy.Container.VirusCount = 10f;
			playfield.PlayCard(Card("Virus Bomb"), enemy, human);
			Assert.Equal(0f, enemy.Container.VirusCount);
			playfield.PlayCard(Card("Neutralizer"), enemy, human);
			Assert.True(enemy.Owner.IsNeutral());
			playfield.PlayCard(Card("Breach"), playfield.BarrierList[0], human);
			Assert.Empty(playfield.BarrierList);
		}

		[Fact]
		public void TwoCardsPlayedAtOnceEachBringTheirNextAndAFadingCardIsNotPlayedAgain()
		{
			GameStart start = StartLevel(2, "Planets_0", 4);
			start.Run("wait 3");
			GearPlayingPanel panel = GameUI.Instance.PlayingPanel.CurrentGearPanel;
			start.Run("drag PlayCardHandlerList_2 City_0");
			start.Run("drag PlayCardHandlerList_2 City_0");
			start.Run("drag PlayCardHandlerList_1 City_0");
			Assert.Equal(2, GameUI.Instance.PlayingPanel.CardInfoPanels.Count(p => p.gameObject.activeSelf));
			start.Run("wait 1");
			Assert.Equal(new[] { "Armory", "Relay", "Cutter" }, panel.PlayCardHandlerList.Take(3).Select(h => h.CardData.Name));
			Assert.Contains("CardCount: 4/6", start.Screen());
			Assert.Equal(new[] { "Factory" }, start.Game.Player.CurrentCards.Select(c => c.Name));
		}

		[Fact]
		public void EachOpponentTypeChoosesItsTargetAndKeepsItsVirusesWhenPressed()
		{
			// Calyx: City_0 (-30, 0), City_1 (-8, 12), City_2 (-8, -12), City_3 (12, 0) with space
			// 60, the opponent's City_4 (30, 0).
			GameStart start = StartLevel(2, "Planets_0", 4);
			start.Run("wait 2.5");
			Playfield playfield = start.Game.Playfield;
			List<City> cities = playfield.CityList;
			City home = cities[4];
			PlayerAi ai = playfield.transform.Find("PlayerAi_2").GetComponent<PlayerAi>();
			Func<int, float[], City> decide = (_type, _viruses) =>
			{
				home.ConnectionHandler.CutAllConnections();
				for (int i = 0; i < cities.Count; i++)
				{
					cities[i].Container.VirusCount = _viruses[i];
				}
				PlayerAi.InitControlData(ai.Control, _type);
				start.Run("wait 1.1");
				return home.ConnectionHandler.Connections.Select(c => c.EndCity).SingleOrDefault();
			};

			// A city with the advantage takes the neutral city at once, even the waiting defender.
			Assert.Equal(cities[3], decide(AiControlData.DEFENDER_TYPE, new[] { 20f, 10f, 10f, 15f, 50f }));
			// The balanced type takes the most valuable neutral city, though a nearer one comes first.
			cities[2].Data.Space = 100;
			cities[2].Data.StoreOriginalValues();
			cities[3].TakeOver(playfield.HumanPlayers[0]);
			Assert.Equal(cities[2], decide(AiControlData.BALANCED_TYPE, new[] { 20f, 10f, 10f, 15f, 50f }));

			// Among the human's cities: the attacker goes for the weakest, the defender for the
			// nearest, the balanced type for the most valuable.
			cities[1].Data.Space = 100;
			cities[1].Data.StoreOriginalValues();
			for (int i = 0; i < 4; i++)
			{
				cities[i].TakeOver(playfield.HumanPlayers[0]);
			}
			float[] viruses = { 3f, 15f, 25f, 20f, 50f };
			Assert.Equal(cities[0], decide(AiControlData.ATTACKER_TYPE, viruses));
			Assert.Equal(cities[3], decide(AiControlData.DEFENDER_TYPE, viruses));
			Assert.Equal(cities[1], decide(AiControlData.BALANCED_TYPE, viruses));
			// Without a clear advantage the defender waits.
			Assert.Null(decide(AiControlData.DEFENDER_TYPE, new[] { 30f, 40f, 40f, 30f, 50f }));

			// Attacked and nearly empty, a city stops sending.
			Assert.Equal(cities[0], decide(AiControlData.ATTACKER_TYPE, viruses));
			cities[3].ConnectionHandler.AddConnection(home);
			home.Container.VirusCount = 2f;
			start.Run("wait 1.1");
			Assert.Equal(0, home.ConnectionHandler.ActiveConnections);
		}
	}
}
