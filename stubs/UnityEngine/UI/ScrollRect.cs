// Stands in for UnityEngine.UI.ScrollRect: keeps its content, scroll position and velocity; it does no layout.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class ScrollRect : UIBehaviour
	{
		[SerializeField]
		private RectTransform m_content;

		public RectTransform content
		{
			get { return m_content; }
			set { m_content = value; }
		}

		public float horizontalNormalizedPosition { get; set; }

		public Vector2 velocity { get; set; }

		public void StopMovement()
		{
			velocity = Vector2.zero;
		}
	}
}
