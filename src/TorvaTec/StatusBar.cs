/*
 * Shows a fading help and info panel. At Start it loads a semicolon-separated text resource into a
 * list of type, icon, header and text entries, then hides the panel. Callers choose the content
 * through the SetStatusBarType overloads: a gear card, stat percentages for a City node, or a
 * generic entry from the list. ToggleStatusBar then tweens a CanvasGroup alpha to show or hide the
 * panel. While a node is held, Update refreshes the booster and debuff rows once per second. When
 * a fade-out completes, the panel is deactivated and the node is released.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

using I2.Loc;

namespace TorvaTec
{
	public class StatusBar : MonoBehaviour
	{
        /// <summary>
        /// Order matters. ToggleStatusBar treats every value before GEAR_CARD as a connection help
        /// entry, and LoadStatusBarData casts the integer in the data file to this enum, so
        /// reordering it remaps the data rows.
        /// </summary>
        public enum StatusBarType { MAKE_CONNECTION, SUPPORT_CONNECTION, NEUTRAL_CONNECTION, ATTACK_CONNECTION, COUNTER_CONNECTION, CUT_CONNECTION1, CUT_CONNECTION2, INVALID_CONNECTION1, INVALID_CONNECTION2, GEAR_CARD, NODE_INFO, NONE };
        private struct StatusBarData
        {
            /// <summary>
            /// These are column indices into one split data line. For example, "3;icon;Header;Text"
            /// gives Type 3, which is ATTACK_CONNECTION.
            /// </summary>
            public const int TYPE_DATA          = 0;
            public const int ICON_DATA          = 1;
            public const int HEADER_DATA        = 2;
            public const int TEXT_DATA          = 3;

            public StatusBarType                Type;
            public Sprite                       Icon;
            public string                       Header;
            public string                       Text;
        }

        /// <summary>
        /// Seconds between booster and debuff refreshes in Update.
        /// </summary>
        public const float                      TEXT_TIMER_UPDATE               = 1f;
        /// <summary>
        /// From this star count on, show requests for the connection help entries are turned into
        /// hides during play.
        /// </summary>
        public const int                        STATUS_BAR_HELP_STARS_THRESHOLD = 6;

        public RectTransform                     StatusBarPanel;
        public Image                            StatusBarIcon;
        public TextMeshProUGUI                  StatusBarHeader;
        public TextMeshProUGUI                  StatusBarText;

        public GameObject                       StatusBarComplexText;
        public TextMeshProUGUI[]                StatusBarTextColumn;

        public TextMeshProUGUI                  DebuffText;
        public TextMeshProUGUI                  BoosterText;
        public GameObject                       BoosterDisplay;
        public Image                            BoosterFill;
        public Image                            BoosterIcon;

        public GameObject                       DebuffDisplay;
        public Image                            DebuffFill;
        public Image                            DebuffIcon;

        /// <summary>
        /// This list is filled once in Start. SetStatusBarType(_type) searches it linearly and uses
        /// the first matching entry.
        /// </summary>
        private List<StatusBarData>             m_statusDataList;

        /// <summary>
        /// This is non-null only while City node info is shown, and it is what makes Update keep
        /// refreshing.
        /// </summary>
        private Node                            m_node;
        private StatusBarType                   m_currentType;
        private float                           m_updateTextTimer;
        /// <summary>
        /// True while the fade-out tween is running, which lets a later show request interrupt it.
        /// </summary>
        private bool                            m_fadingOut;

        #region MONOBEHAVIOUR
        private void Start()
        {
            LoadStatusBarData();

            m_updateTextTimer = TEXT_TIMER_UPDATE;

            // The panel starts inactive and fully transparent, so the first show fades in from
            // zero.
            StatusBarPanel.gameObject.SetActive(false);
            StatusBarPanel.GetComponent<CanvasGroup>().alpha = 0f;
        }
		#endregion

		#region PUBLIC_METHODS

        public void ToggleStatusBar(bool _fadeIn)
        {
            if (Game.Instance.IsPlaying() == true)
            {
                if (Game.Instance.Player.PersistentData.NumStarsEarned >= STATUS_BAR_HELP_STARS_THRESHOLD)
                {
                    // For example, with 6 stars and the type ATTACK_CONNECTION, a show request is
                    // forced to a hide. GEAR_CARD and NODE_INFO are not affected.
                    if (m_currentType < StatusBarType.GEAR_CARD)
                    {
                        _fadeIn = false;
                    }
                }
            }

            // Already in the requested state, unless a fade-out is still running. Returning here
            // keeps a repeat call from restarting the tween.
            if (StatusBarPanel.gameObject.activeSelf == _fadeIn && !m_fadingOut)
            {
                return;
            }

            // Stops any running tween without completing it, so a fade-in and a fade-out never run
            // together and an interrupted fade-out does not deactivate the panel.
            StatusBarPanel.GetComponent<CanvasGroup>().DOKill();
            m_fadingOut = !_fadeIn;

            if (_fadeIn == false)
            {
                // The panel stays active until the alpha reaches 0, and FadeOutFinished then
                // deactivates it.
                StatusBarPanel.GetComponent<CanvasGroup>().DOFade(0f, 0.35f).OnComplete(FadeOutFinished);
            }
            else
            {
                StatusBarPanel.gameObject.SetActive(true);
                StatusBarPanel.GetComponent<CanvasGroup>().DOFade(1f, 0.25f);
            }
        }

        public void OnDestroy()
        {
            // Passing true completes the tween as it is killed, so it ends at its final value
            // instead of being left running.
            StatusBarPanel.GetComponent<CanvasGroup>().DOKill(true);
        }

        /// <summary>
        /// Only GEAR_CARD with non-null card data shows the card. The name is localized, but the
        /// description is shown as stored. Any other combination falls back to the list lookup.
        /// </summary>
        public void SetStatusBarType(StatusBarType _type, CardData _cardData)
        {
            if ((_cardData != null) && (_type == StatusBarType.GEAR_CARD))
            {
                m_currentType = _type;

                BoosterDisplay.SetActive(false);
                BoosterText.gameObject.SetActive(false);
                DebuffDisplay.SetActive(false);
                DebuffText.gameObject.SetActive(false);
                StatusBarText.gameObject.SetActive(true);
                StatusBarComplexText.SetActive(false);

                StatusBarHeader.text = ScriptLocalization.Get(_cardData.Name);
                StatusBarText.text = _cardData.Description;
                StatusBarIcon.sprite = GarneRa.SpriteManager.Instance.GetSprite(_cardData.IconName + "_icon");
            }
            else
            {
                SetStatusBarType(_type);
            }
        }

        public void SetStatusBarType(StatusBarType _type, Node _node)
        {
            // A null node or a type other than NODE_INFO goes to the generic lookup.
            if ((_node == null) || (_type != StatusBarType.NODE_INFO))
            {
                SetStatusBarType(_type);
                return;
            }

            // The check is for the exact type, so any other node type, including a subclass of
            // City, leaves both the current type and the panel contents unchanged.
            if (_node.GetType() != typeof(City))
            {
                return;
            }

            m_currentType = _type;

            StatusBarComplexText.SetActive(true);
            StatusBarText.gameObject.SetActive(false);

            NodeData standardNodeData = Game.Instance.Playfield.StandardNodeData;

            string col = "<color=white>";
            // Production and send speed use the inverted ratio, standard divided by node. For
            // example, a standard ProdSpeed of 2 and a node value of 1 give 200%. Attack, defense
            // and storage use node divided by standard.
            int prodSpeed = (int) Mathf.Round(standardNodeData.ProdSpeed / _node.Data.ProdSpeed * 100f);
            int attack = (int)Mathf.Round(_node.Data.Attack / standardNodeData.Attack * 100f);
            int defense = (int)Mathf.Round(_node.Data.Defense / standardNodeData.Defense * 100f);
            int speed = (int)Mathf.Round(standardNodeData.SendSpeed / _node.Data.SendSpeed * 100f);
            int storage = (int)Mathf.Round(_node.Data.Space / (float)standardNodeData.Space * 100f);
            // The maximum number of connections is shown as a raw count, not a percentage.
            int connection = _node.Data.MaxConnections;

            StatusBarHeader.text = ScriptLocalization.Get("Node Status");

            if (_node.Data.CardUpgrade != null)
            {
                StatusBarHeader.text += " (" + _node.Data.CardUpgrade.Name + " " + ScriptLocalization.Get("Upgrade") + ")";
            }

            // The six columns form label and value pairs. The first three rows are set here and
            // the next block appends a second line, giving a two-line grid, so the array needs at
            // least six entries.
            StatusBarTextColumn[0].text = col + ScriptLocalization.Get("Production") + ":\n";
            StatusBarTextColumn[1].text = GetColorTag(prodSpeed) + prodSpeed + "%\n";
            StatusBarTextColumn[2].text = col + ScriptLocalization.Get("Attack") + ":\n";
            StatusBarTextColumn[3].text = GetColorTag(attack) + attack + "%\n";
            StatusBarTextColumn[4].text = col + ScriptLocalization.Get("Defense") + ":\n";
            StatusBarTextColumn[5].text = GetColorTag(defense) + defense + "%\n";

            StatusBarTextColumn[0].text += col + ScriptLocalization.Get("Speed") + ":";
            StatusBarTextColumn[1].text += GetColorTag(speed) + speed + "%" ;
            StatusBarTextColumn[2].text += col + ScriptLocalization.Get("Storage") + ":";
            StatusBarTextColumn[3].text += GetColorTag(storage) + storage + "%";
            StatusBarTextColumn[4].text += col + ScriptLocalization.Get("Connections") + ":";
            // The color compares the maximum against 1 instead of 100. A maximum of 1 is blue,
            // more is green and 0 is orange.
            StatusBarTextColumn[5].text += GetColorTag(connection, 1) + _node.ConnectionHandler.Connections.Count + "/" + connection;

            if (_node.Data.CardUpgrade != null)
            {
                StatusBarIcon.sprite = GarneRa.SpriteManager.Instance.GetSprite(_node.Data.CardUpgrade.IconName + "_icon");
            }
            else
            {
                StatusBarIcon.sprite = GarneRa.SpriteManager.Instance.GetSprite("gear_icon");
            }

            // Storing the node starts the periodic refresh in Update.
            m_node = _node;

            // Fills the booster and debuff rows right away instead of waiting for the first timer
            // tick.
            UpdateBoosterDebuffTexts();
        }

        public void SetStatusBarType(StatusBarType _type)
        {
            // The type is set even when no entry matches. In that case the panel contents are left
            // as they were.
            m_currentType = _type;

            for (int i = 0; i < m_statusDataList.Count; ++i)
            {
                if(m_statusDataList[i].Type != _type)
                {
                   continue;
                }

                BoosterDisplay.SetActive(false);
                BoosterText.gameObject.SetActive(false);
                DebuffDisplay.SetActive(false);
                DebuffText.gameObject.SetActive(false);
                StatusBarText.gameObject.SetActive(true);
                StatusBarComplexText.SetActive(false);

                StatusBarIcon.sprite = m_statusDataList[i].Icon;
                StatusBarHeader.text = ScriptLocalization.Get(m_statusDataList[i].Header);
                StatusBarText.text = ScriptLocalization.Get(m_statusDataList[i].Text);
                break;
            }
        }
		#endregion

		#region PRIVATE_METHODS
        /// <summary>
        /// Runs from the fade-out tween's completion. Clearing the node stops the refresh, and
        /// resetting the flag lets the activeSelf check in ToggleStatusBar work again.
        /// </summary>
        private void FadeOutFinished()
        {
             StatusBarPanel.gameObject.SetActive(false);
             SetStatusBarType(StatusBarType.NONE);
             m_node = null;
             m_fadingOut = false;
        }

        /// <summary>
        /// The remaining duration is truncated to an int, so 7.8 becomes 7. The percentage flag
        /// comes from a '%' in the unlocalized description, and the replacement values are then
        /// formatted into the localized description.
        /// </summary>
        private string GetCardText(CardData _data, float _duration)
        {
            bool isPercentage = _data.OriginalDescription.Contains("%");
            object[] stringReplacements = CardData.GetStringReplacementList((int) _duration, _data.Modifiers, isPercentage);

            return string.Format(ScriptLocalization.Get(_data.OriginalDescription), stringReplacements);
        }

        private void Update()
        {
            if (m_node == null)
            {
                return;
            }

            // The timer is not reset when a node is set, so the first refresh can come sooner than
            // one full interval.
            m_updateTextTimer -= Time.deltaTime;

            if(m_updateTextTimer > 0f)
            {
                return;
            }

            UpdateBoosterDebuffTexts();
            m_updateTextTimer = TEXT_TIMER_UPDATE;
        }

        /// <summary>
        /// Both rows are hidden first, and each is turned back on only if its remaining duration is
        /// at least 1, so anything under a second disappears.
        /// </summary>
        private void UpdateBoosterDebuffTexts()
        {
            if (m_node == null)
            {
                return;
            }

            if (m_currentType != StatusBarType.NODE_INFO)
            {
                return;
            }

            BoosterText.gameObject.SetActive(false);
            DebuffText.gameObject.SetActive(false);

            BoosterDisplay.SetActive(false);
            DebuffDisplay.SetActive(false);

            if (m_node.Data.BoosterDuration >= 1f)
            {
                BoosterText.gameObject.SetActive(true);
                BoosterText.text = "<color=#72e76d>" + GetCardText(m_node.Data.CardBooster, m_node.Data.BoosterDuration);
                // The fill is the remaining time over the card's full duration, so 3 remaining out
                // of 12 gives 0.25.
                BoosterFill.fillAmount = m_node.Data.BoosterDuration / m_node.Data.CardBooster.Duration;
                BoosterIcon.sprite = GarneRa.SpriteManager.Instance.GetSprite(m_node.Data.CardBooster.IconName + "_icon");
                BoosterDisplay.SetActive(true);
            }

            if (m_node.Data.DebuffDuration >= 1f)
            {
                DebuffText.gameObject.SetActive(true);
                DebuffText.text = "<color=#cb6731>" + GetCardText(m_node.Data.CardDebuff, m_node.Data.DebuffDuration);
                DebuffFill.fillAmount = m_node.Data.DebuffDuration / m_node.Data.CardDebuff.Duration;
                DebuffIcon.sprite = GarneRa.SpriteManager.Instance.GetSprite(m_node.Data.CardDebuff.IconName + "_icon");
                DebuffDisplay.SetActive(true);
            }
        }

        /// <summary>
        /// Reads the Data/StatusBarData text resource line by line. Tabs are removed and each line
        /// is split on ';'.
        /// </summary>
        private void LoadStatusBarData()
        {
            m_statusDataList = new List<StatusBarData>(); 

            TextAsset textData = Resources.Load<TextAsset>("Data/StatusBarData");
            string[] lines = textData.text.Split('\n');

            foreach (string line in lines)
            {
                string[] split = line.Replace("\t", string.Empty).Split(';');

                // Skips lines with an empty first field, such as blank lines. Every other line
                // needs at least four fields and a numeric first field, or int.Parse and the
                // indexing fail.
                if(split[StatusBarData.TYPE_DATA] == string.Empty)
                {
                    continue;
                }

                // Trim removes a trailing '\r' left by Windows line endings, along with other edge
                // whitespace.
                StatusBarData data = new StatusBarData
                {
                    Type = (StatusBarType) int.Parse(split[StatusBarData.TYPE_DATA]),
                    Icon = GarneRa.SpriteManager.Instance.GetSprite(split[StatusBarData.ICON_DATA].Trim()),
                    Header = split[StatusBarData.HEADER_DATA].Trim(),
                    Text = split[StatusBarData.TEXT_DATA].Trim()
                };

                m_statusDataList.Add(data);
            }
        }
 
        /// <summary>
        /// A value equal to the standard gets blue, a higher one green and a lower one orange, the
        /// same orange as the debuff text. For example, 120 against 100 is green.
        /// </summary>
        public string GetColorTag(int _value, int _standard = 100)
        {
            if (_value == _standard)
            {
                return "<color=#3d7ab9>";
            }
            else if (_value > _standard)
            {
                return "<color=#69d364>";
            }
            else
            {
                return "<color=#cb6731>";
            }
        }
        #endregion
    }
}
