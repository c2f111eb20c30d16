using System.Collections.Generic;
using UnityEngine;

namespace TorvaTec
{
	/// <summary>
	/// The star systems and planets of Data/PlanetSystemData, keyed by id in file order, which
	/// lists systems galaxy by galaxy.
	/// </summary>
	public class PlanetSystemDatabase : MonoBehaviour
	{
		public Dictionary<int, PlanetSystemData> SystemDatabase { get; private set; }
		public Dictionary<int, PlanetSystemData> PlanetDatabase { get; private set; }

		private void Awake()
		{
			SystemDatabase = new Dictionary<int, PlanetSystemData>();
			PlanetDatabase = new Dictionary<int, PlanetSystemData>();

			TextAsset txt = Resources.Load<TextAsset>("Data/PlanetSystemData");
			foreach (string line in txt.text.Split('\n'))
			{
				string[] planetData = line.Replace("\t", string.Empty).Split(';');
				if (planetData[0].Trim() == string.Empty)
				{
					continue;
				}

				PlanetSystemData data = new PlanetSystemData();
				data.ParseData(planetData);
				// Add throws on a repeated id, so every id in the file is unique.
				if (data.IsSystem)
				{
					SystemDatabase.Add(data.Id, data);
				}
				else
				{
					PlanetDatabase.Add(data.Id, data);
				}
			}
		}
	}
}
