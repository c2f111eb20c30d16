// Stand-in for Unity's UnityEngine.AndroidJavaClass and AndroidJavaObject: the Play services check answers success (0).
using System;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		public AndroidJavaObject(string _className, params object[] _args) { ClassName = _className; }

		protected string ClassName { get; }

		public T Call<T>(string _methodName, params object[] _args)
		{
			if (_methodName == "isGooglePlayServicesAvailable")
				return (T)(object)0;
			return Make<T>(_methodName);
		}

		public void Call(string _methodName, params object[] _args) { }
		public T CallStatic<T>(string _methodName, params object[] _args) { return Make<T>(_methodName); }
		public void CallStatic(string _methodName, params object[] _args) { }
		public T Get<T>(string _fieldName) { return Make<T>(_fieldName); }
		public T GetStatic<T>(string _fieldName) { return Make<T>(_fieldName); }
		public void Dispose() { }

		static T Make<T>(string _name)
		{
			if (typeof(T) == typeof(AndroidJavaObject))
				return (T)(object)new AndroidJavaObject(_name);
			return default(T);
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string _className) : base(_className) { }
	}
}
