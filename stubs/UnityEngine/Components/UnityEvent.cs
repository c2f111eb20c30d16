// Stands in for UnityEngine.Events (UnityAction, UnityEvent): runtime listeners called in the order added.
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	public delegate void UnityAction<T0>(T0 _arg0);

	public class UnityEvent
	{
		private readonly List<UnityAction> m_listeners = new List<UnityAction>();

		public void AddListener(UnityAction _call)
		{
			m_listeners.Add(_call);
		}

		public void RemoveListener(UnityAction _call)
		{
			m_listeners.Remove(_call);
		}

		public void RemoveAllListeners()
		{
			m_listeners.Clear();
		}

		public void Invoke()
		{
			foreach (UnityAction call in m_listeners.ToArray())
			{
				call();
			}
		}
	}

	public abstract class UnityEvent<T0>
	{
		private readonly List<UnityAction<T0>> m_listeners = new List<UnityAction<T0>>();

		public void AddListener(UnityAction<T0> _call)
		{
			m_listeners.Add(_call);
		}

		public void RemoveListener(UnityAction<T0> _call)
		{
			m_listeners.Remove(_call);
		}

		public void RemoveAllListeners()
		{
			m_listeners.Clear();
		}

		public void Invoke(T0 _arg0)
		{
			foreach (UnityAction<T0> call in m_listeners.ToArray())
			{
				call(_arg0);
			}
		}
	}
}
