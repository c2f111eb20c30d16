using UnityEngine;

namespace GarneRa.utility
{
	/// <summary>
	/// A ray prepared for Box.Intersect: the inverse direction and, per axis, Sign 1 when the
	/// direction is negative (0 otherwise), which picks the box corner met first.
	/// </summary>
	public class Ray
	{
		public Vector3 Pos;
		public Vector3 InvDir;
		public int[] Sign = new int[3];

		public Ray(Vector3 _pos, Vector3 _dir)
		{
			Pos = _pos;
			InvDir = new Vector3(1f / _dir.x, 1f / _dir.y, 1f / _dir.z);
			Sign[0] = InvDir.x < 0 ? 1 : 0;
			Sign[1] = InvDir.y < 0 ? 1 : 0;
			Sign[2] = InvDir.z < 0 ? 1 : 0;
		}
	}
}
