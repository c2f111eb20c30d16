/*
 * Holds one city's AI evaluation: per-modifier upgrade priorities, lists and picks of other
 * cities, and power and value scores. Callers set priorities and then sort them from highest to
 * lowest. Lookups by modifier still work after sorting because they search the array rather than
 * index it. Both Calculate methods write into the given city's own AiData, not into the instance
 * they are called on.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

namespace TorvaTec
{
	public class CityAiData
	{
		private static readonly DescendingPriorityComparer DESC_PRIO_COMPARER = new DescendingPriorityComparer();

		[NotNull]
		public ModfierPriority[] ModfierPriorityList;

		public List<City> NeighbourList { get; set; }

		[NotNull]
		public List<City> SupporterOf { get; set; }

		[CanBeNull]
		public City NearestFriend { get; set; }
		[CanBeNull]
		public City WeakestFriend { get; set; }
		[CanBeNull]
		public City StrongestFriend { get; set; }
		[CanBeNull]
		public City NearestNeutral { get; set; }
		[CanBeNull]
		public City MostValueableNeutral { get; set; }
		[CanBeNull]
		public City NearestEnemy { get; set; }
		[CanBeNull]
		public City WeakestEnemy { get; set; }
		[CanBeNull]
		public City MostValueableEnemy { get; set; }

		public float Safety { get; set; }
		public float AttackPower { get; set; }
		public float DefensePower { get; set; }
		public float SupportPower { get; set; }
		public float OverallPower { get; set; }
		public float Value { get; set; }

		public bool ReadyToBoost { get; set; }

		public float UnderAttackRatio { get; set; }
		public float CityDistance { get; set; }

		[CanBeNull]
		public CardData UpgradeCard { get; set; }


		public CityAiData()
		{
			NeighbourList = new List<City>();
			SupporterOf = new List<City>();

			// Eight entries are filled from enum values 0 through 7, so GetUpgradePriority throws
			// for any modifier outside that range.
			ModfierPriorityList = new ModfierPriority[8];
			for (int i = 0; i < ModfierPriorityList.Length; ++i)
			{
				ModfierPriorityList[i] = new ModfierPriority { Modifier = (CardData.ModifierEnum)i, Priority = 0f };
			}
		}

		public void SortUpgradePriorities()
		{
			// Puts the highest Priority first. Array.Sort is not stable, so entries with equal
			// priority may swap places.
			Array.Sort(ModfierPriorityList, DESC_PRIO_COMPARER);
		}

		[NotNull]
		public ModfierPriority GetUpgradePriority(CardData.ModifierEnum _modifier)
		{
			// Searches linearly by Modifier, so it finds the entry wherever sorting has moved it.
			for (int i = ModfierPriorityList.Length, e = 0; e < i; ++e)
			{
				if (ModfierPriorityList[e].Modifier == _modifier)
					return ModfierPriorityList[e];
			}
			throw new ApplicationException("modifier not in the prio list");
		}

		public void CalculateNodePower([NotNull] City _city)
		{
			NodeData data = _city.Data;
			float virusCount = _city.Container.VirusCount;

			// Example: 10 viruses, Attack 2, Space 3, ProdSpeed 0.5 and LineSpeed 1 give 10 × (2 +
			// 3 + 2 + 1) = 80. A smaller ProdSpeed adds more.
			_city.AiData.AttackPower = virusCount * (data.Attack
				+ data.Space
				+ (1f / data.ProdSpeed)
				+ data.LineSpeed);

			_city.AiData.DefensePower = virusCount * (data.Defense
				+ data.Space
				+ (1f / data.ProdSpeed)
				+ data.LineSpeed);

			_city.AiData.SupportPower = virusCount * (data.Space
				+ (1f / data.ProdSpeed)
				+ data.LineSpeed);

			// Also adds MaxConnections and an owner term (1 for a human owner, 2 otherwise) before
			// multiplying by the virus count.
			_city.AiData.OverallPower = virusCount * (data.Defense
				+ data.Space
				+ (1f / data.ProdSpeed)
				+ data.Attack
				+ data.MaxConnections
				+ data.LineSpeed
				+ (_city.Owner.IsHuman() ? 1 : 2));
		}

		public void CalculateNodeValue([NotNull] City _city)
		{
			NodeData data = _city.Data;

			// Multiplies the original stats, so the current virus count plays no part and any zero
			// factor makes the whole value 0. Example: 2 × 3 × (1 / 0.5) × 1 × 4 × 1 = 48.
			_city.AiData.Value = data.OrigDefense
				* data.OrigSpace
				* (1f / data.OrigProdSpeed)
				* data.OrigAttack
				* data.OrigMaxConnections
				* data.OrigLineSpeed;
		}

		public class DescendingPriorityComparer : IComparer<ModfierPriority>
		{
			#region IComparer<ModfierPriority> Members

			public int Compare(ModfierPriority _a, ModfierPriority _b)
			{
				if (_a.Priority < _b.Priority)
					return 1;
				if (_a.Priority > _b.Priority)
					return -1;
				return 0;
			}

			#endregion
		}

		public class ModfierPriority
		{
			public CardData.ModifierEnum Modifier;
			public float Priority;
		}
	}
}
