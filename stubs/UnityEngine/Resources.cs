// Stand-in for Unity's UnityEngine.Resources: data files from Prefabs/Resources, blank art placeholders and blank prefabs.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly string[] s_DataExtensions = { ".txt", ".bytes", ".xml", ".csv" };
		static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();

		public static T Load<T>(string _path) where T : Object { return (T)Load(_path, typeof(T)); }

		public static Object Load(string _path, Type _type)
		{
			if (_type == typeof(TextAsset))
			{
				string file = DataFile(_path);
				return file != null ? new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(_path) } : null;
			}
			// Where Unity gives null for a path with no resource, this stub makes a blank prefab
			// once per path and caches it; other constructible asset types get a blank instance
			// too.
			if (_type == typeof(GameObject) || typeof(Component).IsAssignableFrom(_type))
			{
				GameObject prefab = Cached(_path, typeof(GameObject)) as GameObject;
				if (prefab == null)
				{
					prefab = new GameObject(Path.GetFileName(_path), true);
					prefab.IsPrefabContent = true;
					s_Cache[Key(_path, typeof(GameObject))] = prefab;
				}
				if (_type == typeof(GameObject))
					return prefab;
				return PrefabContent.CanAdd(_type) ? prefab.GetComponent(_type) : prefab.GetComponents(_type).Length > 0 ? prefab.GetComponents(_type)[0] : null;
			}
			Object asset = Cached(_path, _type);
			if (asset == null && !_type.IsAbstract && _type.GetConstructor(Type.EmptyTypes) != null)
			{
				asset = (Object)Activator.CreateInstance(_type);
				asset.name = Path.GetFileName(_path);
				s_Cache[Key(_path, _type)] = asset;
			}
			return asset;
		}

		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }

		static string DataFile(string _path)
		{
			string basePath = Path.Combine(AppContext.BaseDirectory, "Prefabs", "Resources", _path);
			foreach (string extension in s_DataExtensions)
				if (File.Exists(basePath + extension))
					return basePath + extension;
			return null;
		}

		static string Key(string _path, Type _type) { return _type.FullName + ":" + _path; }

		static Object Cached(string _path, Type _type)
		{
			Object o;
			return s_Cache.TryGetValue(Key(_path, _type), out o) && o ? o : null;
		}

		internal static void Reset() { s_Cache.Clear(); }
	}
}
