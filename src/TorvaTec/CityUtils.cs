/*
 * Static search helpers the city AI uses to pick one city from a candidate list. Each single-city
 * finder skips the asking city and any city without line of sight to it, then keeps the best match
 * by distance, OverallPower or Value, and returns null if nothing qualifies. The power and value
 * finders read AiData scores, so CityAiData's Calculate methods must already have run on the
 * candidates. The comparer classes order cities by virus count or by stored CityDistance.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using GarneRa.utility;

namespace TorvaTec
{
	internal class CityUtils
	{
		public static readonly AscendingVirusStrength WEAKEST_COMPARER = new AscendingVirusStrength();
		public static readonly AscendingDistanceSort NEAREST_COMPARER = new AscendingDistanceSort();

		[CanBeNull]
		public static City FindNearest(City _city, [NotNull] List<City> _list)
		{
			if (_list == null)
				throw new ArgumentNullException("_list");

			float dist = Single.MaxValue;
			City nearest = null;

			foreach (City city in _list)
			{
				if (city == _city)
					continue;

				if(Playfield.LineOfSightCheck(_city,city) == false)
					continue;

				float distance = GarneRa.utility.Math.Distance(_city.X, _city.Z, city.X, city.Z);
				// Only a strictly smaller distance replaces the current pick, so on a tie the
				// earlier city in the list wins.
				if (distance >= dist)
					continue;

				nearest = city;
				dist = distance;
			}

			return nearest;
		}

		[CanBeNull]
		public static City FindWeakest(City _city, [NotNull] List<City> _list)
		{
			if (_list == null)
				throw new ArgumentNullException("_list");

			float power = Single.MaxValue;
			City weakest = null;

			foreach (City city in _list)
			{
				if (city == _city)
					continue;

				if(Playfield.LineOfSightCheck(_city,city) == false)
					continue;
				
				// The strict comparison keeps the first of several equally weak cities.
				if (city.AiData.OverallPower < power)
				{
					weakest = city;
					power = city.AiData.OverallPower;
				}
			}

			return weakest;
		}

		[CanBeNull]
		public static City FindMostValueable(City _city, [NotNull] List<City> _list)
		{
			if (_list == null)
				throw new ArgumentNullException("_list");

			float mostValue = Single.MinValue;
			int identical = 0;
			City mostValueable = null;

			foreach (City city in _list)
			{
				if (city == _city)
					continue;

				if(Playfield.LineOfSightCheck(_city,city) == false)
					continue;
				
				if (city.AiData.Value > mostValue)
				{
					mostValueable = city;
					mostValue = city.AiData.Value;
					identical = 0;
				}

				// Counts cities within tolerance of the current maximum. A new maximum resets the
				// count and then counts itself. Example: values 5, 5, 5 give counts 1, 2, 3, which
				// equals a list count of 3 and triggers the fallback.
				if (System.Math.Abs(city.AiData.Value - mostValue) < GarneRa.utility.Math.TOLERANCE)
					identical++;
			}

			//if no city stands out by value, fall back to the nearest one
			if (identical == _list.Count)
				return FindNearest(_city, _list);

			return mostValueable;
		}

		[CanBeNull]
		public static City FindStrongest(City _city, [NotNull] List<City> _list)
		{
			if (_list == null)
				throw new ArgumentNullException("_list");

			float power = Single.MinValue;
			City strongest = null;

			foreach (City city in _list)
			{
				if (city == _city)
					continue;

				if(Playfield.LineOfSightCheck(_city,city) == false)
					continue;
				
				// Using >= lets a later city with equal power replace an earlier one.
				if (city.AiData.OverallPower >= power)
				{
					strongest = city;
					power = city.AiData.OverallPower;
				}
			}

			return strongest;
		}

		[CanBeNull]
		public static List<City> FindNearestWeakestList(City _city, [NotNull] List<City> _list, bool _certainOwner = false, int _ownerId = -1, bool _lineOfSight = false)
		{
			List<City> list = new List<City>();

			foreach (City city in _list)
			{
				if (city == _city)
					continue;

				// Line of sight is checked only when requested, unlike in the single-city finders.
				if (_lineOfSight && Playfield.LineOfSightCheck(_city,city) == false)
					continue;
				
				if (_certainOwner)
				{
					if (_ownerId == city.Owner.Id)
						list.Add(city);
				}
				else
					list.Add(city);
			}


			// Sorts by ascending virus count, so the city with the fewest viruses comes first.
			// When nothing matches, the list is empty rather than null.
			list.Sort(WEAKEST_COMPARER);

			return list;
		}

		public class AscendingVirusStrength : IComparer<City>
		{
			public int Compare(City _a, City _b)
			{
				if (_a.Container.VirusCount > _b.Container.VirusCount)
					return 1;
				if (_a.Container.VirusCount < _b.Container.VirusCount)
					return -1;
				return 0;
			}
		}

		/// <summary>
		/// Puts more viruses first, the reverse of AscendingVirusStrength.
		/// </summary>
		public class DescendingVirusStrength : IComparer<City>
		{
			public int Compare(City _a, City _b)
			{
				if (_a.Container.VirusCount < _b.Container.VirusCount)
					return 1;
				if (_a.Container.VirusCount > _b.Container.VirusCount)
					return -1;
				return 0;
			}
		}

		public class AscendingDistanceSort : IComparer<City>
		{
			public int Compare(City _a, City _b)
			{
				if (_a.AiData.CityDistance < _b.AiData.CityDistance)
					return 1;
				if (_a.AiData.CityDistance > _b.AiData.CityDistance)
					return -1;
				return 0;
			}
		}

		public class BestAttackingCitySort : IComparer<City>
		{
			public int Compare(City _a, City _b)
			{
				if (_a.Container.VirusCount > _b.Container.VirusCount)
					return 1;
				if (_a.Container.VirusCount < _b.Container.VirusCount)
					return -1;
				return 0;
			}
		}
	}
}
