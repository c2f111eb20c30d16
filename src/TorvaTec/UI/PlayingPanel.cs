using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TorvaTec;
using DarkTonic.MasterAudio;

namespace TorvaTec.UI
{
    /// <summary>
    /// In-play HUD: the gear panel for the player's hand side, up to MAX_ACTIVE_CARDS card slots,
    /// floating AI-card animations, and pooled info bars.
    /// </summary>
    public class PlayingPanel : MonoBehaviour
    {
        /// <summary>
        /// The max active cards.
        /// </summary>
        public const int MAX_ACTIVE_CARDS = 3;

        /// <summary>
        /// The card info panels. The cards have up to 2 info panels.
        /// </summary>
        public InfoBar[] CardInfoPanels;

        public GearPlayingPanel GearPanelLeftHanded;
        public GearPlayingPanel GearPanelRightHanded;

        public GameObject LeftHanded;
        public GameObject RightHanded;

        public GameObject CardsList;

        public DragHandler[] AiCards;
        /// <summary>
        /// Gets the current gear panel.
        /// </summary>
        /// <value>The current gear panel.</value>
        public GearPlayingPanel CurrentGearPanel { get; private set; }

        /// <summary>
        /// Gets or sets the used card handler.
        /// </summary>
        /// <value>The used card handler.</value>
        private PlayCardHandler m_usedCardHandler;

        /// <summary>
        /// Gets or sets the next card.
        /// </summary>
        /// <value>The next card.</value>
        private CardData m_nextCard;

        /// <summary>
        /// Gets or sets the num cards.
        /// </summary>
        /// <value>The num cards.</value>
        private int m_numCards;

        /// <summary>
        /// Gets a value indicating whether this <see cref="TorvaTec.UI.PlayingPanel"/> was paused.
        /// </summary>
        /// <value><c>true</c> if was paused; otherwise, <c>false</c>.</value>
        public bool WasPaused
        {
            get;
            set;
        }

        /// <summary>
        /// Toggles the pause.
        /// </summary>
        public void TogglePause()
        {
            if (Playfield.GAMESTATUS_PLAYING != Game.Instance.Playfield.GameStatus)
                return;
            MasterAudio.PlaySoundAndForget("ui_button");
            // Marks that the panel is re-entered from pause, so OnEnable skips the card appear
            // animation.
            WasPaused = true;
            Game.Instance.GameFsm.SetState(Game.STATE_PAUSED);
        }

        /// <summary>
        /// Inits the card list.
        /// </summary>
        /// <param name="_gear">Gear.</param>
        /// <param name="_cardList">Card list.</param>
        /// <param name="_numCards">Number cards.</param>
        /// <param name="_numGearCards">Number gear cards.</param>
        /// <param name="_animate">If set to <c>true</c>, animate.</param>
        public void InitCardList(GearData _gear, List<CardData> _cardList, int _numCards, int _numGearCards, bool _animate)
        {
            m_numCards = _numCards;

            // Is the player right or left handed?
            bool leftHanded = (bool)Game.Instance.Player.PersistentData.LeftHanded;
            GearPanelRightHanded.gameObject.SetActive(!leftHanded && m_numCards > 0);
            GearPanelLeftHanded.gameObject.SetActive(leftHanded && m_numCards > 0);

            // Both panels exist in the scene. Every later call goes through CurrentGearPanel, so
            // this must be set before the null-list return.
            CurrentGearPanel = leftHanded ? GearPanelLeftHanded : GearPanelRightHanded;

            if (null == _cardList)
                return;

            // Init the ui
            CurrentGearPanel.GearFrame.sprite = GarneRa.SpriteManager.Instance.GetSprite("Gear_Icon_" + _gear.Rarity);
            CurrentGearPanel.GearIcon.sprite = GarneRa.SpriteManager.Instance.GetSprite("gear_object_" + _gear.IconName);
            CurrentGearPanel.GearIconRarity.sprite = GarneRa.SpriteManager.Instance.GetSprite("gear_object_" + _gear.IconName + "_color");
            CurrentGearPanel.GearIconRarity.color = GraphicManager.Instance.RarityColors[_gear.Rarity];

            // Cap the slots at 3. Extra cards in the list are not shown here.
            int numActiveCards = (_cardList.Count < MAX_ACTIVE_CARDS) ? _cardList.Count : MAX_ACTIVE_CARDS;

            // Set the card icon
            for (int i = 0; i < MAX_ACTIVE_CARDS; ++i)
            {
                PlayCardHandler playCardHandler = CurrentGearPanel.PlayCardHandlerList[i];
                playCardHandler.gameObject.SetActive(false);
            }

            for (int i = 0; i < numActiveCards; ++i)
            {
                PlayCardHandler playCardHandler = CurrentGearPanel.PlayCardHandlerList[i];
                playCardHandler.SetNextCard(_cardList[i], true);
                playCardHandler.gameObject.SetActive(true);
                if (_animate)
                {
                    playCardHandler.GetComponent<DragHandler>().Appear(i);
                }
            }

            UpdateGearCardCount(_numCards, _numGearCards);

            UpdateCoolDownOverlays();
        }

        /// <summary>
        /// Updates the card list.
        /// </summary>
        /// <param name="_cardHandler">Card handler.</param>
        /// <param name="_nextCard">Next card.</param>
        /// <param name="_numCards">Number cards.</param>
        /// <param name="_numGearCards">Number gear cards.</param>
        public void UpdateCardList(PlayCardHandler _cardHandler, CardData _nextCard, int _numCards, int _numGearCards)
        {
            UpdateGearCardCount(_numCards, _numGearCards);
            // The played card is cleared at once, so it can't be played again while it fades out.
            _cardHandler.SetNextCard(null);

            // Update the card used animation and then invoke; each slot spawns its own next card.
            _cardHandler.GetComponent<DragHandler>().PlayUseAnimation(delegate
            {
                m_usedCardHandler = _cardHandler;
                m_nextCard = _nextCard;
                OnSpawnNewCard();
            });
            UpdateCoolDownOverlays();
        }

        /// <summary>
        /// Raises the application pause event.
        /// </summary>
        public void OnApplicationPause()
        {
            if( Game.Instance.GameFsm.GetState() == Game.STATE_PLAYING )
            {
                // Don't open the pause state over an open dialog.
                if (!GameUI.Instance.DialogPanel.gameObject.activeSelf)
                {
                    TogglePause();
                }
            }
        }


        public void UseAiCard(Vector3 _position, CardData _data)
        {
            DragHandler handler = GetFreeAiCard();
            if (handler == null)
                return;
            handler.GetComponent<PlayCardHandler>().SetNextCard(_data);
            Vector2 viewPoint = Camera.main.WorldToViewportPoint(_position);
            // Anchoring both corners to the viewport point pins the card over the world position,
            // whatever the screen size.
            handler.rectTransform().anchorMin = viewPoint;
            handler.rectTransform().anchorMax = viewPoint;
            handler.GetComponent<CanvasGroup>().alpha = 1.0f;
            handler.gameObject.SetActive(true);
            // The slot is freed again by deactivating it once the animation ends.
            handler.PlayUseAnimation( delegate { handler.gameObject.SetActive(false); });
        }

        /// <summary>
        /// Shows the card info.
        /// </summary>
        /// <param name="_position">Position.</param>
        /// <param name="_cardData">Card data.</param>
        /// <param name="_playerId">Player identifier.</param>
        public void ShowCardInfo(Vector3 _position, CardData _cardData, int _playerId)
        {
            InfoBar panel = GetFreeCardInfoPanel();
            if (null == panel)
                return;

            panel.Show(_position, _cardData, _playerId);
        }

        /// <summary>
        /// Updates the cool down overlays.
        /// </summary>
        private void UpdateCoolDownOverlays()
        {
            // Iterates over overlays, so PlayCardHandlerList needs at least as many entries.
            for (int i = 0; i < CurrentGearPanel.CoolDownOverlayList.Length; ++i)
            {
                CardData data = CurrentGearPanel.PlayCardHandlerList[i].CardData;
                if (data != null)
                {
                    CurrentGearPanel.CoolDownOverlayList[i].Init(data.GetCardFrame("cooldownOverlays"));
                }
            }
        }

        /// <summary>
        /// Gets the free card info panel.
        /// </summary>
        /// <returns>The free card info panel.</returns>
        private InfoBar GetFreeCardInfoPanel()
        {
            // A panel counts as free when it is inactive, so Show is expected to activate it. It
            // returns null when all are busy, and the info is then dropped.
            for (int i = 0; i < CardInfoPanels.Length; ++i)
            {
                if (false == CardInfoPanels[i].gameObject.activeSelf)
                    return CardInfoPanels[i];
            }

            return null;
        }

        private DragHandler GetFreeAiCard()
        {
            foreach(var ai in AiCards )
            {
                if (!ai.gameObject.activeSelf)
                    return ai;
            }

            return null;
        }

        private void OnEnable()
        {
            bool leftHanded = (bool)Game.Instance.Player.PersistentData.LeftHanded;
            LeftHanded.SetActive(leftHanded);
            RightHanded.SetActive(!leftHanded);
            
            var player = Game.Instance.Player;
            
            if (player.CurrentGear != null) {
                // The count shown is the cards in hand plus the rest of the deck, compared against
                // the gear's total card count.
                InitCardList(player.CurrentGear, player.ActiveCards, player.ActiveCards.Count + player.CurrentCards.Count, player.CurrentGear.Gear.Count, !WasPaused);
            }
            else {
                InitCardList(null, null, 0, 0, false);
            }
            // Reset after use so the next normal enable animates again.
            WasPaused = false;
            // Init ref to statusBar
            PlayCardHandler.StatusBar = GetComponent<StatusBar>();

			bool isTestLevel = Game.Instance.GameFsm.GetState() == Game.STATE_TEST_LEVEL;
            bool isTestWithBooster = false;
            if(GameUI.Instance.LevelEditorPanel)
            {
                isTestWithBooster = GameUI.Instance.LevelEditorPanel.GetComponent<LevelEditor>().TestWithBooster;
            }
            // The card list appears only when testing a level from the editor with boosters
            // enabled.
            CardsList.SetActive(isTestLevel && isTestWithBooster);
        }

        /// <summary>
        /// Awake this instance.
        /// </summary>
        private void Awake()
        {
            WasPaused = false;
            foreach (DragHandler aiCard in AiCards) aiCard.gameObject.SetActive(false);
        }

        /// <summary>
        /// Raises the spawn new card event.
        /// </summary>
        private void OnSpawnNewCard()
        {
            m_usedCardHandler.SetNextCard(m_nextCard, true);

            // With the deck empty, hide the slot instead of showing a blank card.
            if (null == m_nextCard)
            {
                m_usedCardHandler.gameObject.SetActive(false);
                return;
            }

            m_usedCardHandler.GetComponent<DragHandler>().Appear(0);
            UpdateCoolDownOverlays();
        }

        /// <summary>
        /// Updates the gear card count.
        /// </summary>
        /// <param name="_count">Count.</param>
        /// <param name="_numGearCards">Number gear cards.</param>
        private void UpdateGearCardCount(int _count, int _numGearCards)
        {
            CurrentGearPanel.CardCount.text = _count + "/" + _numGearCards;
        }
    }
}
