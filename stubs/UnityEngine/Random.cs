// Stand-in for Unity's UnityEngine.Random: a seedable random generator.
namespace UnityEngine
{
	public static class Random
	{
		static System.Random s_Random = new System.Random();

		public static void InitState(int _seed) { s_Random = new System.Random(_seed); }
		/// <summary>
		/// Unity's float Range can return max, but here it never does, since NextDouble stays below
		/// 1.
		/// </summary>
		public static float Range(float _min, float _max) { return _min + (_max - _min) * (float)s_Random.NextDouble(); }
		public static int Range(int _min, int _max) { return _max > _min ? s_Random.Next(_min, _max) : _min > _max ? _max + 1 + s_Random.Next(_min - _max) : _min; }
	}
}
