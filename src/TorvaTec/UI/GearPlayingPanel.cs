using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorvaTec.UI
{
	/// <summary>
	/// The gear in play: its icons, the card slots with their cool down overlays and the count of
	/// cards left.
	/// </summary>
	public class GearPlayingPanel : MonoBehaviour
	{
		public Image GearFrame;
		public Image GearIcon;
		public Image GearIconRarity;
		public PlayCardHandler[] PlayCardHandlerList = new PlayCardHandler[PlayingPanel.MAX_ACTIVE_CARDS];
		public CoolDownOverlay[] CoolDownOverlayList = new CoolDownOverlay[PlayingPanel.MAX_ACTIVE_CARDS];
		public TextMeshProUGUI CardCount;
	}
}
