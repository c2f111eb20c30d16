// Stands in for UnityEngine.UI.ScrollRect: keeps its content and scroll position; it does no layout or scrolling.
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
		}

		public float horizontalNormalizedPosition { get; set; }

		public void StopMovement()
		{
		}
	}
}
