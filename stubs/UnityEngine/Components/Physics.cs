// Stands in for UnityEngine's colliders: they keep their shape values; nothing is simulated.
namespace UnityEngine
{
	public class Collider : Component
	{
	}

	public class SphereCollider : Collider
	{
		public float radius { get; set; } = 0.5f;
	}
}
