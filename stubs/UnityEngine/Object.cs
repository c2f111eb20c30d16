// Stand-in for Unity's UnityEngine.Object: identity, the destroyed-is-null rule, Destroy, Instantiate and the Find functions.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Instantiate has only its one-argument form and Destroy has no delay argument, whereas Unity
	/// also lets Instantiate take a position, rotation or parent and lets Destroy take a delay in
	/// seconds.
	/// </summary>
	public class Object
	{
		static int s_NextId;
		int m_InstanceId = ++s_NextId;
		internal bool m_Destroyed;
		string m_Name = "";

		public virtual string name { get { return m_Name; } set { m_Name = value ?? ""; } }

		public static implicit operator bool(Object _object) { return !ReferenceEquals(_object, null) && !_object.m_Destroyed; }

		public static bool operator ==(Object _a, Object _b)
		{
			bool aNull = !_a, bNull = !_b;
			if (aNull || bNull)
				return aNull && bNull;
			return ReferenceEquals(_a, _b);
		}

		public static bool operator !=(Object _a, Object _b) { return !(_a == _b); }
		public override bool Equals(object _other) { Object o = _other as Object; return o == this && (o != null || _other == null); }
		public override int GetHashCode() { return m_InstanceId; }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		public static void Destroy(Object _object)
		{
			if (ReferenceEquals(_object, null) || _object.m_Destroyed)
				return;
			EngineLoop.QueueDestroy(_object);
		}

		public static void DestroyImmediate(Object _object)
		{
			if (ReferenceEquals(_object, null) || _object.m_Destroyed)
				return;
			_object.DestroyNow();
		}

		internal virtual void DestroyNow() { m_Destroyed = true; }

		public static T Instantiate<T>(T _original) where T : Object { return (T)Clone(_original); }

		static Object Clone(Object _original)
		{
			if (!_original)
				throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject source = _original as GameObject ?? (_original is Component ? ((Component)_original).gameObject : null);
			if (source == null)
			{
				Object copy = _original is Material ? new Material((Material)_original) : (Object)_original.MemberwiseClone();
				copy.m_InstanceId = ++s_NextId;
				copy.m_Destroyed = false;
				copy.name = _original.name + "(Clone)";
				return copy;
			}
			GameObject clone = source.CloneStructure(null);
			clone.SetActive(source.activeSelf);
			if (_original is GameObject)
				return clone;
			Type type = _original.GetType();
			int index = Array.IndexOf(source.GetComponents(type), _original);
			Component[] found = clone.GetComponents(type);
			return index >= 0 && index < found.Length ? found[index] : null;
		}

		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

		public static Object FindObjectOfType(Type _type)
		{
			Object[] found = FindObjectsOfType(_type, true);
			return found.Length > 0 ? found[0] : null;
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			Object[] found = FindObjectsOfType(typeof(T), false);
			T[] result = new T[found.Length];
			Array.Copy(found, result, found.Length);
			return result;
		}

		public static Object[] FindObjectsOfType(Type _type) { return FindObjectsOfType(_type, false); }

		static Object[] FindObjectsOfType(Type _type, bool _first)
		{
			List<Object> result = new List<Object>();
			foreach (GameObject go in EngineLoop.SceneObjects())
			{
				if (!go.activeInHierarchy)
					continue;
				if (_type.IsInstanceOfType(go))
					result.Add(go);
				else
					foreach (Component c in go.m_Components)
						if (!c.m_Destroyed && _type.IsInstanceOfType(c))
							result.Add(c);
				if (_first && result.Count > 0)
					break;
			}
			return result.ToArray();
		}
	}
}
