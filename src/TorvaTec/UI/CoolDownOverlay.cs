using UnityEngine;
using UnityEngine.UI;

namespace TorvaTec.UI
{
	/// <summary>
	/// The overlay over a card slot, framed to match the card in it.
	/// </summary>
	public class CoolDownOverlay : MonoBehaviour
	{
		public Image Overlay;

		public void Init(Sprite _frame)
		{
			Overlay.sprite = _frame;
		}
	}
}
