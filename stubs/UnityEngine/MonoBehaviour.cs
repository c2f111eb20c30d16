// Stand-in for Unity's UnityEngine.MonoBehaviour: script lifecycle state, coroutines, run by EngineLoop.
using System;
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Has no StopCoroutine, StopAllCoroutines or Invoke, which Unity's MonoBehaviour offers.
	/// </summary>
	public class MonoBehaviour : Behaviour
	{
		internal bool m_Awoken;
		internal bool m_Started;
		internal bool m_OnEnableCalled;

		public static void print(object _message) { Debug.Log(_message); }

		public Coroutine StartCoroutine(IEnumerator _routine)
		{
			if (_routine == null)
				throw new NullReferenceException("routine is null");
			if (!gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			return EngineLoop.StartCoroutine(this, _routine);
		}

		public Coroutine StartCoroutine(string _methodName)
		{
			MethodInfo method = EngineLoop.FindMethod(GetType(), _methodName);
			if (method == null || !typeof(IEnumerator).IsAssignableFrom(method.ReturnType))
			{
				Debug.LogError("Coroutine '" + _methodName + "' couldn't be started!");
				return null;
			}
			return StartCoroutine((IEnumerator)method.Invoke(this, null));
		}
	}

	public class UnityException : Exception
	{
		public UnityException(string _message) : base(_message) { }
	}
}
