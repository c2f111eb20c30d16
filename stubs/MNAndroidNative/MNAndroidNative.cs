// Stands in for the Android native dialogs plug-in (MNAndroidNative, also as CameraControllerPro.MNAndroidNative): a message box is logged.
using UnityEngine;

public static class MNAndroidNative
{
	public static void showMessage(string _title, string _message)
	{
		Debug.Log(_title + ": " + _message);
	}
}

namespace CameraControllerPro
{
	public static class MNAndroidNative
	{
		public static void showMessage(string _title, string _message)
		{
			Debug.Log(_title + ": " + _message);
		}
	}
}
