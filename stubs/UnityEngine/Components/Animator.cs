// Stands in for UnityEngine.Animator: records triggers and floats (no state machine runs).
using System.Collections.Generic;

namespace UnityEngine
{
	public class Animator : Behaviour
	{
		private readonly HashSet<string> m_triggers = new HashSet<string>();
		private readonly Dictionary<string, float> m_floats = new Dictionary<string, float>();

		public void SetTrigger(string _name)
		{
			m_triggers.Add(_name);
		}

		public void SetFloat(string _name, float _value)
		{
			m_floats[_name] = _value;
		}
	}
}
