using System.Collections.Generic;
using GarneRa.utility;
using UnityEngine;

namespace TorvaTec
{
	/// <summary>
	/// The playfield's pools: the nodes' UI panels and the links.
	/// </summary>
	public class ObjectManager : MonoBehaviour
	{
		public ObjectPool UIPool { get; private set; }
		public ObjectPool ConnectionPool { get; private set; }

		private void Awake()
		{
			UIPool = new ObjectPool(transform);
			ConnectionPool = new ObjectPool(transform);
		}
	}

	/// <summary>
	/// Spawns pool prefabs by name from Resources (Playfield/Pool/NAME) and reuses despawned ones.
	/// </summary>
	public class ObjectPool
	{
		public const string PREFAB_PATH = "Playfield/Pool/";

		private readonly Transform m_root;
		private readonly List<Transform> m_despawned = new List<Transform>();

		public ObjectPool(Transform _root)
		{
			m_root = _root;
		}

		public Transform Spawn(string _name, Transform _parent = null)
		{
			// Items destroyed with their parent elsewhere are dropped.
			m_despawned.RemoveAll(_item => !_item);
			Transform item = m_despawned.Find(_item => _item.name == _name);
			if (item == null)
				return Utils.InstantiateFromResource<Transform>(PREFAB_PATH + _name, _parent ?? m_root, _name);

			m_despawned.Remove(item);
			item.SetParent(_parent ?? m_root, false);
			item.gameObject.SetActive(true);
			return item;
		}

		public void Despawn(Transform _item)
		{
			_item.gameObject.SetActive(false);
			_item.SetParent(m_root, false);
			m_despawned.Add(_item);
		}
	}
}
