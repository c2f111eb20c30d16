// Stand-in for Unity's prefab data: placeholders for the serialized fields and lookups of prefab content (DESIGN.md "Prefab content").
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	static class PrefabContent
	{
		const int MAX_DEPTH = 4;
		const int ARRAY_SIZE = 8;

		internal static readonly List<Type> s_Adding = new List<Type>();

		internal static bool CanLookupAdd(Type _type)
		{
			return CanAdd(_type) && s_Adding.FindAll(t => t == _type).Count < MAX_DEPTH;
		}

		internal static bool CanAdd(Type _type)
		{
			return typeof(Component).IsAssignableFrom(_type) && !_type.IsAbstract && !_type.IsGenericTypeDefinition;
		}

		internal static GameObject Child(GameObject _owner, string _name)
		{
			foreach (Transform t in _owner.transform.m_Children)
				if (t.name == _name && !t.m_Destroyed)
					return t.gameObject;
			GameObject child = new GameObject(_name, _owner.m_IsAsset);
			child.IsPrefabContent = true;
			child.transform.SetParent(_owner.transform, false);
			return child;
		}

		internal static void Fill(Component _component, int _depth)
		{
			if (_depth >= MAX_DEPTH)
				return;
			FillFields(_component, _component.gameObject, _depth);
		}

		static void FillFields(object _target, GameObject _owner, int _depth)
		{
			for (Type t = _target.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsDefined(typeof(HideInInspector), false))
						continue;
					if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false))
						continue;
					object value = f.GetValue(_target);
					Type type = f.FieldType;
					if (value == null)
					{
						// Unity leaves a serialized reference to a GameObject, component or other
						// asset null until one is assigned; here such a null field gets a new
						// child object, component or asset named after the field instead.
						value = Make(type, f.Name, _owner, _depth);
						if (value != null)
							f.SetValue(_target, value);
					}
					else if (type.IsArray)
					{
						Array array = (Array)value;
						for (int i = 0; i < array.Length; i++)
							if (array.GetValue(i) == null)
								array.SetValue(Element(type.GetElementType(), f.Name + "_" + i, _owner, _depth), i);
					}
				}
		}

		static object Make(Type _type, string _name, GameObject _owner, int _depth)
		{
			if (_type.IsArray)
			{
				Type element = _type.GetElementType();
				if (!element.IsValueType && element != typeof(string) && Element(element, null, null, _depth) == null)
					return Array.CreateInstance(element, 0);
				Array array = Array.CreateInstance(element, ARRAY_SIZE);
				for (int i = 0; i < ARRAY_SIZE; i++)
					array.SetValue(Element(element, _name + "_" + i, _owner, _depth), i);
				return array;
			}
			if (_type.IsGenericType && _type.GetGenericTypeDefinition() == typeof(List<>))
				return Activator.CreateInstance(_type);
			return Element(_type, _name, _owner, _depth);
		}

		static object Element(Type _type, string _name, GameObject _owner, int _depth)
		{
			bool probe = _owner == null;
			if (_type == typeof(string))
				return "";
			if (_type.IsValueType)
				return probe ? null : Activator.CreateInstance(_type);
			if (_type == typeof(GameObject))
				return probe ? (object)true : Child(_owner, _name);
			if (typeof(Component).IsAssignableFrom(_type))
			{
				if (!CanAdd(_type))
					return null;
				if (probe)
					return true;
				GameObject child = Child(_owner, _name);
				return child.GetComponents(_type).Length > 0 ? child.GetComponents(_type)[0] : child.AddComponent(_type, _depth + 1);
			}
			if (typeof(Object).IsAssignableFrom(_type))
			{
				if (_type.IsAbstract || _type.GetConstructor(Type.EmptyTypes) == null)
					return null;
				if (probe)
					return true;
				Object asset = (Object)Activator.CreateInstance(_type);
				asset.name = _name;
				return asset;
			}
			if (_type.IsClass && !_type.IsAbstract && _type.IsSerializable && !typeof(Delegate).IsAssignableFrom(_type) && !typeof(IEnumerable).IsAssignableFrom(_type)
				&& !(_type.Namespace ?? "").StartsWith("System") && _type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
			{
				if (probe)
					return true;
				object instance = Activator.CreateInstance(_type, true);
				if (_depth + 1 < MAX_DEPTH)
					FillFields(instance, _owner, _depth + 1);
				return instance;
			}
			return null;
		}
	}
}
