// Stand-in for Unity's UnityEngine.AndroidJavaClass and AndroidJavaObject: the Play services check answers success (0).
namespace UnityEngine
{
	public class AndroidJavaObject
	{
		public AndroidJavaObject(string _className, params object[] _args) { }

		public T Call<T>(string _methodName, params object[] _args)
		{
			if (_methodName == "isGooglePlayServicesAvailable")
				return (T)(object)0;
			// Any other call gives a default value or an empty object, where Unity calls into
			// Java.
			return Make<T>(_methodName);
		}

		public T CallStatic<T>(string _methodName, params object[] _args) { return Make<T>(_methodName); }
		public T GetStatic<T>(string _fieldName) { return Make<T>(_fieldName); }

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
