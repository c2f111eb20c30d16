/*
 * Shows a reward panel that reveals gear one slot at a time and says how far the player is from
 * unlocking paid mode. Init keeps the reward dictionary and the callback, opens an enumerator over
 * the dictionary and starts a coroutine, then picks the hint text from the gap between needed and
 * earned points. The coroutine caches the slot children on its first run, hides every slot and
 * starts ShowNextGear. ShowNextGear records each entry on the player's persistent data and chains
 * itself through each slot's fly-in tween. OK stays disabled until every entry is handled, then
 * fades the panel out and calls the callback.
 */
using DarkTonic.MasterAudio;
using DG.Tweening;
using I2.Loc;
using GarneRa;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorvaTec.UI
{
    public class ShopGearReward : MonoBehaviour
    {
        /// <summary>
        /// Must hold children named gear_0 up to one below PanelSize, each with GearIcon,
        /// GearIconRarity_BG, GearIconRarityColor and Gear_Icon_counter children; they are found by
        /// name only on the first run of InitGearUIElements.
        /// </summary>
        public GameObject Gear;
        /// <summary>
        /// Sizes every slot array; ShopPanel also reads it to choose the small or big panel and to
        /// decide when draws are halved.
        /// </summary>
        public int PanelSize = 8;

        public Button OkButton;
        public TextMeshProUGUI FillUpInfo;

        /// <summary>
        /// Point each slot jumps to before it flies back to its cached layout position.
        /// </summary>
        private readonly Vector3 m_gearStartPosition = new Vector3(-540, -360, -1800);
        private GameObject[] m_gear;
        private Image[] m_gearIcons;
        private Image[] m_gearRarityFrames;
        private Image[] m_gearRarityColors;
        private TextMeshProUGUI[] m_gearCounters;
        /// <summary>
        /// Cached on the first run, so each fly-in ends where the slot sat at that time even after
        /// earlier tweens moved it.
        /// </summary>
        private Vector3[] m_originalPositions;
        /// <summary>
        /// Panel position cached on the first run; every shake completion snaps the panel back to
        /// it.
        /// </summary>
        private Vector3 m_restPosition;
        /// <summary>
        /// Filled in slot order, so index i matches slot gear_i for tooltip lookups; entries beyond
        /// the slot count are never added.
        /// </summary>
        private List<GearData> m_gearList;

        /// <summary>
        /// Counts dictionary entries handled so far and doubles as the slot index for the next
        /// shown entry.
        /// </summary>
        private int m_currentGearCount;
        private GearData m_currentGear;

        private Dictionary<GearData, int> m_rewardedGear;
        private Action m_completeCallback;

        /// <summary>
        /// Kept as a field because the enumerator is a struct: MoveNext on the field advances it in
        /// place, while a local copy would lose its progress between tween callbacks.
        /// </summary>
        private Dictionary<GearData, int>.Enumerator m_enumerator;

        /// <summary>
        /// The dictionary is read entry by entry over several frames; ShopPanel passes its own
        /// tally and clears it only in the completion callback, after every entry has been
        /// enumerated.
        /// </summary>
        public void Init(Dictionary<GearData, int> _rewardedGear, int _shopItem, Action _completeCallback)
        {
            m_completeCallback = _completeCallback;

            m_rewardedGear = _rewardedGear;
            m_currentGearCount = 0;

            m_enumerator = m_rewardedGear.GetEnumerator();

            StartCoroutine(InitGearUIElements());

            // Gap between the points paid mode needs and the points the player has; zero or less
            // hides the hint for every shop item.
            int neededPoints = (int)GachaManager.NeededPointsForPaidMode - (int)Game.Instance.Player.PersistentData.PointsForPaidMode;

            if (neededPoints <= 0)
            {
                FillUpInfo.gameObject.SetActive(false);
                return;
            }

            // Rounded up, so the ads cover the rest, e.g. 100 needed at 30 per ad gives 4 ads.
            int adCount = (neededPoints + (int)GachaManager.PointsForWatchingAd - 1) / (int)GachaManager.PointsForWatchingAd;

            // Splits the need into whole packages plus ads for the rest, e.g. 250 needed, 100 per
            // package, 30 per ad gives 2 packages and 50 left, which is 2 ads.
            int commanderCount = neededPoints / (int)GachaManager.PointsForCommanderPackage;
            int remainingPointsCommanders = neededPoints - commanderCount * (int)GachaManager.PointsForCommanderPackage;
            int adCountCommanders = (remainingPointsCommanders + (int)GachaManager.PointsForWatchingAd - 1) / (int)GachaManager.PointsForWatchingAd;

            // Same split using the lieutenants package size, used only when no whole commander
            // package fits.
            int lieutCount = neededPoints / (int)GachaManager.PointsForLieutenantsPackage;
            int remainingPointsLieutenants = neededPoints - lieutCount * (int)GachaManager.PointsForLieutenantsPackage;
            int adCountLieutenants = (remainingPointsLieutenants + (int)GachaManager.PointsForWatchingAd - 1) / (int)GachaManager.PointsForWatchingAd;

            switch (_shopItem)
            {
                // Basic gear never shows the hint, even while points are still needed.
                case ShopPanel.SHOP_ITEM_BASIC_GEAR:
                    FillUpInfo.gameObject.SetActive(false);
                    break;
                case ShopPanel.SHOP_ITEM_LIEUTENANTS_GEAR:
                case ShopPanel.SHOP_ITEM_COMMANDERS_GEAR:
                    FillUpInfo.gameObject.SetActive(true);
                    // Prefers the commander hint, then lieutenants, then ads alone, e.g. with a
                    // need of 80, packages of 100 and 50 and 30 per ad, no commander package fits,
                    // so the text names 1 lieutenants package and 1 ad for the 30 left.
                    if (commanderCount > 0)
                    {
                        FillUpInfo.text = string.Format(ScriptLocalization.Get(m_commanderText), commanderCount, adCountCommanders);
                    }
                    else if (lieutCount > 0)
                    {
                        FillUpInfo.text = string.Format(ScriptLocalization.Get(m_lieutentantsText), lieutCount, adCountLieutenants);
                    }
                    else
                    {
                        FillUpInfo.text = string.Format(ScriptLocalization.Get(m_adsText), adCount);
                    }
                    break;
                // Ad rewards show only the ad count and ignore packages.
                case ShopPanel.SHOP_ITEM_ADVERTISEMENT_GEAR:
                    FillUpInfo.gameObject.SetActive(true);
                    FillUpInfo.text = string.Format(ScriptLocalization.Get(m_adsText), adCount);
                    break;
            }
        }

        /// <summary>
        /// _id is the slot index as text and is parsed with int.Parse, so a non-numeric id throws;
        /// the tooltip shows only while that slot's toggle is on, using the entry at the same index
        /// in m_gearList.
        /// </summary>
        public void OnGearInfo(string _id)
        {
            int gearIndex = int.Parse(_id);

            if (!m_gear[gearIndex].GetComponent<Toggle>().isOn)
            {
                return;
            }

            GameObject info = m_gear[gearIndex];

            GameUI.Instance.PlanetSelectionPanel.GearCardToolTip.Show(m_gearList[gearIndex], info.transform.position);
        }

        /// <summary>
        /// Fades out over 0.25 seconds before OnClosing runs.
        /// </summary>
        public void OnOkButton()
        {
            GetComponent<CanvasGroup>().DOFade(0, 0.25f).OnComplete(OnClosing);
        }

        /// <summary>
        /// Hides the shared tooltip first so it does not stay over the next screen; the callback
        /// runs last, after this panel is inactive.
        /// </summary>
        private void OnClosing()
        {
            GearCardToolTip tooltip = GameUI.Instance.PlanetSelectionPanel.GearCardToolTip;
            if (tooltip)
            {
                tooltip.gameObject.SetActive(false);
            }

            gameObject.SetActive(false);

            if (m_completeCallback != null)
            {
                m_completeCallback();
            }
        }

        private IEnumerator InitGearUIElements()
        {
            yield return new WaitForEndOfFrame();

            // Built only once; later Init calls on the same panel reuse the lookups and cached
            // positions.
            if (m_gear == null)
            {
                m_gear = new GameObject[PanelSize];
                m_gearIcons = new Image[PanelSize];
                m_gearRarityFrames = new Image[PanelSize];
                m_gearRarityColors = new Image[PanelSize];
                m_gearCounters = new TextMeshProUGUI[PanelSize];
                m_originalPositions = new Vector3[PanelSize];

                m_gearList = new List<GearData>();

                for (int i = 0; i < PanelSize; i++)
                {
                    m_gear[i] = Gear.transform.Find("gear_" + i).gameObject;
                    m_gearIcons[i] = m_gear[i].transform.Find("GearIcon").GetComponent<Image>();
                    m_gearRarityFrames[i] = m_gear[i].transform.Find("GearIconRarity_BG").GetComponent<Image>();
                    m_gearRarityColors[i] = m_gear[i].transform.Find("GearIconRarityColor").GetComponent<Image>();
                    m_gearCounters[i] = m_gear[i].transform.Find("Gear_Icon_counter").GetComponent<TextMeshProUGUI>();

                    m_originalPositions[i] = m_gear[i].transform.localPosition;
                }
                m_restPosition = transform.localPosition;
            }

            // Emptied for each run so list indices line up with slot indices again.
            m_gearList.Clear();
            // Stays disabled until ShowNextGear reaches the end of the dictionary.
            OkButton.enabled = false;

            foreach (GameObject gearObject in m_gear)
            {
                gearObject.SetActive(false);
            }

            ShowNextGear();
        }

        private void ShowNextGear()
        {
            // End of the chain: every entry has been recorded, so the player may close the panel;
            // an empty dictionary ends here at once.
            if (m_currentGearCount >= m_rewardedGear.Count)
            {
                OkButton.enabled = true;
                return;
            }

            // The guard above keeps MoveNext within the dictionary, so Current is valid here.
            m_enumerator.MoveNext();
            m_currentGear = m_enumerator.Current.Key;

            // Records one reward per unit of count, e.g. an entry of 3 calls AddGearsRewarded
            // three times.
            for (int k = 0; k < m_enumerator.Current.Value; k++)
            {
                Game.Instance.Player.PersistentData.AddGearsRewarded(m_currentGear.Id);
            }

            // Entries past the last slot are recorded above but not shown, and the call recurses
            // at once, e.g. 10 entries on 8 slots record entries 9 and 10 in the same frame and
            // then enable OK.
            if (m_currentGearCount >= m_gearRarityFrames.Length)
            {
                m_currentGearCount++;
                ShowNextGear();
                return;
            }

            // Sprites are fetched by names built from the rarity and the icon name.
            m_gearRarityFrames[m_currentGearCount].sprite = SpriteManager.Instance.GetSprite("Gear_Icon_" + m_currentGear.Rarity);
            m_gearIcons[m_currentGearCount].sprite = SpriteManager.Instance.GetSprite("gear_object_" + m_currentGear.IconName);
            m_gearRarityColors[m_currentGearCount].sprite = SpriteManager.Instance.GetSprite("gear_object_" + m_currentGear.IconName + "_color");
            m_gearRarityColors[m_currentGearCount].color = GraphicManager.Instance.RarityColors[m_currentGear.Rarity];

            // Runs after the sprite swap so each image takes the size of its new sprite.
            m_gearIcons[m_currentGearCount].SetNativeSize();
            m_gearRarityFrames[m_currentGearCount].SetNativeSize();
            m_gearRarityColors[m_currentGearCount].SetNativeSize();

            m_gearList.Add(m_currentGear);
            m_gearCounters[m_currentGearCount].text = m_enumerator.Current.Value.ToString() + "x";

            m_gear[m_currentGearCount].SetActive(true);
            // The slot jumps to the start point and flies back over 0.25 seconds, and its
            // completion starts the next entry, so reveals run one after another.
            m_gear[m_currentGearCount].transform.localPosition = m_gearStartPosition;
            m_gear[m_currentGearCount].transform.DOLocalMove(m_originalPositions[m_currentGearCount], 0.25f).SetEase(Ease.OutBack).OnComplete(ShowNextGear);

            MasterAudio.PlaySoundAndForget("node_land_impact", 1f, null, 0.25f, null);
            // The shake starts after the fly-in time, as the slot lands. Shakes overlap and each
            // shakes around where the panel was when it started, so each ends at the rest position.
            transform.DOShakePosition(1, 25f, 25, 90, false).SetDelay(0.25f).OnComplete(() => transform.localPosition = m_restPosition);
            // Advanced before the tween completes, so the chained ShowNextGear works on the next
            // slot.
            m_currentGearCount++;
        }

        /// <summary>
        /// These strings go through ScriptLocalization.Get and the result through string.Format, so
        /// translations need the {0} and {1} placeholders for the counts to appear.
        /// </summary>
        private static string m_commanderText = "Get {0} Commanders Gear and watch {1} ads to unlock paid mode";
        private static string m_lieutentantsText = "Get {0} Lieutenants Gear and watch {1} ads to unlock paid mode";
        private static string m_adsText = "Watch {0} ads to unlock paid mode";
    }
}
