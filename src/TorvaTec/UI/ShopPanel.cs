/*
 * Runs the shop screen, where gear draws are bought with soft currency, with one of two in-app
 * products or by watching a rewarded ad. Each route adds pending draws to the player's persistent
 * data. OpenGachaDraws turns all pending draws into a gear tally, clears them, fades the shop out
 * and hands the tally to the small or big ShopGearReward panel. Its completion callback fades the
 * shop back in, refreshes the paid-mode progress bars and saves. OnEnable creates both reward
 * panels once, refreshes prices and buttons and opens draws still pending, such as from a purchase
 * that finished while the shop was hidden.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using DarkTonic.MasterAudio;
using DG.Tweening;
using I2.Loc;
using GarneRa;
using GarneRa.UI;
using GarneRa.utility;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;


namespace TorvaTec.UI
{
    using Utils = GarneRa.utility.Utils;


    public class ShopPanel : MonoBehaviour
    {
        /// <summary>
        /// Minimum number of store products before prices and product references are read from the
        /// store.
        /// </summary>
        public const int EXPECTED_IAP_PRODUCTS = 2;
        /// <summary>
        /// Shop item ids, used as indices into BuyButtons and Prices and passed to
        /// ShopGearReward.Init to pick its hint text.
        /// </summary>
        public const int SHOP_ITEM_BASIC_GEAR = 0;
        public const int SHOP_ITEM_LIEUTENANTS_GEAR = 1;
        public const int SHOP_ITEM_COMMANDERS_GEAR = 2;
        public const int SHOP_ITEM_ADVERTISEMENT_GEAR = 3;
        /// <summary>
        /// Seconds between polls of ad availability in Update.
        /// </summary>
        public const float AD_AVAILABLE_TIMER = 1f;


        public Button[] BuyButtons;
        public Button ShowAd;

        /// <summary>
        /// Assigned by SetIapProducts from the store list by product id and submitted by
        /// OnBuyGearWithHardCurrency.
        /// </summary>
        public Product ProductLieutentantGear;
        public Product ProductCommandersGear;

        public GameObject Root;
        public TextMeshProUGUI SoftCurrency;
        public TextMeshProUGUI[] Prices;
        public TextMeshProUGUI StatusText;

        public GameObject WaitingPanel;

        /// <summary>
        /// Filled one after another by UpdateRetronBar, each bar standing for RetronBarFillValue
        /// points.
        /// </summary>
        public Image[] RetronProgressBars;
        // this amount of points fills one progress bar
        public ObscuredInt RetronBarFillValue = 375;
        public GameObject RetronBar;

        /// <summary>
        /// Reward panel in use; null after OnEnable until OpenGachaDraws sets it.
        /// </summary>
        public ShopGearReward CurrentGearReward { get; private set; }

        /// <summary>
        /// Field initializers cannot refer to instance members, which is why the back handler
        /// passed to the bottom navigation is static.
        /// </summary>
        private readonly Action[] m_buttonMethodsToInit = 
        {
            Button_Back
        };

        /// <summary>
        /// Anchored position given to both reward panels when they are created.
        /// </summary>
        private readonly Vector3 m_rewardPanelPosition = new Vector3(150f, 0f, 0f);
        private readonly Vector3 m_bottomNavigationPosition = new Vector3(600f, -100f, 0f);

        private BottomNavigation m_bottomNavigation;
        private ShopGearReward m_showGearRewardSmall;
        private ShopGearReward m_showGearRewardBig;
        /// <summary>
        /// Tally of drawn gear and how many of each, shared with the active reward panel while it
        /// reveals entries.
        /// </summary>
        private Dictionary<GearData, int> m_rewardedGearList;
        private float m_adAvailableTimer;

        /// <summary>
        /// Interactable only while the ad service reports ads available; polled from Update,
        /// OnEnable and after each reward.
        /// </summary>
        public void UpdateShowAdButton()
        {
            ShowAd.interactable = RewardedAds.Instance.AdsAvailable();
        }

        /// <summary>
        /// On success the ad's points are added to the paid-mode total, draws are queued under key
        /// 6 and opened at once, and ShowAd stays disabled until OnOpeningGachasDone turns it on
        /// again. On failure only the button state and the status text change.
        /// </summary>
        public void RewardedAdCallback(bool _success)
        {
            if (_success)
            {
                StatusText.gameObject.SetActive(true);
                StatusText.color = RewardedAds.SUCCESS_COLOR;
                ShowAd.enabled = false;
                GachaManager.PointsForWatchingAd.RandomizeCryptoKey();
                Game.Instance.Player.PersistentData.PointsForPaidMode += GachaManager.PointsForWatchingAd;
                StatusText.text = RewardedAds.GetSuccessText();
                Game.Instance.Player.PersistentData.AddGachaDraws(6, GachaManager.AdvertisementGearGachas);
                OpenGachaDraws(ShopPanel.SHOP_ITEM_ADVERTISEMENT_GEAR);
            }
            else
            {
                UpdateShowAdButton();
                StatusText.gameObject.SetActive(true);
                StatusText.color = RewardedAds.FAILED_COLOR;
                StatusText.text = ScriptLocalization.Get(RewardedAds.FAILED_TEXT);
            }
        }

        /// <summary>
        /// Static so it can sit in m_buttonMethodsToInit; returns the state machine to the state
        /// that came before the shop.
        /// </summary>
        public static void Button_Back()
        {
            MasterAudio.PlaySoundAndForget("ui_button_back");
            Game.Instance.GameFsm.SetState(Game.Instance.GameFsm.GetLastState());
        }

        /// <summary>
        /// Called by the purchase manager after Awake registered it. Matched products queue draws
        /// under key 7 and add points; the draws open here only while the shop root is active,
        /// otherwise they stay pending for OnEnable. The save runs for every product, matched or
        /// not.
        /// </summary>
        private void PurchaseSuccess(Product _product)
        {
            HideWaitingPanel();

            if (_product.definition.id == "net.zalrenia.neowars_consumable_0")
            {
                Game.Instance.Player.PersistentData.AddGachaDraws(7, GachaManager.LieutenantsGearGachas);
                GachaManager.PointsForCommanderPackage.RandomizeCryptoKey();
                Game.Instance.Player.PersistentData.PointsForPaidMode += GachaManager.PointsForLieutenantsPackage;
                if (Root.gameObject.activeSelf)
                {
                    OpenGachaDraws(SHOP_ITEM_LIEUTENANTS_GEAR);
                }
            }
            else if (_product.definition.id == "net.zalrenia.neowars_consumable_1")
            {
                Game.Instance.Player.PersistentData.AddGachaDraws(7, GachaManager.CommandersGearGachas);
                GachaManager.PointsForCommanderPackage.RandomizeCryptoKey();
                Game.Instance.Player.PersistentData.PointsForPaidMode += GachaManager.PointsForCommanderPackage;
                if (Root.gameObject.activeSelf)
                {
                    OpenGachaDraws(SHOP_ITEM_COMMANDERS_GEAR);
                }
            }

            SaveGameManager.Instance.Save(Game.Instance.Player.PersistentData);
        }

        /// <summary>
        /// Only hides the waiting panel; pending draws and points are unchanged.
        /// </summary>
        private void PurchaseFailure(Product _product)
        {
            HideWaitingPanel();
        }

        /// <summary>
        /// Awake runs before the first OnEnable, so the tally exists when OnEnable clears it.
        /// </summary>
        private void Awake()
        {
            m_rewardedGearList = new Dictionary<GearData, int>();
            InAppPurchasesManager.Instance.SetActionCallbacks(PurchaseSuccess, PurchaseFailure);
        }

        /// <summary>
        /// Start runs after the first OnEnable, so m_bottomNavigation is still null on that first
        /// enable, which is why OnEnable checks it before use.
        /// </summary>
        private void Start()
        {
            m_bottomNavigation = GetComponentInChildren<BottomNavigation>();
            m_bottomNavigation.InitButtons(m_buttonMethodsToInit);
            m_bottomNavigation.transform.localPosition = m_bottomNavigationPosition;
            m_bottomNavigation.ShowButtons();
        }

        public void OnBuyGearViaAds()
        {
            MasterAudio.PlaySoundAndForget("ui_button");
            RewardedAds.Instance.ShowRewardedAd(RewardedAdCallback);
        }

        /// <summary>
        /// Deducts the price, then disables the button if the rest no longer covers another
        /// purchase, e.g. at a price of 100, a balance of 250 leaves 150 and the button stays on,
        /// while a second purchase leaves 50 and turns it off. Draws go under key 0.
        /// </summary>
        public void OnBuyGearWithSoftCurrency()
        {
            MasterAudio.PlaySoundAndForget("ui_button");
            Game.Instance.Player.PersistentData.SoftCurrency -= GachaManager.BasicGearPrice;
            SoftCurrency.text = Game.Instance.Player.PersistentData.SoftCurrency.ToString();

            BuyButtons[0].interactable = (int)Game.Instance.Player.PersistentData.SoftCurrency >= (int)GachaManager.BasicGearPrice;

            Game.Instance.Player.PersistentData.AddGachaDraws(0, GachaManager.BasicGearGachas);
            OpenGachaDraws(ShopPanel.SHOP_ITEM_BASIC_GEAR);
        }

        /// <summary>
        /// _button is the shop item id as text and ids 1 and 2 submit their product; the waiting
        /// panel shown here is hidden again by PurchaseSuccess or PurchaseFailure.
        /// </summary>
        public void OnBuyGearWithHardCurrency(string _button)
        {
            MasterAudio.PlaySoundAndForget("ui_button");

            int button = int.Parse(_button);

            switch(button)
            {
                case SHOP_ITEM_LIEUTENANTS_GEAR:
                    InAppPurchasesManager.Instance.SumbitPurchase(ProductLieutentantGear);
                    break;
                case SHOP_ITEM_COMMANDERS_GEAR:
                    InAppPurchasesManager.Instance.SumbitPurchase(ProductCommandersGear);
                    break;
            }

            ShowWaitingPanel();
        }

        /// <summary>
        /// Resolves every pending draw type, not only the one just bought, into m_rewardedGearList;
        /// _shopItem only picks the reward panel's hint text.
        /// </summary>
        private void OpenGachaDraws(int _shopItem)
        {
            foreach (KeyValuePair<int, ObscuredInt> drawPair in Game.Instance.Player.PersistentData.GachaDraws)
            {
                int type = drawPair.Key;
                int countMultiplier = 1;

                int drawCount = (int)drawPair.Value;
                // Large draw counts are halved with each result counted twice, e.g. 9 draws become
                // 4 draws at 2 each and a last one at 1, giving 9 items.
                if ((int)drawPair.Value >= m_showGearRewardBig.PanelSize)
                {
                    drawCount = ((int)drawPair.Value + 1) / 2;
                    countMultiplier = 2;
                }


                for (int i = 0; i < drawCount; i++)
                {
                    // In the halved case this is the last draw of an odd count, which then counts
                    // once so the total matches the original count.
                    if (i * 2 + 1 == (int)drawPair.Value)
                    {
                        countMultiplier = 1;
                    }
                    // Keys below 6 go through DrawGacha(0, type), and other keys, such as 6 and 7
                    // from the ad and purchase paths, through DrawGacha(type, 0).
                    GearData data = type < 6 ? GachaManager.Instance.DrawGacha(0, type) : 
                                               GachaManager.Instance.DrawGacha(type, 0);

                    // Repeated gear merges into one entry whose count grows, so the panel shows
                    // one slot with a multiplier.
                    if (m_rewardedGearList.ContainsKey(data))
                    {
                        m_rewardedGearList[data] += countMultiplier;
                    }
                    else
                    {
                        m_rewardedGearList.Add(data, countMultiplier);
                    }
                }
            }

            // Cleared once resolved so OnEnable does not draw them again; the cleared state is
            // written by the next save.
            Game.Instance.Player.PersistentData.RemoveAllGachaDraws();

            Root.GetComponent<CanvasGroup>().DOFade(0, 0.5f);
            if (m_bottomNavigation)
            {
                m_bottomNavigation.HideButtons();
            }

            // Uses the small panel while the distinct entries fit its slots, otherwise the big
            // one, which records but does not show entries past its own slot count.
            if (m_rewardedGearList.Count <= m_showGearRewardSmall.PanelSize)
            {
                m_showGearRewardSmall.GetComponent<CanvasGroup>().DOFade(1, 0.25f);
                m_showGearRewardSmall.gameObject.SetActive(true);
                m_showGearRewardSmall.Init(m_rewardedGearList, _shopItem, OnOpeningGachasDone);
                CurrentGearReward = m_showGearRewardSmall;
            }
            else
            {
                m_showGearRewardBig.GetComponent<CanvasGroup>().DOFade(1, 0.25f);
                m_showGearRewardBig.gameObject.SetActive(true);
                m_showGearRewardBig.Init(m_rewardedGearList, _shopItem, OnOpeningGachasDone);
                CurrentGearReward = m_showGearRewardBig;
            }
        }

        /// <summary>
        /// Runs after the reward panel closes, when it has finished enumerating the tally, so
        /// clearing it here is safe for the panel; ShowAd is turned back on after an ad reward
        /// disabled it.
        /// </summary>
        private void OnOpeningGachasDone()
        {
            ShowAd.enabled = true;
            m_rewardedGearList.Clear();

            Root.GetComponent<CanvasGroup>().DOFade(1, 0.5f);
            m_bottomNavigation.ShowButtons();

            UpdateShowAdButton();
            UpdateRetronBar();
            SaveGameManager.Instance.Save(Game.Instance.Player.PersistentData);
        }

        private readonly List<GearData> m_removeList = new List<GearData>();
        private void CheckForGuaranteedRarities(int _shopItem, int[] _rarityCounts)
        {
            int neededGears = 0;
            int minRarity = 0;
            if (_shopItem == ShopPanel.SHOP_ITEM_LIEUTENANTS_GEAR)
            {
                minRarity = (int)GachaManager.LieutenantsRarity;
                neededGears = (int)GachaManager.LieutenantsGearMinRares;

                for (int i = minRarity; i < CardData.NUM_RARITIES; i++)
                {
                    neededGears -= _rarityCounts[i];
                }
            }
            else if (_shopItem == ShopPanel.SHOP_ITEM_COMMANDERS_GEAR)
            {
                minRarity = (int)GachaManager.CommandersRarity;
                neededGears = (int)GachaManager.CommandersGearMinEpics;

                for (int i = minRarity; i < CardData.NUM_RARITIES; i++)
                {
                    neededGears -= _rarityCounts[i];
                }
            }

            if (neededGears <= 0)
            {
                return;
            }

            int toReplace = 0;
            m_removeList.Clear();
            foreach (var item in m_rewardedGearList)
            {
                if (item.Key.Rarity < minRarity)
                {
                    m_removeList.Add(item.Key);
                    toReplace += item.Value;

                    if (toReplace >= neededGears)
                    {
                        break;
                    }
                }
            }

            foreach (GearData item in m_removeList)
            {
                if (m_rewardedGearList[item] > neededGears)
                {
                    m_rewardedGearList[item] -= neededGears;
                }
                else
                {
                    m_rewardedGearList.Remove(item);
                }
            }

            m_removeList.Clear();
            for (int i = 0; i < neededGears; i++)
            {
                GearData data = GachaManager.Instance.DrawGachaWithGuaranteedRarity(minRarity);
                if (m_rewardedGearList.ContainsKey(data))
                {
                    m_rewardedGearList[data] += 1;
                }
                else
                {
                    m_rewardedGearList.Add(data, 1);
                }
            }
        }

        /// <summary>
        /// With fewer products than expected, both purchase buttons are disabled and fixed fallback
        /// price labels are shown; otherwise each product is matched by id and its localized store
        /// price is shown.
        /// </summary>
        private void SetIapProducts()
        {
            List<Product> products = InAppPurchasesManager.Instance.Products;
            if (products == null || products.Count < EXPECTED_IAP_PRODUCTS)
            {
                BuyButtons[SHOP_ITEM_LIEUTENANTS_GEAR].interactable = false;
                BuyButtons[SHOP_ITEM_COMMANDERS_GEAR].interactable = false;
                Prices[SHOP_ITEM_LIEUTENANTS_GEAR].text = "$ 0.99";
                Prices[SHOP_ITEM_COMMANDERS_GEAR].text = "$ 2.99";
            }
            else
            {
                if (InAppPurchasesManager.Instance.PurchaseInProgress)
                {
                    BuyButtons[SHOP_ITEM_LIEUTENANTS_GEAR].interactable = true;
                    BuyButtons[SHOP_ITEM_COMMANDERS_GEAR].interactable = true;
                }

                foreach (Product product in products)
                {
                    if (product.definition.id == "net.zalrenia.neowars_consumable_0")
                    {
                        ProductLieutentantGear = product;
                        Prices[SHOP_ITEM_LIEUTENANTS_GEAR].text = product.metadata.localizedPriceString;
                    }
                    else if (product.definition.id == "net.zalrenia.neowars_consumable_1")
                    {
                        ProductCommandersGear = product;
                        Prices[SHOP_ITEM_COMMANDERS_GEAR].text = product.metadata.localizedPriceString;
                    }
                }
            }
        }

        /// <summary>
        /// Resets state and status, refreshes the progress bars and navigation, creates each reward
        /// panel once as a hidden child, refreshes currency, prices and buttons, then opens any
        /// draws still pending.
        /// </summary>
        private void OnEnable()
        {
            CurrentGearReward = null;

            m_adAvailableTimer = AD_AVAILABLE_TIMER;
            UpdateShowAdButton();

            AchievementManager.Instance.RevealAchievement("ACHIEVEMENT_ID_UNIT_1");
            AchievementManager.Instance.RevealAchievement("ACHIEVEMENT_ID_UNIT_2");
            AchievementManager.Instance.RevealAchievement("ACHIEVEMENT_ID_UNIT_3");

            HideWaitingPanel();

            UpdateRetronBar();

            if (m_bottomNavigation)
            {
                m_bottomNavigation.InitButtons(m_buttonMethodsToInit);
                m_bottomNavigation.ShowButtons();
            }

            m_rewardedGearList.Clear();
            if (m_showGearRewardBig == null)
            {
                // Created once from resources and kept as children, so re-enabling the shop reuses
                // them.
                m_showGearRewardBig = Utils.InstantiateFromResource<ShopGearReward>("UIPrefabs/UIStatePanels/SubPanels/ShopGearRewardBig", transform, "ShopGearRewardBig");
                Utils.ResetItemTransform(m_showGearRewardBig.transform);
                m_showGearRewardBig.gameObject.SetActive(false);
                m_showGearRewardBig.rectTransform().anchoredPosition = m_rewardPanelPosition;
            }

            if (m_showGearRewardSmall == null)
            {
                m_showGearRewardSmall = Utils.InstantiateFromResource<ShopGearReward>("UIPrefabs/UIStatePanels/SubPanels/ShopGearRewardSmall", transform, "ShopGearRewardSmall");
                Utils.ResetItemTransform(m_showGearRewardSmall.transform);
                m_showGearRewardSmall.gameObject.SetActive(false);
                m_showGearRewardSmall.rectTransform().anchoredPosition = m_rewardPanelPosition;
            }

            StatusText.gameObject.SetActive(false);

            SoftCurrency.text = Game.Instance.Player.PersistentData.SoftCurrency.ToString();
            Prices[SHOP_ITEM_BASIC_GEAR].text = GachaManager.BasicGearPrice.ToString();

            // Basic gear can be bought only while the balance is at least the price.
            BuyButtons[SHOP_ITEM_BASIC_GEAR].interactable = (int)Game.Instance.Player.PersistentData.SoftCurrency >= (int)GachaManager.BasicGearPrice;

            SetIapProducts();

            UpdateShowAdButton();

            if (Game.Instance.Player.PersistentData.GachaDraws.Count == 0)
            {
                return;
            }

            // Compares the number of pending draw entries, not draws, with LieutenantsGearGachas;
            // this only chooses the hint text.
            OpenGachaDraws(Game.Instance.Player.PersistentData.GachaDraws.Count <= (int)GachaManager.LieutenantsGearGachas ? SHOP_ITEM_LIEUTENANTS_GEAR : SHOP_ITEM_COMMANDERS_GEAR);
        }

        /// <summary>
        /// Spreads the paid-mode points across the bars, RetronBarFillValue points per bar, e.g.
        /// 900 points at 375 per bar fill bars to 1, 1 and 0.4 when the needed total is at least
        /// 900. Each bar restarts from empty and fills after 0.5 seconds plus 0.5 per earlier bar;
        /// only the last bar's tween calls RetronBarFillComplete, so with no bars it never runs.
        /// </summary>
        private void UpdateRetronBar()
        {
            int points = (int)Game.Instance.Player.PersistentData.PointsForPaidMode;
            for (int i = 0; i < RetronProgressBars.Length; i++)
            {
                RetronProgressBars[i].fillAmount = 0f;
                float fillAmount = Mathf.Clamp01((float)points / (int)RetronBarFillValue);
                // Removing one bar's worth and clamping keeps the remainder between 0 and the
                // needed total.
                points = Mathf.Clamp(points - (int)RetronBarFillValue, 0, (int)GachaManager.NeededPointsForPaidMode);

                Tween tweener = RetronProgressBars[i].DOFillAmount(fillAmount, 0.5f).SetDelay(i * 0.5f + 0.5f);
                if (i == RetronProgressBars.Length - 1)
                {
                    tweener.OnComplete(RetronBarFillComplete);
                }
            }
        }

        /// <summary>
        /// Switches to the developer transmission state once points reach the needed total, unless
        /// DeveloperTransmission is already set; checked after every bar refresh.
        /// </summary>
        private void RetronBarFillComplete()
        {
            int points = (int)Game.Instance.Player.PersistentData.PointsForPaidMode;
            if (points < (int)GachaManager.NeededPointsForPaidMode || (bool)Game.Instance.Player.PersistentData.DeveloperTransmission)
            {
                return;
            }

            Game.Instance.GameFsm.SetState(Game.STATE_DEVELOPER_TRANSMISSION);
        }

        private void HideWaitingPanel()
        {
            // Deactivates only after the fade ends so the fade stays visible.
            WaitingPanel.GetComponent<CanvasGroup>().DOFade(0f, 0.25f).OnComplete(() => WaitingPanel.SetActive(false));
        }

        private void ShowWaitingPanel()
        {
            WaitingPanel.SetActive(true);
            // Alpha is reset to 0 so the panel fades in from transparent even if a hide was still
            // fading.
            WaitingPanel.GetComponent<CanvasGroup>().alpha = 0f;
            WaitingPanel.GetComponent<CanvasGroup>().DOFade(1f, 0.25f);
        }

        private void Update()
        {
            // Counts down and polls when the timer runs out; the timer is reset to the full
            // interval, so any overshoot is dropped.
            m_adAvailableTimer -= Time.deltaTime;
            if (m_adAvailableTimer <= 0f)
            {
                m_adAvailableTimer = AD_AVAILABLE_TIMER;
                UpdateShowAdButton();
            }
        }
    }
}
