using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TorvaTec;

namespace TorvaTec.UI
{
    /// <summary>
    /// A gear card slot. While held, it shows the card tooltip and, during play, highlights where
    /// the card applies.
    /// </summary>
    public class PlayCardHandler : MonoBehaviour, IPointerUpHandler, IPointerDownHandler
    {
        /// <summary>
        /// The icon
        /// </summary>
        public Image CardIcon;

        /// <summary>
        /// The rarity frame
        /// </summary>
        public Image RarityFrame;
        /// <summary>
        /// Gets the card data.
        /// </summary>
        /// <value>The card data.</value>
        public CardData CardData { get; private set; }

        /// <summary>
        /// Sets the next card.
        /// </summary>
        /// <param name="_nextCard">Next card.</param>
        public void SetNextCard(CardData _nextCard, bool _useNativeSize = false)
        {
            // Stored before the null check, so a null card clears CardData while the old sprites
            // stay visible.
            CardData = _nextCard;

            if (_nextCard == null)
                return;

            CardIcon.sprite = GarneRa.SpriteManager.Instance.GetSprite(_nextCard.IconName + "_icon");
            RarityFrame.sprite = _nextCard.GetCardFrame("cardBG");
            RarityFrame.material = _nextCard.GetCardMaterial();

            if (_useNativeSize)
            {
                RarityFrame.SetNativeSize();
                CardIcon.SetNativeSize();
            }

            // Sizes the icon to its sprite's pixel rect even when native size wasn't requested.
            CardIcon.rectTransform.sizeDelta = new Vector2(CardIcon.sprite.rect.width, CardIcon.sprite.rect.height);
        }

        /// <summary>
        /// Gets or sets the status bar.
        /// </summary>
        /// <value>The status bar.</value>
        public static StatusBar StatusBar { get; set; }

        /// <summary>
        /// Raises the pointer down event.
        /// </summary>
        /// <param name="_eventData">Event data.</param>
        public void OnPointerDown(PointerEventData _eventData)
        {
            // Show info panel
            StatusBar tooltip = StatusBar.GetComponent<StatusBar>();
            tooltip.SetStatusBarType(StatusBar.StatusBarType.GEAR_CARD, CardData);
            tooltip.ToggleStatusBar(true);
            if (Game.Instance.IsPlaying())
            {
                Game.Instance.Player.ShowSelectionForCards(CardData);
            }
        }

        /// <summary>
        /// Raises the pointer up event.
        /// </summary>
        /// <param name="_eventData">Event data.</param>
        public void OnPointerUp(PointerEventData _eventData)
        {
            // Hide info panel
            StatusBar tooltip = StatusBar.GetComponent<StatusBar>();
            tooltip.ToggleStatusBar(false);
            if (Game.Instance.IsPlaying())
            {
                Game.Instance.Player.HideSelectionForCards();
            }
        }
    }
}
