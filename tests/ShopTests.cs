// Jobs 12 and 13: the shop (soft currency, ad, in-app purchase, Retron bar, developer transmission) and the paid shop.
using System;
using System.IO;
using System.Linq;
using Example;
using TorvaTec;
using TorvaTec.UI;
using UnityEngine.Advertisements;
using UnityEngine.Purchasing;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Each test drives the game through GameStart's script commands, starting on its own temporary
	/// data folder, and then checks currency, gear counts, states and screen text; a second
	/// GameStart on the same folder checks what was saved.
	/// </summary>
	public class ShopTests
	{
		/// <summary>
		/// Clicks Next at most ten times while the intro shows, then presses Escape at most ten
		/// times while a dialog is open. The caps stop a screen that never changes from hanging the
		/// test, and the final assert fails it instead.
		/// </summary>
		private static GameStart OnMap(string _data)
		{
			GameStart start = new GameStart(_data);
			start.Run("wait 1");
			for (int i = 0; i < 10 && start.State == "INTRO"; i++)
			{
				start.Run("click Button_Next");
			}
			start.Run("wait 1");
			for (int i = 0; i < 10 && GameUI.Instance.DialogPanel.DialogActive; i++)
			{
				start.Run("key Escape");
			}
			Assert.Equal("PLANET_SELECTION", start.State);
			return start;
		}

		/// <summary>
		/// Adds up the stored counts of every gear whose pool entry has at least the given rarity;
		/// the tests pass 0 to count all gear.
		/// </summary>
		private static int GearCount(PersistentPlayerData _data, int _minRarity)
		{
			return _data.Gears.Where(g => GachaManager.Instance.GearPool[g.Key].Rarity >= _minRarity).Sum(g => (int)g.Value);
		}

		[Fact]
		public void ShopSellsBasicGearFailsAdAndPurchaseAndTheFullRetronBarLeadsToTheTransmission()
		{
			string data = Path.Combine(Path.GetTempPath(), "shop" + Guid.NewGuid());
			GameStart start = OnMap(data);
			PersistentPlayerData player = start.Game.Player.PersistentData;
			// 150 pays for one basic gear at price 100 and leaves 50, which is below the price, so
			// the second buy further down must fail.
			player.SoftCurrency = 150;
			start.Run("call PlanetSelectionPanel.OnOpenShop");
			start.Run("wait 1");
			Assert.Equal("SHOP", start.State);
			ShopPanel shop = GameUI.Instance.ShopPanel;
			Assert.Contains("SoftCurrency: 150", start.Screen());
			Assert.Contains("Prices_0: 100", start.Screen());

			start.Run("click BuyButtons_0");
			Assert.Equal(50, (int)player.SoftCurrency);
			Assert.Contains("SoftCurrency: 50", start.Screen());
			Assert.False(shop.BuyButtons[ShopPanel.SHOP_ITEM_BASIC_GEAR].interactable);
			// The gear reveal needs this wait before its icons show; Escape then closes it and
			// returns to the shop.
			start.Run("wait 3");
			Assert.True(shop.CurrentGearReward.gameObject.activeSelf);
			Assert.Contains("Gear_Icon_counter", start.Screen());
			start.Run("key Escape");
			start.Run("wait 1");
			Assert.Equal("SHOP", start.State);
			Assert.False(shop.CurrentGearReward.gameObject.activeSelf);
			// One basic gear purchase adds three pieces of gear.
			Assert.Equal(3, GearCount(player, 0));

			// Below the price the buy button is off, and with no ad ready so is the ad button.
			start.Run("click BuyButtons_0");
			start.Run("click ShowAd");
			Assert.Equal(50, (int)player.SoftCurrency);
			Assert.Empty(player.GachaDraws);
			Assert.Equal(3, GearCount(player, 0));
			Assert.DoesNotContain("StatusText", start.Screen());

			// The waiting panel shows for the purchase and is gone a second later, with no
			// paid-mode points and no draws added.
			start.Run("click BuyButtons_1");
			Assert.True(shop.WaitingPanel.activeSelf);
			start.Run("wait 1");
			Assert.False(shop.WaitingPanel.activeSelf);
			Assert.False(InAppPurchasesManager.Instance.PurchaseInProgress);
			Assert.Equal(0, (int)player.PointsForPaidMode);
			Assert.Empty(player.GachaDraws);

			start.Run("key Escape");
			start.Run("wait 5");
			Assert.Equal("PLANET_SELECTION", start.State);

			// Draws waiting when the shop opens are revealed there, all nine of a large odd count.
			player.AddGachaDraws(2, 9);
			start.Run("call PlanetSelectionPanel.OnOpenShop");
			start.Run("wait 4");
			start.Run("key Escape");
			start.Run("wait 1");
			Assert.Equal(12, GearCount(player, 0));
			start.Run("key Escape");
			start.Run("wait 5");
			Assert.Equal("PLANET_SELECTION", start.State);
			// With points exactly at the threshold, opening the shop shows a full Retron bar, then
			// moves on to the transmission. Closing the transmission leads to the paid shop and
			// sets the DeveloperTransmission flag.
			player.PointsForPaidMode = GachaManager.NeededPointsForPaidMode;
			start.Run("call PlanetSelectionPanel.OnOpenShop");
			start.Run("wait 2");
			Assert.Equal("SHOP", start.State);
			Assert.Equal(1f, shop.RetronProgressBars[0].fillAmount);
			start.Run("wait 4");
			Assert.Equal("Developer Transmission", start.State);
			start.Run("key Escape");
			Assert.Equal("SHOP PAID", start.State);
			Assert.True(player.DeveloperTransmission);
			start.Run("key Escape");
			Assert.Equal("PLANET_SELECTION", start.State);

			// Loading again from the same folder shows that the gear, the currency and the
			// transmission flag were all saved.
			start = new GameStart(data);
			start.Run("wait 1");
			Assert.Equal(12, GearCount(start.Game.Player.PersistentData, 0));
			Assert.Equal(50, (int)start.Game.Player.PersistentData.SoftCurrency);
			Assert.True(start.Game.Player.PersistentData.DeveloperTransmission);
		}

		/// <summary>
		/// With the threshold points and the transmission flag both set, opening the shop goes
		/// straight to the paid shop.
		/// </summary>
		private static GameStart InPaidShop(int _currency)
		{
			GameStart start = OnMap(Path.Combine(Path.GetTempPath(), "paid" + Guid.NewGuid()));
			PersistentPlayerData player = start.Game.Player.PersistentData;
			player.PointsForPaidMode = GachaManager.NeededPointsForPaidMode;
			player.DeveloperTransmission = true;
			player.SoftCurrency = _currency;
			start.Run("call PlanetSelectionPanel.OnOpenShop");
			start.Run("wait 1");
			Assert.Equal("SHOP PAID", start.State);
			return start;
		}

		/// <summary>
		/// Buys the item and closes the reveal; the gear it gave, all and at or above the rarity.
		/// </summary>
		private static int[] Buy(GameStart _start, int _item, int _minRarity)
		{
			PersistentPlayerData player = _start.Game.Player.PersistentData;
			int all = GearCount(player, 0), rare = GearCount(player, _minRarity);
			_start.Run("click BuyButtons_" + _item);
			ShopGearReward reward = GameUI.Instance.ShopPaidPanel.CurrentGearReward;
			// A refused buy opens no reveal, so both counts return as zero without waiting or
			// pressing Escape.
			if (reward == null)
			{
				return new[] { 0, 0 };
			}
			_start.Run("wait 3");
			Assert.Contains("Gear_Icon_counter", _start.Screen());
			_start.Run("key Escape");
			_start.Run("wait 1");
			Assert.False(reward.gameObject.activeSelf);
			return new[] { GearCount(player, 0) - all, GearCount(player, _minRarity) - rare };
		}

		[Fact]
		public void PaidShopItemsTakeTheirPriceAndRevealDraws()
		{
			// The prices trace as 900 - 100 = 800 for basic gear, 800 - 300 = 500 for lieutenants'
			// gear and 500 - 500 = 0 for commanders' gear. Each reveal is closed before the next
			// buy.
			GameStart start = InPaidShop(900);
			PersistentPlayerData player = start.Game.Player.PersistentData;
			Assert.Contains("SoftCurrency: 900", start.Screen());
			Assert.Contains("Prices_2: 500", start.Screen());
			Assert.Equal(3, Buy(start, ShopPanelPaid.SHOP_ITEM_BASIC_GEAR, 0)[0]);
			Assert.Equal(800, (int)player.SoftCurrency);
			Assert.InRange(Buy(start, ShopPanelPaid.SHOP_ITEM_LIEUTENANTS_GEAR, 0)[0], 1, 5);
			Assert.Equal(500, (int)player.SoftCurrency);
			Assert.InRange(Buy(start, ShopPanelPaid.SHOP_ITEM_COMMANDERS_GEAR, 0)[0], 2, 10);
			Assert.Equal(0, (int)player.SoftCurrency);
			Assert.Contains("SoftCurrency: 0", start.Screen());
			Assert.Empty(player.GachaDraws);
			start.Run("key Escape");
			Assert.Equal("PLANET_SELECTION", start.State);
		}

		[Fact]
		public void PaidPacksAreToppedUpToTheirGuaranteedRarity()
		{
			// 1300 covers 500 + 300 + 500 for the three packs bought below.
			GameStart start = InPaidShop(1300);
			// with this seed the pack's own draws hold no rare and no epic gear
			UnityEngine.Random.InitState(34);
			Assert.True(Buy(start, ShopPanelPaid.SHOP_ITEM_COMMANDERS_GEAR, CardData.RARITY_EPIC)[1] >= GachaManager.CommandersGearMinEpics);
			UnityEngine.Random.InitState(34);
			Assert.True(Buy(start, ShopPanelPaid.SHOP_ITEM_LIEUTENANTS_GEAR, CardData.RARITY_RARE)[1] >= GachaManager.LieutenantsGearMinRares);
			// with this one the draws taken out for the top-up come from two entries, and the pack keeps its size
			UnityEngine.Random.InitState(41);
			// The top-up swaps draws rather than adding them, so the pack's total stays at
			// CommandersGearGachas.
			Assert.Equal((int)GachaManager.CommandersGearGachas, Buy(start, ShopPanelPaid.SHOP_ITEM_COMMANDERS_GEAR, 0)[0]);
			// Twenty separate draws with a guaranteed rarity each have to reach epic or above.
			for (int i = 0; i < 20; i++)
			{
				Assert.True(GachaManager.Instance.DrawGachaWithGuaranteedRarity(CardData.RARITY_EPIC).Rarity >= CardData.RARITY_EPIC);
			}
		}

		[Fact]
		public void PricesAreCheckedAndThePaidShopRefusesBelowThePaidModePoints()
		{
			// 299 is one below the lieutenants' price of 300, so only the basic button, at 100, is
			// enabled.
			GameStart start = InPaidShop(299);
			PersistentPlayerData player = start.Game.Player.PersistentData;
			ShopPanelPaid paid = GameUI.Instance.ShopPaidPanel;
			Assert.True(paid.BuyButtons[ShopPanelPaid.SHOP_ITEM_BASIC_GEAR].interactable);
			Assert.False(paid.BuyButtons[ShopPanelPaid.SHOP_ITEM_LIEUTENANTS_GEAR].interactable);
			Assert.False(paid.BuyButtons[ShopPanelPaid.SHOP_ITEM_COMMANDERS_GEAR].interactable);
			// Buy on a disabled button gets no reveal and returns zeros. Currency and draws stay
			// unchanged.
			Assert.Equal(0, Buy(start, ShopPanelPaid.SHOP_ITEM_LIEUTENANTS_GEAR, 0)[0]);
			Assert.Equal(0, Buy(start, ShopPanelPaid.SHOP_ITEM_COMMANDERS_GEAR, 0)[0]);
			Assert.Equal(299, (int)player.SoftCurrency);
			Assert.Empty(player.GachaDraws);

			// One point below the threshold, clicking in the still-open paid shop throws instead
			// of buying.
			player.PointsForPaidMode = GachaManager.NeededPointsForPaidMode - 1;
			Assert.Throws<ApplicationException>(() => GameStart.Click("BuyButtons_0"));
			Assert.Equal(299, (int)player.SoftCurrency);
			Assert.Empty(player.GachaDraws);

			start.Run("key Escape");
			start.Run("wait 1");
			// Without the transmission flag the normal shop opens. Then 99 and 100 check the basic
			// gear price on both sides of its edge.
			player.DeveloperTransmission = false;
			player.SoftCurrency = 99;
			start.Run("call PlanetSelectionPanel.OnOpenShop");
			Assert.Equal("SHOP", start.State);
			Assert.False(GameUI.Instance.ShopPanel.BuyButtons[ShopPanel.SHOP_ITEM_BASIC_GEAR].interactable);
			start.Run("key Escape");
			start.Run("wait 1");
			player.SoftCurrency = 100;
			start.Run("call PlanetSelectionPanel.OnOpenShop");
			Assert.True(GameUI.Instance.ShopPanel.BuyButtons[ShopPanel.SHOP_ITEM_BASIC_GEAR].interactable);
		}

		[Fact]
		public void AFinishedAdRewardsAndAReportedPurchaseIsRefusedByTheValidator()
		{
			GameStart start = OnMap(Path.Combine(Path.GetTempPath(), "ads" + Guid.NewGuid()));
			PersistentPlayerData player = start.Game.Player.PersistentData;
			start.Run("call PlanetSelectionPanel.OnOpenShop");
			start.Run("wait 1");
			ShopPanel shop = GameUI.Instance.ShopPanel;
			// After the test ad is made ready, the wait lets the shop enable its ad button.
			Advertisement.TestMakeReady();
			start.Run("wait 1.5");
			Assert.True(shop.ShowAd.interactable);
			start.Run("click ShowAd");
			// A skipped ad shows the failure text and grants no points.
			Advertisement.TestFinish(ShowResult.Skipped);
			start.Run("frames 1");
			Assert.Contains("StatusText: " + RewardedAds.FAILED_TEXT, start.Screen());
			Assert.Equal(0, (int)player.PointsForPaidMode);

			Advertisement.TestMakeReady();
			start.Run("wait 1.5");
			start.Run("click ShowAd");
			// A finished ad grants PointsForWatchingAd points and opens a reveal that adds one
			// piece of gear. The status text counts the ads still needed.
			Advertisement.TestFinish(ShowResult.Finished);
			start.Run("wait 2");
			Assert.Equal((int)GachaManager.PointsForWatchingAd, (int)player.PointsForPaidMode);
			Assert.Contains("StatusText: Thank you for the support! Watch 29 more ads to unlock paid mode", start.Screen());
			Assert.True(shop.CurrentGearReward.gameObject.activeSelf);
			Assert.Contains("FillUpInfo: Watch 29 ads to unlock paid mode", start.Screen());
			start.Run("key Escape");
			start.Run("wait 1");
			Assert.Equal(1, GearCount(player, 0));

			// The purchase is reported as Complete, yet afterwards the points, draws and gear are
			// the same as before it.
			GameStart.Click("BuyButtons_2");
			Assert.True(InAppPurchasesManager.Instance.PurchaseInProgress);
			Assert.Equal(PurchaseProcessingResult.Complete, UnityPurchasing.TestReportPurchase(InAppPurchasesManager.PRODUCT_ID2, "receipt"));
			start.Run("wait 1");
			Assert.False(shop.WaitingPanel.activeSelf);
			Assert.False(InAppPurchasesManager.Instance.PurchaseInProgress);
			Assert.Equal((int)GachaManager.PointsForWatchingAd, (int)player.PointsForPaidMode);
			Assert.Empty(player.GachaDraws);
			Assert.Equal(1, GearCount(player, 0));
		}
	}
}
