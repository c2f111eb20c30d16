using System;
using System.Globalization;

namespace TorvaTec
{
	/// <summary>
	/// One row of the planet database: a star system (SystemOrGalaxy is its galaxy, from 1) or a
	/// planet (SystemOrGalaxy is the id of its system).
	/// </summary>
	public class PlanetSystemData
	{
		private const int DATA_KIND = 0;
		private const int DATA_ID = 1;
		private const int DATA_NAME = 2;
		private const int DATA_SYSTEM_OR_GALAXY = 3;
		private const int DATA_STARS = 4;
		private const int DATA_DIFFICULTIES = 5;
		private const int DATA_ELITE = 6;
		private const int DATA_MODEL = 7;
		private const int DATA_SIZE = 8;
		private const int DATA_MATERIAL = 9;
		private const int DATA_STORY_NAME = 10;

		public const string KIND_SYSTEM = "System";

		public bool IsSystem { get; private set; }
		public int Id { get; private set; }
		public string Name { get; private set; }
		public int SystemOrGalaxy { get; private set; }
		/// <summary>
		/// Stars needed to unlock it.
		/// </summary>
		public int Stars { get; private set; }
		/// <summary>
		/// Number of difficulties a planet can be won on, one star each.
		/// </summary>
		public int Difficulties { get; private set; }
		public bool Elite { get; private set; }
		/// <summary>
		/// Index of the planet model.
		/// </summary>
		public int Model { get; private set; }
		public float Size { get; private set; }
		/// <summary>
		/// Index of a system's sun colour.
		/// </summary>
		public int Material { get; private set; }
		/// <summary>
		/// A planet's level: Levels/StoryName without spaces.
		/// </summary>
		public string StoryName { get; private set; }

		public void ParseData(String[] _data)
		{
			IsSystem = _data[DATA_KIND].Trim() == KIND_SYSTEM;
			Id = int.Parse(_data[DATA_ID].Trim());
			Name = _data[DATA_NAME].Trim();
			SystemOrGalaxy = int.Parse(_data[DATA_SYSTEM_OR_GALAXY].Trim());
			Stars = int.Parse(_data[DATA_STARS].Trim());
			Difficulties = int.Parse(_data[DATA_DIFFICULTIES].Trim());
			Elite = int.Parse(_data[DATA_ELITE].Trim()) > 0;
			Model = int.Parse(_data[DATA_MODEL].Trim());
			Size = float.Parse(_data[DATA_SIZE].Trim(), CultureInfo.InvariantCulture);
			Material = int.Parse(_data[DATA_MATERIAL].Trim());
			StoryName = _data[DATA_STORY_NAME].Trim();
		}
	}
}
