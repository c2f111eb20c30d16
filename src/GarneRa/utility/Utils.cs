using UnityEngine;

namespace GarneRa.utility
{
	public static class Utils
	{
		/// <summary>
		/// Instantiates the prefab at the Resources path under _parent and returns its component
		/// T. An empty name keeps the instance's own name.
		/// </summary>
		public static T InstantiateFromResource<T>(string _path, Transform _parent, string _name = null) where T : Component
		{
			GameObject item = Object.Instantiate(Resources.Load<GameObject>(_path));
			item.transform.SetParent(_parent, false);
			if (!string.IsNullOrEmpty(_name))
			{
				item.name = _name;
			}
			return item.GetComponent<T>();
		}

		/// <summary>
		/// Zero local position, no local rotation, unit local scale.
		/// </summary>
		public static void ResetItemTransform(this Transform _transform)
		{
			_transform.localPosition = Vector3.zero;
			_transform.localRotation = Quaternion.identity;
			_transform.localScale = Vector3.one;
		}

		/// <summary>
		/// Reads 0xRRGGBBAA, e.g. 0xff0000ff is opaque red.
		/// </summary>
		public static Color HexToColor(uint _hex)
		{
			return new Color32((byte) (_hex >> 24), (byte) (_hex >> 16), (byte) (_hex >> 8), (byte) _hex);
		}

		/// <summary>
		/// Hands each row of the data file at the Resources path to _parseRow: a row is one line of
		/// ';' fields, tabs stripped; blank lines are skipped.
		/// </summary>
		public static void LoadData(string _path, System.Action<string[]> _parseRow)
		{
			TextAsset txt = Resources.Load<TextAsset>(_path);
			foreach (string line in txt.text.Split('\n'))
			{
				string[] rowData = line.Replace("\t", string.Empty).Split(';');
				if (rowData[0].Trim() == string.Empty)
				{
					continue;
				}
				_parseRow(rowData);
			}
		}
	}
}
