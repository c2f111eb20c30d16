// Stand-in for Unity's UnityEngine.SystemInfo and DeviceType: a handheld device.
namespace UnityEngine
{
	public enum DeviceType { Handheld = 1, Desktop = 3 }

	public static class SystemInfo
	{
		public static DeviceType deviceType { get { return DeviceType.Handheld; } }
	}
}
