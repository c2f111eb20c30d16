#region Using Statements
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using GarneRa.utility;
using UnityEngine;
#endregion

namespace TorvaTec
{
	/// <summary>
	/// The card, gear and gear category pools of the data files, the gacha draws and the shop and
	/// reward tables.
	/// </summary>
	public class GachaManager : MonoBehaviour
	{
		/// <summary>
		/// The draw pool of a paid pack. Pools above 0 draw by their own row of RarityChances, pool 0
		/// by the gacha value, which is a difficulty or SoftcurrencyGachaValue.
		/// </summary>
		public const int POOL_PAID = 7;

		public static ObscuredInt NeededPointsForPaidMode = 1500;
		public static ObscuredInt PointsForWatchingAd = 50;
		public static ObscuredInt PointsForLieutenantsPackage = 375;
		public static ObscuredInt PointsForCommanderPackage = 750;

		public static ObscuredInt BasicGearPrice = 100;
		public static ObscuredInt LieutenantsGearPricePaid = 300;
		public static ObscuredInt CommandersGearPricePaid = 500;

		public static ObscuredInt BasicGearGachas = 3;
		public static ObscuredInt LieutenantsGearGachas = 5;
		public static ObscuredInt CommandersGearGachas = 10;
		public static ObscuredInt AdvertisementGearGachas = 1;

		public static ObscuredInt LieutenantsRarity = CardData.RARITY_RARE;
		public static ObscuredInt LieutenantsGearMinRares = 1;
		public static ObscuredInt CommandersRarity = CardData.RARITY_EPIC;
		public static ObscuredInt CommandersGearMinEpics = 2;

		public static int SoftcurrencyGachaValue = 5;
		public static int MinStarsDailyRewards = 3;
		/// <summary>
		/// In milliseconds: one day.
		/// </summary>
		public static long NextDailyReward = 24L * 60 * 60 * 1000;

		/// <summary>
		/// Tutorial levels hand out this gear, by level name without spaces.
		/// </summary>
		public static readonly Dictionary<string, int> TutorialGear = new Dictionary<string, int>
		{
			{ "Tutorial1", 1 },
			{ "Tutorial2", 2 }
		};

		// Per difficulty, index 0 (easy) to 4 (insane).
		public int[] EliteDifficultyCount = { 1, 1, 2, 3, 4 };
		public float[] PossibilityGachaCount = { 0.5f, 0.6f, 0.7f, 0.8f, 0.9f };
		public float[] PossibilityGachaCountPaid = { 0.3f, 0.35f, 0.4f, 0.45f, 0.5f };
		public int[] DifficultyGachaCount = { 1, 1, 2, 2, 3 };
		public int[] DifficultyGachaCountPaid = { 1, 1, 1, 2, 2 };
		public int[] CoinRewardsWon = { 20, 30, 40, 50, 60 };
		public int[] CoinRewardsWonPaid = { 40, 60, 80, 100, 120 };

		/// <summary>
		/// Chance of each rarity, common to legendary, per gacha value 0 to 4 (difficulties), 5
		/// (soft currency), 6 (ad) and 7 (paid).
		/// </summary>
		public float[][] RarityChances =
		{
			new[] { 0.70f, 0.25f, 0.05f, 0.00f, 0.00f },
			new[] { 0.60f, 0.30f, 0.08f, 0.02f, 0.00f },
			new[] { 0.50f, 0.30f, 0.15f, 0.04f, 0.01f },
			new[] { 0.40f, 0.30f, 0.20f, 0.08f, 0.02f },
			new[] { 0.30f, 0.30f, 0.25f, 0.11f, 0.04f },
			new[] { 0.45f, 0.30f, 0.17f, 0.06f, 0.02f },
			new[] { 0.50f, 0.30f, 0.15f, 0.04f, 0.01f },
			new[] { 0.35f, 0.30f, 0.22f, 0.10f, 0.03f }
		};

		private static GachaManager m_instance;

		public static GachaManager Instance
		{
			get { return m_instance != null ? m_instance : (m_instance = FindObjectOfType<GachaManager>()); }
		}

		public Dictionary<string, CardData> CardPool { get; private set; }
		public Dictionary<int, GearData> GearPool { get; private set; }
		public Dictionary<int, GearCategoryData> GearCategories { get; private set; }

		public GearData DrawGacha(int _pool, int _gachaValue)
		{
			return DrawGear(RarityChances[_pool > 0 ? _pool : _gachaValue], CardData.RARITY_COMMON);
		}

		/// <summary>
		/// A paid draw of at least the given rarity.
		/// </summary>
		public GearData DrawGachaWithGuaranteedRarity(int _minRarity)
		{
			return DrawGear(RarityChances[POOL_PAID], _minRarity);
		}

		/// <summary>
		/// Null for a level that is no tutorial.
		/// </summary>
		public GearData GetTutorialGear(string _levelName)
		{
			int gearId;
			return TutorialGear.TryGetValue(_levelName.Replace(" ", string.Empty), out gearId) ? GearPool[gearId] : null;
		}

		/// <summary>
		/// Rolls a rarity from the chances at or above the minimum, then one gear of it; a rarity
		/// no gear has gives way to the nearest one that has gear.
		/// </summary>
		private GearData DrawGear(float[] _chances, int _minRarity)
		{
			float total = 0f;
			for (int i = _minRarity; i < CardData.NUM_RARITIES; i++)
			{
				total += _chances[i];
			}

			float roll = UnityEngine.Random.Range(0f, total);
			int rarity = _minRarity;
			while (rarity < CardData.NUM_RARITIES - 1 && roll >= _chances[rarity])
			{
				roll -= _chances[rarity];
				rarity++;
			}

			for (int distance = 0; distance < CardData.NUM_RARITIES; distance++)
			{
				List<GearData> gears = GetGearOfRarity(rarity - distance, _minRarity);
				if (gears.Count == 0)
				{
					gears = GetGearOfRarity(rarity + distance, _minRarity);
				}
				if (gears.Count > 0)
				{
					return gears[UnityEngine.Random.Range(0, gears.Count)];
				}
			}
			throw new ApplicationException("no gear to draw in the gear pool!");
		}

		private List<GearData> GetGearOfRarity(int _rarity, int _minRarity)
		{
			List<GearData> gears = new List<GearData>();
			if (_rarity < _minRarity || _rarity >= CardData.NUM_RARITIES)
			{
				return gears;
			}
			foreach (GearData gear in GearPool.Values)
			{
				if (gear.Rarity == _rarity)
				{
					gears.Add(gear);
				}
			}
			return gears;
		}

		private void Awake()
		{
			// Set first: gear rows look their cards up in CardPool through Instance.
			m_instance = this;

			CardPool = new Dictionary<string, CardData>();
			Utils.LoadData("Data/CardData", (string[] _row) =>
			{
				CardData card = new CardData();
				card.ParseData(_row);
				CardPool.Add(card.Name, card);
			});

			GearCategories = new Dictionary<int, GearCategoryData>();
			Utils.LoadData("Data/GearCategoryData", (string[] _row) =>
			{
				GearCategoryData category = new GearCategoryData();
				category.ParseData(_row);
				GearCategories.Add(category.Id, category);
			});

			GearPool = new Dictionary<int, GearData>();
			Utils.LoadData("Data/GearData", (string[] _row) =>
			{
				GearData gear = new GearData();
				gear.ParseData(_row);
				GearPool.Add(gear.Id, gear);
			});
		}
	}
}
