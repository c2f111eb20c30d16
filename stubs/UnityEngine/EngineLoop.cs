// Stand-in for Unity's player loop: fixed 1/60 s frames, the MonoBehaviour lifecycle, coroutines and Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Frames advance only when RunFrames, RunSeconds or Step is called, each by exactly 1/60 s
	/// scaled by Time.timeScale, unlike Unity, whose frame time follows the wall clock. Within a
	/// step, Start runs, then Update, then FrameUpdate handlers, then ready coroutines, then
	/// end-of-frame coroutines, then the queued Destroy calls.
	/// </summary>
	public static class EngineLoop
	{
		const float FrameTime = 1f / 60f;

		sealed class Lifecycle
		{
			/// <summary>
			/// Only these seven messages are looked up and sent, so FixedUpdate, LateUpdate and the
			/// other messages Unity sends are never called here.
			/// </summary>
			public MethodInfo Awake, OnEnable, Start, Update, OnDisable, OnDestroy, OnApplicationQuit;
		}

		static readonly List<GameObject> s_Objects = new List<GameObject>();
		static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
		static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
		static readonly List<Object> s_Destroys = new List<Object>();
		static readonly Dictionary<Type, Lifecycle> s_Lifecycles = new Dictionary<Type, Lifecycle>();

		public static bool QuitRequested { get; set; }
		public static event Action FrameUpdate;
		public static event Action ResetEvent;

		/// <summary>
		/// Called for each component added to live prefab content once its placeholders are filled:
		/// the start sets there what the prefab would hold (the buttons' listeners, field values).
		/// </summary>
		public static Action<Component> PrefabWiring { get; set; }

		public static void RunFrames(int _count)
		{
			for (int i = 0; i < _count; i++)
				Step();
		}

		public static void RunSeconds(float _seconds) { RunFrames((int)Math.Ceiling(_seconds / FrameTime - 0.001f)); }

		public static void Step()
		{
			Time.frameCount++;
			Time.unscaledDeltaTime = FrameTime;
			Time.unscaledTime += FrameTime;
			Time.deltaTime = FrameTime * Time.timeScale;
			Time.time += Time.deltaTime;
			Input.BeginFrame();

			MonoBehaviour[] behaviours = s_Behaviours.ToArray();
			foreach (MonoBehaviour b in behaviours)
				if (Runs(b) && !b.m_Started)
					CallStart(b);
			foreach (MonoBehaviour b in behaviours)
				if (Runs(b))
				{
					if (!b.m_Started)
						CallStart(b);
					if (Runs(b))
						Call(b, Methods(b).Update);
				}
			if (FrameUpdate != null)
				foreach (Action handler in FrameUpdate.GetInvocationList())
					try
					{
						handler();
					}
					catch (Exception e)
					{
						Debug.LogException(e);
					}
			foreach (Coroutine c in s_Coroutines.ToArray())
				if (!c.m_Done && IsReady(c))
					Advance(c);
			List<KeyValuePair<Coroutine, int>> endOfFrame = new List<KeyValuePair<Coroutine, int>>();
			foreach (Coroutine c in s_Coroutines)
				if (!c.m_Done && c.m_Wait is WaitForEndOfFrame)
					endOfFrame.Add(new KeyValuePair<Coroutine, int>(c, c.m_Serial));
			foreach (KeyValuePair<Coroutine, int> pair in endOfFrame)
				if (!pair.Key.m_Done && pair.Key.m_Serial == pair.Value)
					Advance(pair.Key);
			RunDestroys();
			Input.EndFrame();
		}

		public static void Reset()
		{
			foreach (GameObject go in s_Objects.ToArray())
				if (!go.m_Destroyed && go.transform.parent == null)
					Object.DestroyImmediate(go);
			s_Objects.Clear();
			s_Behaviours.Clear();
			s_Coroutines.Clear();
			s_Destroys.Clear();
			QuitRequested = false;
			PrefabWiring = null;
			Time.Reset();
			Input.Reset();
			PlayerPrefs.Reset();
			Application.Reset();
			Resources.Reset();
			Shader.ResetGlobals();
			Camera.Reset();
			Debug.isDebugBuild = false;
			QualitySettings.antiAliasing = 0;
			ResetEvent?.Invoke();
		}

		static bool Runs(MonoBehaviour _b) { return !_b.m_Destroyed && _b.enabled && _b.m_GameObject.activeInHierarchy; }

		internal static IEnumerable<GameObject> SceneObjects()
		{
			foreach (GameObject go in s_Objects.ToArray())
				if (!go.m_Destroyed)
					yield return go;
		}

		internal static void Register(GameObject _go) { s_Objects.Add(_go); }

		static Lifecycle Methods(MonoBehaviour _b)
		{
			Type type = _b.GetType();
			Lifecycle l;
			if (!s_Lifecycles.TryGetValue(type, out l))
			{
				l = new Lifecycle();
				foreach (FieldInfo f in typeof(Lifecycle).GetFields())
					f.SetValue(l, FindMethod(type, f.Name));
				s_Lifecycles[type] = l;
			}
			return l;
		}

		internal static MethodInfo FindMethod(Type _type, string _name)
		{
			for (Type t = _type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				MethodInfo m = t.GetMethod(_name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				if (m != null)
					return m;
			}
			return null;
		}

		static void Call(MonoBehaviour _b, MethodInfo _method)
		{
			if (_method == null)
				return;
			try
			{
				// Any of these methods that returns an IEnumerator is run as a coroutine, Update
				// included, whereas among these messages Unity allows that only for Start.
				object result = _method.Invoke(_b, null);
				if (result is IEnumerator && _b.m_GameObject.activeInHierarchy)
					StartCoroutine(_b, (IEnumerator)result);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		static void CallStart(MonoBehaviour _b)
		{
			_b.m_Started = true;
			Call(_b, Methods(_b).Start);
		}

		internal static void ComponentAdded(Component _c)
		{
			MonoBehaviour b = _c as MonoBehaviour;
			if (b == null || !_c.m_GameObject.IsLive)
				return;
			s_Behaviours.Add(b);
			if (_c.m_GameObject.activeInHierarchy)
				Activate(b);
		}

		static void Activate(MonoBehaviour _b)
		{
			if (!_b.m_Awoken)
			{
				_b.m_Awoken = true;
				Call(_b, Methods(_b).Awake);
			}
			if (!_b.m_Destroyed && _b.enabled && !_b.m_OnEnableCalled && _b.m_GameObject.activeInHierarchy)
			{
				_b.m_OnEnableCalled = true;
				Call(_b, Methods(_b).OnEnable);
			}
		}

		static void Deactivate(MonoBehaviour _b)
		{
			if (_b.m_OnEnableCalled)
			{
				_b.m_OnEnableCalled = false;
				Call(_b, Methods(_b).OnDisable);
			}
		}

		internal static void EnabledChanged(Behaviour _behaviour)
		{
			MonoBehaviour b = _behaviour as MonoBehaviour;
			if (b == null || b.m_Destroyed || !b.m_GameObject.IsLive || !b.m_GameObject.activeInHierarchy)
				return;
			if (b.enabled)
				Activate(b);
			else
				Deactivate(b);
		}

		internal static void HierarchyActivityChanged(GameObject _go, bool _active)
		{
			if (!_go.IsLive)
				return;
			foreach (Component c in _go.m_Components.ToArray())
			{
				MonoBehaviour b = c as MonoBehaviour;
				if (_active && !_go.activeInHierarchy)
					return;
				if (b == null || b.m_Destroyed)
					continue;
				if (_active)
					Activate(b);
				else
				{
					Deactivate(b);
					StopCoroutines(b, r => true);
				}
			}
			foreach (Transform child in _go.transform.m_Children.ToArray())
				if (child.m_GameObject.activeSelf && !child.m_Destroyed)
					HierarchyActivityChanged(child.m_GameObject, _active);
		}

		internal static void QueueDestroy(Object _object)
		{
			if (!s_Destroys.Exists(o => ReferenceEquals(o, _object)))
				s_Destroys.Add(_object);
		}

		static void RunDestroys()
		{
			Object[] due = s_Destroys.ToArray();
			s_Destroys.Clear();
			foreach (Object o in due)
				Object.DestroyImmediate(o);
			s_Objects.RemoveAll(o => o.m_Destroyed);
			s_Behaviours.RemoveAll(b => b.m_Destroyed);
			s_Coroutines.RemoveAll(c => c.m_Done);
		}

		internal static void DestroyGameObject(GameObject _go)
		{
			if (_go.m_Destroyed)
				return;
			if (_go.activeInHierarchy)
				HierarchyActivityChanged(_go, false);
			DestroyTree(_go);
			Transform t = _go.transform;
			if (t.m_Parent != null)
				t.m_Parent.m_Children.RemoveAll(c => ReferenceEquals(c, t));
			t.m_Parent = null;
		}

		static void DestroyTree(GameObject _go)
		{
			if (_go.m_Destroyed)
				return;
			_go.m_Destroyed = true;
			foreach (Component c in _go.m_Components.ToArray())
				DestroyComponentNow(c);
			foreach (Transform child in _go.transform.m_Children.ToArray())
				DestroyTree(child.m_GameObject);
		}

		internal static void DestroyComponent(Component _c)
		{
			if (_c is Transform)
			{
				if (!_c.m_GameObject.m_Destroyed)
					Debug.LogError("Destroying the transform component is not permitted. Destroy the game object instead.");
				return;
			}
			MonoBehaviour b = _c as MonoBehaviour;
			if (b != null && b.m_GameObject.IsLive)
				Deactivate(b);
			DestroyComponentNow(_c);
			_c.m_GameObject.m_Components.RemoveAll(c => ReferenceEquals(c, _c));
		}

		static void DestroyComponentNow(Component _c)
		{
			if (_c.m_Destroyed)
				return;
			MonoBehaviour b = _c as MonoBehaviour;
			if (b != null)
			{
				StopCoroutines(b, r => true);
				if (b.m_Awoken)
					Call(b, Methods(b).OnDestroy);
			}
			_c.m_Destroyed = true;
		}

		internal static void SendApplicationQuit()
		{
			foreach (MonoBehaviour b in s_Behaviours.ToArray())
				if (!b.m_Destroyed && b.m_GameObject.activeInHierarchy)
					Call(b, Methods(b).OnApplicationQuit);
		}

		internal static Coroutine StartCoroutine(MonoBehaviour _owner, IEnumerator _routine)
		{
			Coroutine c = new Coroutine(_owner, _routine);
			s_Coroutines.Add(c);
			Advance(c);
			return c;
		}

		internal static void StopCoroutines(MonoBehaviour _owner, Predicate<Coroutine> _match)
		{
			foreach (Coroutine c in s_Coroutines)
				if (!c.m_Done && c.m_Owner == (object)_owner && _match(c))
					c.m_Done = true;
		}

		static bool IsReady(Coroutine _c)
		{
			if (_c.m_Owner.m_Destroyed)
			{
				_c.m_Done = true;
				return false;
			}
			object wait = _c.m_Wait;
			if (wait is WaitForEndOfFrame)
				return false;
			if (wait is Coroutine)
				return ((Coroutine)wait).m_Done;
			if (Time.frameCount <= _c.m_WaitFrame)
				return false;
			return !(wait is WaitForSeconds) || Time.time >= _c.m_WaitUntil;
		}

		static void Advance(Coroutine _c)
		{
			_c.m_Serial++;
			while (!_c.m_Done)
			{
				IEnumerator top = _c.m_Stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					Finish(_c);
					return;
				}
				if (_c.m_Done)
					return;
				if (!moved)
				{
					_c.m_Stack.Pop();
					if (_c.m_Stack.Count == 0)
					{
						Finish(_c);
						return;
					}
					continue;
				}
				object current = top.Current;
				if (current is IEnumerator)
				{
					_c.m_Stack.Push((IEnumerator)current);
					continue;
				}
				_c.m_Wait = current;
				_c.m_WaitFrame = Time.frameCount;
				if (current is WaitForSeconds)
					_c.m_WaitUntil = Time.time + ((WaitForSeconds)current).m_Seconds;
				return;
			}
		}

		static void Finish(Coroutine _c)
		{
			_c.m_Done = true;
			foreach (Coroutine waiting in s_Coroutines.ToArray())
				if (!waiting.m_Done && waiting.m_Wait == _c)
					Advance(waiting);
		}
	}
}
