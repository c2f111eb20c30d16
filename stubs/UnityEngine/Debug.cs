// Stand-in for Unity's UnityEngine.Debug: each log call prints one line to Console.Out.
using System;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// isDebugBuild is settable here, where Unity's is read-only, and LogException unwraps
	/// TargetInvocationException to the exception inside.
	/// </summary>
	public static class Debug
	{
		public static bool isDebugBuild { get; set; }

		public static void Log(object _message) { Write("", _message); }
		public static void LogError(object _message) { Write("Error: ", _message); }

		public static void LogException(Exception _exception)
		{
			while (_exception is TargetInvocationException && _exception.InnerException != null)
				_exception = _exception.InnerException;
			string trace = _exception.StackTrace ?? "";
			int end = trace.IndexOf('\n');
			Write("Exception: ", _exception.GetType().Name + ": " + _exception.Message + " " + (end < 0 ? trace : trace.Substring(0, end)).Trim());
		}

		static void Write(string _prefix, object _message)
		{
			Console.Out.WriteLine(_prefix + (_message == null ? "Null" : _message.ToString()));
		}
	}
}
