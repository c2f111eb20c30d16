// Stands in for UnityEngine.CanvasGroup: keeps alpha and interactable.
namespace UnityEngine
{
	public sealed class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1f;

		public bool interactable { get; set; } = true;
	}
}
