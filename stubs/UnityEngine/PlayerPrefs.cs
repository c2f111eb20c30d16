// Stand-in for Unity's UnityEngine.PlayerPrefs: integer preferences kept in a file under Application.persistentDataPath.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		const string FILE_NAME = "PlayerPrefs.txt";
		static readonly Dictionary<string, int> s_Values = new Dictionary<string, int>();
		static string s_LoadedPath;

		static Dictionary<string, int> Values
		{
			get
			{
				string path = Path.Combine(Application.persistentDataPath, FILE_NAME);
				if (path != s_LoadedPath)
				{
					s_LoadedPath = path;
					s_Values.Clear();
					if (File.Exists(path))
						foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
						{
							string[] parts = line.Split('\t');
							if (parts.Length == 2)
								s_Values[parts[0]] = int.Parse(parts[1], CultureInfo.InvariantCulture);
						}
				}
				return s_Values;
			}
		}

		public static bool HasKey(string _key) { return Values.ContainsKey(_key); }
		public static int GetInt(string _key) { int v; return Values.TryGetValue(_key, out v) ? v : 0; }
		/// <summary>
		/// Each SetInt rewrites the whole file at once, where Unity keeps changes in memory until
		/// Save or a normal quit.
		/// </summary>
		public static void SetInt(string _key, int _value) { Values[_key] = _value; Save(); }

		public static void Save()
		{
			StringBuilder text = new StringBuilder();
			foreach (KeyValuePair<string, int> pair in Values)
				text.Append(pair.Key).Append('\t').Append(pair.Value.ToString(CultureInfo.InvariantCulture)).Append('\n');
			File.WriteAllText(s_LoadedPath, text.ToString(), Encoding.UTF8);
		}

		internal static void Reset()
		{
			s_Values.Clear();
			s_LoadedPath = null;
		}
	}
}
