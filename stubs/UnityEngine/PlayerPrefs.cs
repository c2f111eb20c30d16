// Stand-in for Unity's UnityEngine.PlayerPrefs: key/value preferences kept in a file under Application.persistentDataPath.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		const string FILE_NAME = "PlayerPrefs.txt";
		static readonly Dictionary<string, object> s_Values = new Dictionary<string, object>();
		static string s_LoadedPath;

		static Dictionary<string, object> Values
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
							if (parts.Length != 3)
								continue;
							string key = Unescape(parts[1]), text = Unescape(parts[2]);
							if (parts[0] == "i")
								s_Values[key] = int.Parse(text, CultureInfo.InvariantCulture);
							else if (parts[0] == "f")
								s_Values[key] = float.Parse(text, CultureInfo.InvariantCulture);
							else
								s_Values[key] = text;
						}
				}
				return s_Values;
			}
		}

		public static bool HasKey(string _key) { return Values.ContainsKey(_key); }
		public static int GetInt(string _key, int _default = 0) { object v; return Values.TryGetValue(_key, out v) && v is int ? (int)v : _default; }
		public static float GetFloat(string _key, float _default = 0f) { object v; return Values.TryGetValue(_key, out v) && v is float ? (float)v : _default; }
		public static string GetString(string _key, string _default = "") { object v; return Values.TryGetValue(_key, out v) && v is string ? (string)v : _default; }
		public static void SetInt(string _key, int _value) { Values[_key] = _value; Save(); }
		public static void SetFloat(string _key, float _value) { Values[_key] = _value; Save(); }
		public static void SetString(string _key, string _value) { Values[_key] = _value ?? ""; Save(); }

		public static void Save()
		{
			StringBuilder text = new StringBuilder();
			foreach (KeyValuePair<string, object> pair in Values)
			{
				string type = pair.Value is int ? "i" : pair.Value is float ? "f" : "s";
				string value = pair.Value is float ? ((float)pair.Value).ToString("R", CultureInfo.InvariantCulture) : System.Convert.ToString(pair.Value, CultureInfo.InvariantCulture);
				text.Append(type).Append('\t').Append(Escape(pair.Key)).Append('\t').Append(Escape(value)).Append('\n');
			}
			File.WriteAllText(s_LoadedPath, text.ToString(), Encoding.UTF8);
		}

		static string Escape(string _s) { return _s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }

		static string Unescape(string _s)
		{
			StringBuilder b = new StringBuilder();
			for (int i = 0; i < _s.Length; i++)
			{
				char c = _s[i];
				if (c == '\\' && i + 1 < _s.Length)
				{
					char n = _s[++i];
					b.Append(n == 't' ? '\t' : n == 'n' ? '\n' : n == 'r' ? '\r' : n);
				}
				else
					b.Append(c);
			}
			return b.ToString();
		}

		internal static void Reset()
		{
			s_Values.Clear();
			s_LoadedPath = null;
		}
	}
}
