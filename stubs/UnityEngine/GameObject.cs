// Stand-in for Unity's UnityEngine.GameObject: activity, components, lookups (with the prefab-content rules) and Find.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Behaves like Unity's GameObject, except for objects marked IsPrefabContent. For those, a
	/// GetComponent or GetComponentInChildren lookup that finds nothing may add the component, or a
	/// child carrying it, where Unity would return null.
	/// </summary>
	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_Components = new List<Component>();
		internal bool m_IsAsset;
		bool m_ActiveSelf = true;
		Transform m_Transform;

		public GameObject(string _name) : this(_name, false) { }

		internal GameObject(string _name, bool _isAsset)
		{
			name = _name;
			m_IsAsset = _isAsset;
			// Every object gets a RectTransform, where Unity gives objects that are not UI a plain
			// Transform.
			m_Transform = new RectTransform();
			m_Transform.m_GameObject = this;
			m_Components.Add(m_Transform);
			if (!_isAsset)
				EngineLoop.Register(this);
		}

		public bool IsPrefabContent { get; set; }
		public string tag { get; set; } = "Untagged";
		public GameObject gameObject { get { return this; } }
		public Transform transform { get { return m_Transform; } }
		public bool activeSelf { get { return m_ActiveSelf; } }
		public bool activeInHierarchy { get { return m_ActiveSelf && (m_Transform.m_Parent == null || m_Transform.m_Parent.m_GameObject.activeInHierarchy); } }
		internal bool IsLive { get { return !m_IsAsset && !m_Destroyed; } }

		public bool CompareTag(string _tag) { return tag == _tag; }

		public void SetActive(bool _value)
		{
			if (m_ActiveSelf == _value || m_Destroyed)
				return;
			bool was = activeInHierarchy;
			m_ActiveSelf = _value;
			if (was != activeInHierarchy)
				EngineLoop.HierarchyActivityChanged(this, !was);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type _type) { return AddComponent(_type, 0); }

		internal Component AddComponent(Type _type, int _depth)
		{
			if (_type == typeof(Transform) || _type == typeof(RectTransform))
				return m_Transform;
			foreach (RequireComponent require in _type.GetCustomAttributes(typeof(RequireComponent), true))
				if (!require.m_Type.IsAbstract && Find(require.m_Type) == null)
					AddComponent(require.m_Type, _depth);
			Component component = (Component)Activator.CreateInstance(_type, true);
			component.m_GameObject = this;
			m_Components.Add(component);
			PrefabContent.s_Adding.Add(_type);
			try
			{
				if (IsPrefabContent)
					PrefabContent.Fill(component, _depth);
				if (IsPrefabContent && !m_IsAsset && EngineLoop.PrefabWiring != null)
					EngineLoop.PrefabWiring(component);
				EngineLoop.ComponentAdded(component);
			}
			finally
			{
				PrefabContent.s_Adding.RemoveAt(PrefabContent.s_Adding.Count - 1);
			}
			return component;
		}

		internal Component Find(Type _type)
		{
			foreach (Component c in m_Components)
				if (!c.m_Destroyed && _type.IsInstanceOfType(c))
					return c;
			return null;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		public Component GetComponent(Type _type)
		{
			Component c = Find(_type);
			if (c == null && IsPrefabContent && !m_Destroyed && PrefabContent.CanLookupAdd(_type))
				c = AddComponent(_type, 0);
			return c;
		}

		public T[] GetComponents<T>() { return Cast<T>(GetComponents(typeof(T))); }

		public Component[] GetComponents(Type _type)
		{
			List<Component> result = new List<Component>();
			foreach (Component c in m_Components)
				if (!c.m_Destroyed && _type.IsInstanceOfType(c))
					result.Add(c);
			return result.ToArray();
		}

		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool _includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), _includeInactive); }
		Component GetComponentInChildren(Type _type, bool _includeInactive)
		{
			List<Component> found = new List<Component>();
			Collect(_type, _includeInactive, found, true);
			if (found.Count == 0 && IsPrefabContent)
				Collect(_type, true, found, true);
			if (found.Count > 0)
				return found[0];
			if (!IsPrefabContent || m_Destroyed || !PrefabContent.CanLookupAdd(_type))
				return null;
			return PrefabContent.Child(this, _type.Name).AddComponent(_type, 0);
		}

		public T[] GetComponentsInChildren<T>(bool _includeInactive)
		{
			List<Component> found = new List<Component>();
			Collect(typeof(T), _includeInactive, found, false);
			return Cast<T>(found.ToArray());
		}

		void Collect(Type _type, bool _includeInactive, List<Component> _found, bool _first)
		{
			if (!_includeInactive && !activeInHierarchy)
				return;
			foreach (Component c in m_Components)
				if (!c.m_Destroyed && _type.IsInstanceOfType(c))
				{
					_found.Add(c);
					if (_first)
						return;
				}
			foreach (Transform child in m_Transform.m_Children.ToArray())
			{
				child.m_GameObject.Collect(_type, _includeInactive, _found, _first);
				if (_first && _found.Count > 0)
					return;
			}
		}

		static T[] Cast<T>(Component[] _components)
		{
			T[] result = new T[_components.Length];
			for (int i = 0; i < _components.Length; i++)
				result[i] = (T)(object)_components[i];
			return result;
		}

		public static GameObject Find(string _name)
		{
			foreach (GameObject go in EngineLoop.SceneObjects())
				if (go.name == _name && go.activeInHierarchy)
					return go;
			return null;
		}

		internal GameObject CloneStructure(Transform _parent)
		{
			GameObject clone = new GameObject(_parent == null ? name + "(Clone)" : name);
			clone.m_ActiveSelf = _parent != null && m_ActiveSelf;
			if (_parent != null)
				clone.m_Transform.SetParent(_parent, false);
			clone.IsPrefabContent = IsPrefabContent;
			clone.tag = tag;
			m_Transform.CopyLocalTo(clone.m_Transform);
			foreach (Transform child in m_Transform.m_Children)
				child.m_GameObject.CloneStructure(clone.m_Transform);
			foreach (Component c in m_Components)
				if (!c.m_Destroyed && !(c is Transform))
					clone.AddComponent(c.GetType());
			return clone;
		}

		internal override void DestroyNow() { EngineLoop.DestroyGameObject(this); }
	}
}
