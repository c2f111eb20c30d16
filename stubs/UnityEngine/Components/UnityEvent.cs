// Stands in for UnityEngine.Events (UnityAction, UnityEvent): runtime listeners called in the order added.
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	public class UnityEvent
	{
		private readonly List<UnityAction> m_listeners = new List<UnityAction>();

		public void AddListener(UnityAction _call)
		{
			m_listeners.Add(_call);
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
}
