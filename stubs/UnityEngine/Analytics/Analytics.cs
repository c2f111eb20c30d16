// Stands in for Unity Analytics (UnityEngine.Analytics): a custom event is logged.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Analytics
{
	public static class Analytics
	{
		public static void CustomEvent(string _customEventName, IDictionary<string, object> _eventData)
		{
			Debug.Log("Analytics: " + _customEventName + string.Concat(_eventData.Select(_pair => " " + _pair.Key + "=" + _pair.Value)));
		}
	}
}
