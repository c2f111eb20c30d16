/*
 * Sells gear draws from the paid gacha pool for soft currency and reveals what they drew. A buy
 * click checks the paid-mode points, charges the price, queues draws in the player's persistent
 * data, then opens every queued draw at once. The drawn gear is tallied per item into a shared
 * dictionary and topped up to a guaranteed rarity for the larger packs. That dictionary is handed
 * to a small or big reward panel, whose completion callback clears it, fades the shop back in and
 * saves. The reward panels are created on the first OnEnable, and the bottom navigation is looked
 * up in Start.
 */
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

namespace TorvaTec.UI
{
    using System.Collections.Generic;
    using GarneRa.utility;
    using DarkTonic.MasterAudio;
    using UnityEngine;

    public class ShopPanelPaid : MonoBehaviour
    {
        /// <summary>
        /// These values are parsed from the buy button's string argument and also index BuyButtons
        /// and Prices.
        /// </summary>
        public const int SHOP_ITEM_BASIC_GEAR = 0;
        public const int SHOP_ITEM_LIEUTENANTS_GEAR = 1;
        public const int SHOP_ITEM_COMMANDERS_GEAR = 2;
        public const int SHOP_ITEM_ADVERTISEMENT_GEAR = 3;

        /// <summary>
        /// Indexed by the shop item constants, so both arrays need at least entries 0 to 2.
        /// </summary>
        public Button[] BuyButtons;
        public GameObject Root;
        public TextMeshProUGUI SoftCurrency;
        public TextMeshProUGUI[] Prices;

        /// <summary>
        /// Stays null until Start, which Unity runs after the first OnEnable.
        /// </summary>
        private BottomNavigation m_bottomNavigation;

        private ShopGearReward m_showGearRewardSmall;
        private ShopGearReward m_showGearRewardBig;

        /// <summary>
        /// Maps each drawn gear to how many copies were drawn. It is filled while opening draws,
        /// read by the reward panel, and cleared on enable and after the reveal.
        /// </summary>
        private Dictionary<GearData, int> m_rewardedGearList;

        /// <summary>
        /// Handed to the bottom navigation in Start and again on every later enable.
        /// </summary>
        private readonly System.Action[] m_buttonMethodsToInit = { Button_Back };

        /// <summary>
        /// Anchored position given to both reward panels when they are created.
        /// </summary>
        private readonly Vector3 m_rewardPanelPosition = new Vector3(150, 0, 0);
        private readonly Vector3 m_bottomNavigationPosition = new Vector3(600, -100, 0);

        /// <summary>
        /// Scratch list for CheckForGuaranteedRarities, cleared before and after each use.
        /// </summary>
        private readonly List<GearData> m_removeList = new List<GearData>(4);

        /// <summary>
        /// Set when a reward panel is opened and reset to null each time the shop is enabled.
        /// </summary>
        public ShopGearReward CurrentGearReward { get; private set; }

        /// <summary>
        /// Returns to the previous state machine state. When that state is the developer
        /// transmission, it goes to planet selection instead.
        /// </summary>
        public static void Button_Back()
        {
            MasterAudio.PlaySoundAndForget("ui_button_back");

            if (Game.Instance.GameFsm.GetLastState() != Game.STATE_DEVELOPER_TRANSMISSION)
            {
                Game.Instance.GameFsm.SetState(Game.Instance.GameFsm.GetLastState());
            }
            else
            {
                Game.Instance.GameFsm.SetState(Game.STATE_PLANET_SELECTION);
            }
        }

        /// <summary>
        /// Awake runs before OnEnable, so the dictionary exists when OnEnable clears it.
        /// </summary>
        private void Awake()
        {
            m_rewardedGearList = new Dictionary<GearData, int>(4);
        }

        /// <summary>
        /// On the first enable this runs after OnEnable, so the navigation setup that OnEnable
        /// skips happens here.
        /// </summary>
        private void Start()
        {
            m_bottomNavigation = GetComponentInChildren<BottomNavigation>();
            m_bottomNavigation.InitButtons(m_buttonMethodsToInit);
            m_bottomNavigation.transform.localPosition = m_bottomNavigationPosition;
            m_bottomNavigation.ShowButtons();
        }

        /// <summary>
        /// Throws ApplicationException when the paid-mode points are below the threshold. If the
        /// player cannot afford the chosen item, it returns before anything is charged or drawn.
        /// </summary>
        public void OnBuyGearWithSoftCurrency(string _button)
        {
            if (Game.Instance.Player.PersistentData.PointsForPaidMode < GachaManager.NeededPointsForPaidMode)
            {
                throw new System.ApplicationException("only cheaters can cause this!");
            }

            MasterAudio.PlaySoundAndForget("ui_button");

            // int.Parse throws if the button's string is not an integer.
            int shopItem = int.Parse(_button);

            switch (shopItem)
            {
                case SHOP_ITEM_BASIC_GEAR:

                    if (Game.Instance.Player.PersistentData.SoftCurrency < GachaManager.BasicGearPrice)
                    {
                        return;
                    }
                    Game.Instance.Player.PersistentData.SoftCurrency -= GachaManager.BasicGearPrice;
                    // This label is set again by UpdateCurrencyText after the switch.
                    SoftCurrency.text = Game.Instance.Player.PersistentData.SoftCurrency.ToString();
                    Game.Instance.Player.PersistentData.AddGachaDraws(GachaManager.POOL_PAID, GachaManager.BasicGearGachas);
                    break;
                case SHOP_ITEM_LIEUTENANTS_GEAR:
                    if (Game.Instance.Player.PersistentData.SoftCurrency < GachaManager.LieutenantsGearPricePaid)
                    {
                        return;
                    }
                    Game.Instance.Player.PersistentData.AddGachaDraws(GachaManager.POOL_PAID, GachaManager.LieutenantsGearGachas);
                    Game.Instance.Player.PersistentData.SoftCurrency -= GachaManager.LieutenantsGearPricePaid;
                    break;
                case SHOP_ITEM_COMMANDERS_GEAR:
                    if (Game.Instance.Player.PersistentData.SoftCurrency < GachaManager.CommandersGearPricePaid)
                    {
                        return;
                    }
                    Game.Instance.Player.PersistentData.AddGachaDraws(GachaManager.POOL_PAID, GachaManager.CommandersGearGachas);
                    Game.Instance.Player.PersistentData.SoftCurrency -= GachaManager.CommandersGearPricePaid;
                    break;
            }

            // A value outside 0 to 2 matches no case, but any draws already queued are still
            // opened.
            UpdateBuyButtons();
            UpdateCurrencyText();
            OpenGachaDraws(shopItem);
        }

        /// <summary>
        /// Consumes every queued draw in the persistent data, whichever purchase queued it, before
        /// showing the result.
        /// </summary>
        private void OpenGachaDraws(int _shopItem)
        {
            if (Game.Instance.Player.PersistentData.PointsForPaidMode < GachaManager.NeededPointsForPaidMode)
            {
                throw new System.ApplicationException("only cheaters can cause this!");
            }

            // Indexed by gear.Rarity, so each rarity must be below CardData.NUM_RARITIES.
            int[] rarityCounts = new int[CardData.NUM_RARITIES];

            for (int i = 0; i < rarityCounts.Length; ++i)
            {
                rarityCounts[i] = 0;
            }

            // 1) draw gachas
            foreach (var entry in Game.Instance.Player.PersistentData.GachaDraws)
            {
                // Keys below 6 are drawn with pool 0 and the soft currency gacha value. Other keys
                // are drawn from their own pool with a value of 0.
                int type = entry.Key;

                for (int j = 0; j < entry.Value; ++j)
                {
                    GearData gear = (type < 6)
                        ? GachaManager.Instance.DrawGacha(0, GachaManager.SoftcurrencyGachaValue)
                        : GachaManager.Instance.DrawGacha(type, 0);

                    // Identical gear is merged into one entry with a count, so the dictionary's
                    // size counts distinct items, not draws.
                    if (m_rewardedGearList.ContainsKey(gear))
                    {
                        m_rewardedGearList[gear] += 1;
                    }
                    else
                    {
                        m_rewardedGearList.Add(gear, 1);
                    }

                    rarityCounts[gear.Rarity] += 1;
                }
            }

            // 2) remove all draws
            Game.Instance.Player.PersistentData.RemoveAllGachaDraws();

            // 3) check guaranteed rarities
            CheckForGuaranteedRarities(_shopItem, rarityCounts);

            // 4) ui stuff -> first fade out, then open ui slot machine
            Root.GetComponent<CanvasGroup>().DOFade(0f, 0.5f);

            // Null before Start has run.
            if (m_bottomNavigation)
            {
                m_bottomNavigation.HideButtons();
            }

            // The panel is chosen by the number of distinct items. For example, with a PanelSize
            // of 6, six distinct items go to the small panel and seven go to the big one.
            if (m_rewardedGearList.Count <= m_showGearRewardSmall.PanelSize)
            {
                m_showGearRewardSmall.GetComponent<CanvasGroup>().DOFade(1f, 0.25f);
                m_showGearRewardSmall.gameObject.SetActive(true);
                // OnOpeningGachasDone is the callback that finishes the purchase once the reveal
                // ends.
                m_showGearRewardSmall.Init(m_rewardedGearList, _shopItem, OnOpeningGachasDone);
                CurrentGearReward = m_showGearRewardSmall;
            }
            else
            {
                m_showGearRewardBig.GetComponent<CanvasGroup>().DOFade(1f, 0.25f);
                m_showGearRewardBig.gameObject.SetActive(true);
                m_showGearRewardBig.Init(m_rewardedGearList, _shopItem, OnOpeningGachasDone);
                CurrentGearReward = m_showGearRewardBig;
            }
        }

        /// <summary>
        /// Saving happens only here, after the reveal. The draws were already removed from the
        /// persistent data when they were opened.
        /// </summary>
        private void OnOpeningGachasDone()
        {
            m_rewardedGearList.Clear();

            Root.GetComponent<CanvasGroup>().DOFade(1f, 0.5f);
            m_bottomNavigation.ShowButtons();

            SaveGameManager.Instance.Save(Game.Instance.Player.PersistentData);
        }

        /// <summary>
        /// Works out the shortfall as the pack's minimum minus the draws at or above the guaranteed
        /// rarity. Lower-rarity entries are trimmed by that amount and the same number of
        /// guaranteed-rarity draws is added. For example, a minimum of 2 with one qualifying draw
        /// gives a shortfall of 1.
        /// </summary>
        private void CheckForGuaranteedRarities(int _shopItem, int[] _rarityCounts)
        {
            if (Game.Instance.Player.PersistentData.PointsForPaidMode < GachaManager.NeededPointsForPaidMode)
            {
                throw new System.ApplicationException("only cheaters can cause this!");
            }

            // Stays 0 for basic gear and any other item, so the method returns early for them.
            int totalGuaranteedRareGear = 0;
            int guaranteedRarity = 0;
            if (_shopItem == SHOP_ITEM_LIEUTENANTS_GEAR)
            {
                guaranteedRarity = GachaManager.LieutenantsRarity;

                totalGuaranteedRareGear = GachaManager.LieutenantsGearMinRares;
                // The upper bound matches the length of rarityCounts.
                for (int i = (int)GachaManager.LieutenantsRarity; i < CardData.NUM_RARITIES; ++i)
                {
                    // Every draw at or above the guaranteed rarity counts toward the minimum.
                    totalGuaranteedRareGear -= _rarityCounts[i];
                }
            }
            else if (_shopItem == SHOP_ITEM_COMMANDERS_GEAR)
            {
                guaranteedRarity = GachaManager.CommandersRarity;

                totalGuaranteedRareGear = GachaManager.CommandersGearMinEpics;
                // Same count as for lieutenants, starting at the commanders' rarity.
                for (int i = guaranteedRarity; i < CardData.NUM_RARITIES; ++i)
                {
                    totalGuaranteedRareGear -= _rarityCounts[i];
                }
            }

            // player already drew enough rares
            if (totalGuaranteedRareGear <= 0)
            {
                return;
            }
            // we have to remove that amount of gear draws that are not the guaranteed rarity
            else
            {
                // Running total of the copies held by the entries picked so far.
                int erasedGear = 0;
                m_removeList.Clear();

                // a) find rarities that have a lower rarity -> therefore remove amount (totalGuaranteedRareGear or less) of common gear draws
                foreach (var entry in m_rewardedGearList)
                {
                    // Entries are picked in dictionary enumeration order until their copies cover
                    // the shortfall.
                    if (entry.Key.Rarity < guaranteedRarity)
                    {
                        m_removeList.Add(entry.Key);
                        erasedGear += entry.Value;

                        // Stopping here keeps the removal loop from touching more entries than
                        // needed.
                        if (erasedGear >= totalGuaranteedRareGear)
                        {
                            break;
                        }
                    }
                }

                // The picked entries lose the shortfall between them. With a shortfall of 3, an
                // entry of 2 is removed and the next entry of 5 drops to 4.
                int gearToRemove = totalGuaranteedRareGear;
                foreach (var gear in m_removeList)
                {
                    if (m_rewardedGearList[gear] > gearToRemove)
                    {
                        m_rewardedGearList[gear] -= gearToRemove;
                    }
                    else
                    {
                        gearToRemove -= m_rewardedGearList[gear];
                        m_rewardedGearList.Remove(gear);
                    }
                }

                m_removeList.Clear();

                // b) draw a new { totalGuaranteedRareGear } GearDraws with the guaranteed rarity
                for (int i = 0; i < totalGuaranteedRareGear; ++i)
                {
                    // New gear is merged into existing counts just as in the first drawing pass.
                    GearData gear = GachaManager.Instance.DrawGachaWithGuaranteedRarity(guaranteedRarity);

                    if (m_rewardedGearList.ContainsKey(gear))
                    {
                        m_rewardedGearList[gear] += 1;
                    }
                    else
                    {
                        m_rewardedGearList.Add(gear, 1);
                    }
                }
            }
        }

        /// <summary>
        /// Throws when the paid-mode points are below the threshold. Navigation is set up only on
        /// re-entry, because on the first enable Start handles it.
        /// </summary>
        private void OnEnable()
        {
            CurrentGearReward = null;
            if (Game.Instance.Player.PersistentData.PointsForPaidMode < GachaManager.NeededPointsForPaidMode)
            {
                throw new System.ApplicationException("only cheaters can cause this!");
            }

            if (m_bottomNavigation)
            {
                m_bottomNavigation.InitButtons(m_buttonMethodsToInit);
                m_bottomNavigation.ShowButtons();
            }

            // Drops any tally left from an earlier visit.
            m_rewardedGearList.Clear();

            // instantiate a gear reward panel when first entering this panel
            if (m_showGearRewardBig == null)
            {
                // Loaded from Resources and parented to this panel, then kept hidden until a
                // purchase opens it.
                m_showGearRewardBig = Utils.InstantiateFromResource<ShopGearReward>("UIPrefabs/UIStatePanels/SubPanels/ShopGearRewardBig", transform, "ShopGearRewardBig");
                m_showGearRewardBig.transform.ResetItemTransform();
                m_showGearRewardBig.gameObject.SetActive(false);
                m_showGearRewardBig.rectTransform().anchoredPosition = m_rewardPanelPosition;
            }

            if (m_showGearRewardSmall == null)
            {
                // Built the same way as the big panel and placed at the same position.
                m_showGearRewardSmall = Utils.InstantiateFromResource<ShopGearReward>("UIPrefabs/UIStatePanels/SubPanels/ShopGearRewardSmall", transform, "ShopGearRewardSmall");
                m_showGearRewardSmall.transform.ResetItemTransform();
                m_showGearRewardSmall.gameObject.SetActive(false);
                m_showGearRewardSmall.rectTransform().anchoredPosition = m_rewardPanelPosition;
            }

            // ui stuff
            UpdateCurrencyText();
            // Only items 0 to 2 get a price label.
            Prices[SHOP_ITEM_BASIC_GEAR].text = GachaManager.BasicGearPrice.ToString();
            Prices[SHOP_ITEM_LIEUTENANTS_GEAR].text = GachaManager.LieutenantsGearPricePaid.ToString();
            Prices[SHOP_ITEM_COMMANDERS_GEAR].text = GachaManager.CommandersGearPricePaid.ToString();


            UpdateBuyButtons();
        }

        /// <summary>
        /// A button is enabled only when the soft currency covers its price. The advertisement slot
        /// is left as it is.
        /// </summary>
        private void UpdateBuyButtons()
        {
            int softcurrency = Game.Instance.Player.PersistentData.SoftCurrency;
            BuyButtons[SHOP_ITEM_LIEUTENANTS_GEAR].interactable = softcurrency >= GachaManager.LieutenantsGearPricePaid;
            BuyButtons[SHOP_ITEM_COMMANDERS_GEAR].interactable = softcurrency >= GachaManager.CommandersGearPricePaid;
            BuyButtons[SHOP_ITEM_BASIC_GEAR].interactable = softcurrency >= GachaManager.BasicGearPrice;
        }

        /// <summary>
        /// Reads the current balance from the persistent data.
        /// </summary>
        private void UpdateCurrencyText()
        {
            SoftCurrency.text = Game.Instance.Player.PersistentData.SoftCurrency.ToString();
        }
    }
}
