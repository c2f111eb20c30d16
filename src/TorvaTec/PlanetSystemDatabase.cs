using System.Collections.Generic;
using GarneRa.utility;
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
			Utils.LoadData("Data/PlanetSystemData", (string[] _row) =>
			{
				PlanetSystemData data = new PlanetSystemData();
				data.ParseData(_row);
				(data.IsSystem ? SystemDatabase : PlanetDatabase).Add(data.Id, data);
			});
		}
	}
}
