// Stand-in for Unity's UnityEngine.SystemInfo and DeviceType: a handheld device.
namespace UnityEngine
{
	public enum DeviceType { Unknown, Handheld, Console, Desktop }

	public static class SystemInfo
	{
		public static DeviceType deviceType { get { return DeviceType.Handheld; } }
	}
}
