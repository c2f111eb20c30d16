// Stand-in for Unity's UnityEngine.QualitySettings: keeps the quality values set on it.
namespace UnityEngine
{
	public static class QualitySettings
	{
		public static int antiAliasing { get; set; }
	}
}
