/*
 * Drives the planet selection screen: a snapping strip of galaxy items whose system buttons carry
 * star locks, plus a planet system view where tapping a planet selects it and shows its info and
 * the Play path. On enable it subscribes to touch events and flags a scroll to the saved system,
 * which Update performs on the next frame; that scroll initializes the system, then one second
 * later animates newly earned unlocks and finally records the star count. Bottom navigation swaps
 * between no-planet, planet and gear-selection button sets, and Play leads to gear selection, a
 * gear request dialog or a level start with a computed difficulty. Once unlocking is done and no
 * reward panel is open, Update offers rating and daily-reward popups, whose callback rolls pending
 * gacha draws into a reward panel.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using I2.Loc;
using HedgehogTeam.EasyTouch;
using GarneRa;
using GarneRa.utility;
using DarkTonic.MasterAudio;
using CodeStage.AntiCheat.ObscuredTypes;
using DG.Tweening;
using UnityEngine.UI;
using UnityEngine.Analytics;
using UnityEngine.Advertisements;
using TMPro;
using TorvaTec.UI;
using GarneRa.UI.Tooltip;

namespace TorvaTec.UI
{
	public class PlanetSelectionPanel : MonoBehaviour
	{
		/// <summary>
		/// OnEnable shows the shop bar fully opaque only when earned stars reach this count, and
		/// sets its alpha to zero below it.
		/// </summary>
		public const int NEEDED_STARS_TOREVEAL_SHOP = 7;
		/// <summary>
		/// A swipe shorter than this EasyTouch swipe length is ignored by OnSwipeEnd, so only
		/// deliberate swipes step to a neighbouring system.
		/// </summary>
		public const float SWIPE_LENGTH_THRESHOLD = 50f;

		public ScrollRect GalaxyScrollRect;
		public CanvasGroup GalaxySelection;
		public TextMeshProUGUI StarsLabel;
		public TextMeshProUGUI CurrencyLabel;
		public UIToolTip ToolTip;
		public GearCardToolTip GearCardToolTip;
		public CanvasGroup SystemArrowLeft;
		public CanvasGroup SystemArrowRight;
		public CanvasGroup ShopBar;
		public CanvasGroup ButtonBar;
		public Button FeedbackButton;
		public GameObject FeedbackPanel;
		public InputField FeedbackInput;
		public Button RateGameButton;
		public GameObject HelpPanel;


		private ScrollRectSnap m_scrollRectSnap;
		/// <summary>
		/// The button set last passed to BottomNavigation, compared by reference in
		/// ChangeBottomNavigation so the same set is not initialized and shown again.
		/// </summary>
		private Action[] m_activeButtons;
		/// <summary>
		/// Id of the last selected planet, or -1 when none; TryToRestoreGearSelection uses it to
		/// reselect that planet after returning from a failed level or a shop.
		/// </summary>
		private int m_lastPlanet;
		/// <summary>
		/// Index into GalaxyInfos of the galaxy whose first system is being revealed through
		/// UnlockedPanel, or -1 when no such unlock happens in the current pass.
		/// </summary>
		private int m_unlockedGalaxyId;
		private PlanetSystemData m_unlockedSystem;
		/// <summary>
		/// ActiveGalaxy before its last change; OnSystemChanged and OnScrollComplete compare the
		/// two to decide whether to clear markers and play the scroll sound.
		/// </summary>
		private int m_oldGalaxy;
		/// <summary>
		/// Set on every enable so that the first simple tap after the panel appears is swallowed by
		/// OnSimpleTap.
		/// </summary>
		private bool m_ignoreFirstTouchOnEnabled;
		/// <summary>
		/// Set in OnEnable and consumed by Update on the next frame, which scrolls to the saved
		/// system and then clears it, so the scroll happens once per enable.
		/// </summary>
		private bool m_scrollToSystem;
		/// <summary>
		/// False from OnEnable until UpdateStars runs at the end of the unlock sequence; until then
		/// Update does not check for rating or daily-reward popups.
		/// </summary>
		private bool m_unlockingDone;

		private PlanetSystemDatabase m_planetSystemDatabase;

		private ShopGearReward m_showGearRewardSmall;
		private ShopGearReward m_showGearRewardBig;
		/// <summary>
		/// Drawn gear mapped to how many of it were won; it is refilled by each OpenGachaDraws call
		/// and handed to the reward panel.
		/// </summary>
		private Dictionary<GearData, int> m_rewardedGearList;

		/// <summary>
		/// These arrays are created once per instance and reused, so ChangeBottomNavigation can
		/// tell by reference whether the button set really changes.
		/// </summary>
		private readonly Action[] m_buttonsNoPlanetInit = {
			Button_MainMenu2
		};
		private readonly Action[] m_buttonsPlanetInit = {
			Button_Play,
			Button_MainMenu3
		};
		private readonly Action[] m_buttonsGearSelectionInit = {
			Button_Play,
			Button_BackToSystem
		};

		/// <summary>
		/// The bottom navigation sits at x 700 when only the main menu button is shown, and moves
		/// to x 400 when a Play button is part of the set.
		/// </summary>
		private readonly Vector3 m_bottomNavigationPositionNoPlay = new Vector3(700f, 50f, 0f);
		private readonly Vector3 m_bottomNavigationPositionPlay = new Vector3(400f, 50f, 0f);
		private readonly Vector3 m_planetInfoPosition = new Vector3(164f, -277f, 0f);
		private readonly Vector3 m_gearSelectionPosition = new Vector3(-184f, -280f, 0f);
		private readonly Vector3 m_rewardPanelPosition = new Vector3(150f, -300f, 0f);

		// NOTE: just to mark <sprite=0> as image from TMP_Sprite_MissionsIcons
		private static string m_unlockStars = "Collect <sprite=0> {0} to unlock that system!";

		// index of the currently active galaxy
		public int ActiveGalaxy { get; private set; }

		// reference to planet system visuals
		public PlanetSystemVisuals PlanetSystem { get; private set; }

		// build galaxy infos for each galaxy
		public List<GalaxyInfo> GalaxyInfos{ get; private set; }

		// all stars int the game
		public int NumAllStars{ get; private set; }

		// true while the gear selection is shown
		public bool GearSelectionMode { get; private set; }

		// planet visuals of the currently selected planet
		public PlanetVisual PlanetVisual{ get; private set; }

		// panel reference to unlocked panel
		public UnlockedPanel UnlockedPanel{ get; private set; }

		// reference to planet info panel
		public PlanetInfo PlanetInfo{ get; private set; }

		// reference to gear requester panel
		public GearRequesterPanel GearRequesterPanel{ get; private set; }

		// reference to gear selection panel
		public GearSelectionPanel GearSelection{ get; private set; }

		// bottom row navigation
		public BottomNavigation BottomNavigation{ get; private set; }

		/// <summary>
		/// The reward panel currently open, or null; while it is set, swipes are ignored and Update
		/// offers no popups.
		/// </summary>
		public ShopGearReward CurrentGearReward{ get; private set; }

		public void OnScrollLeft()
		{
			MasterAudio.PlaySoundAndForget("servo_click");
			m_scrollRectSnap.ScrollTOneItem(false);
		}

		public void OnScrollRight()
		{
			MasterAudio.PlaySoundAndForget("servo_click");
			m_scrollRectSnap.ScrollTOneItem(true);
		}

		public void OnOpenShop()
		{
			MasterAudio.PlaySoundAndForget("ui_button");

			var playerData = Game.Instance.Player.PersistentData;
			// The paid shop opens only when paid-mode points, read through an int cast of the
			// stored value, reach BasicGearGachas and DeveloperTransmission is set; otherwise the
			// regular shop state is entered.
			if ((int) playerData.PointsForPaidMode >= GachaManager.BasicGearGachas &&
				playerData.DeveloperTransmission)
			{
				Game.Instance.GameFsm.SetState(Game.STATE_SHOP_PAID);
			}
			else
			{
				Game.Instance.GameFsm.SetState(Game.STATE_SHOP);
			}
		}

		private void Awake()
		{
			m_scrollRectSnap = GetComponentInChildren<ScrollRectSnap>();
			// ActiveGalaxy starts at 0, so the later OnGalaxyChanged(0) call returns at once; the
			// arrow buttons are first updated by a later galaxy change or a completed scroll.
			m_scrollRectSnap.OnSelectionChange += OnGalaxyChanged;
			GearSelectionMode = false;
			CloseFeedback();
			CloseHelp();

			m_scrollToSystem = false;

			m_lastPlanet = -1;
			// The database is taken from the Game object and must be set before InitGalaxyInfos
			// reads it; LoadPrefabs must create PlanetSystem before OnEnable activates it.
			m_planetSystemDatabase = Game.Instance.gameObject.GetComponent<PlanetSystemDatabase>();

			LoadPrefabs();
			InitGalaxyInfos();
			OnGalaxyChanged(0);
			InitGachaDialogs();
		}

		private void Start()
		{
			ChangeBottomNavigation(false);
		}

		private void Update()
		{
			if (m_scrollToSystem)
			{
				// A saved system id missing from the database is reset to system 1 and persisted,
				// so the scroll always targets an existing system.
				if (!m_planetSystemDatabase.SystemDatabase.ContainsKey((int) Game.Instance.Player.PersistentData.LastSelectedSystem))
				{
					Game.Instance.Player.PersistentData.LastSelectedSystem = 1;
					var system = m_planetSystemDatabase.SystemDatabase[1];
					ScrollToSystem(system, true);
				}
				else
				{
					var system = m_planetSystemDatabase.SystemDatabase[(int) Game.Instance.Player.PersistentData.LastSelectedSystem];
					ScrollToSystem(system, true);
				}

				m_scrollToSystem = false;
			}

			// Popups wait for the unlock sequence to finish and for any reward panel to close;
			// once both hold, both checks run every frame.
			if (!m_unlockingDone)
			{
				return;
			}

			if (CurrentGearReward != null)
			{
				return;
			}

			Game.Instance.CheckForRatingPopup(OpenGachaDraws);
			Game.Instance.CheckForDailyRewardPopup(OpenGachaDraws);
		}

		private void OnEnable()
		{
			m_unlockingDone = false;
			RewardedAds.Instance.CacheRewardedVideo();
			// The shop bar is shown fully opaque only at 7 or more earned stars; for example, 6
			// stars keep its alpha at 0.
			ShopBar.alpha = Game.Instance.Player.PersistentData.NumStarsEarned >= NEEDED_STARS_TOREVEAL_SHOP ? 1f : 0f;

			Camera.main.GetComponent<AmplifyColorEffect>().LutTexture = GraphicManager.Instance.StandardLut;

			Camera.main.GetComponent<GameCamera>().ResetCameraPosition();
			// The handlers are added on each enable and removed in OnDisable, so they are never
			// subscribed twice while the panel is active.
			EasyTouch.On_SimpleTap += OnSimpleTap;
			EasyTouch.On_SwipeEnd += OnSwipeEnd;

			m_scrollToSystem = true;
			m_ignoreFirstTouchOnEnabled = true;

			// PlanetSystem is parented under the camera's parent rather than this panel, so it is
			// switched on here and off in OnDisable explicitly.
			PlanetSystem.gameObject.SetActive(true);
			// Locks are computed from the stars recorded at the last visit, so systems reached
			// since then still look locked until AnimateNewStarsAndRemoveLocks animates them open.
			UpdateStarsAndLocks();
			UpdateCurrencies();
		}

		private PlanetVisual GetPlanetVisualFromPlanetId(int _id)
		{
			// Returns null when no planet of the current system has this id, which
			// TryToRestoreGearSelection treats as nothing to restore.
			foreach (PlanetVisual planetVisual in PlanetSystem.Planets)
			{
				if (planetVisual.Data.Id == _id)
				{
					return planetVisual;
				}
			}
			return null;
		}

		private void TryToRestoreGearSelection()
		{
			// Gear selection comes back only when returning from a failed level or either shop;
			// any other previous state closes it.
			if (Game.Instance.GameFsm.GetLastState() != Game.STATE_LEVEL_FAILED &&
				Game.Instance.GameFsm.GetLastState() != Game.STATE_SHOP &&
				Game.Instance.GameFsm.GetLastState() != Game.STATE_SHOP_PAID)
			{
				SetGearSelectionMode(false);
				return;
			}

			// Called after a system is initialized on enable; with no remembered planet, or one
			// not in the shown system, nothing is reselected.
			if (m_lastPlanet == -1) return;
			PlanetVisual newPlanetVisual = GetPlanetVisualFromPlanetId(m_lastPlanet);
			if (newPlanetVisual == null)
				return;
			SelectPlanet(newPlanetVisual);
			// Tutorial planets skip gear selection, matching Button_Play, which starts them
			// directly.
			if (Playfield.IsSelectedPlanetTutorial(newPlanetVisual.Data.StoryName))
				return;
			SetGearSelectionMode(true);
		}

		private void OnDisable()
		{
			if (PlanetSystem != null)
				PlanetSystem.gameObject.SetActive(false);
			if (UnlockedPanel != null)
				UnlockedPanel.gameObject.SetActive(false);
			// Passing _kill only clears the flag and starts no fade tween or deactivation while
			// the panel is being disabled.
			SetGearSelectionMode(false, true);
			// This runs after the flag is cleared, so the bottom navigation falls back to the
			// no-planet button set.
			ResetPlanetSelection();
			EasyTouch.On_SimpleTap -= OnSimpleTap;
			EasyTouch.On_SwipeEnd -= OnSwipeEnd;
		}

		private void OnSwipeEnd(Gesture _gesture)
		{
			// return if no swiping allowed (while in gear selection for example)
			if (GearSelectionMode)
				return;

			if (CurrentGearReward != null)
			{
				return;
			}

			// return if planet info is displayed
			if (PlanetInfo.gameObject.activeSelf)
				return;

			// return if a dialog is displayed
			if (GameUI.Instance.DialogPanel.gameObject.activeSelf)
				return;

			// return if the swipe was over a UI element
			if (_gesture.IsOverUIElement())
				return;

			// return if the swipe distance is less than our threshold
			// (this is our minimal threshold for going to the next / previous system)
			if (_gesture.swipeLength < SWIPE_LENGTH_THRESHOLD)
				return;

			// Neighbours are looked up by Id minus or plus one, so system ids must run from 1 to
			// Count; for example, on system 3 a right swipe shows system 2 and a left swipe shows
			// system 4.
			if (_gesture.swipe == EasyTouch.SwipeDirection.Right)
			{
				// return if we're already at the first system
				if (PlanetSystem.SystemData.Id <= 1)
					return;

				// get this system data and show it
				PlanetSystemData systemData = m_planetSystemDatabase.SystemDatabase[PlanetSystem.SystemData.Id - 1];
				ScrollToSystem(systemData);
			}
			else if (_gesture.swipe == EasyTouch.SwipeDirection.Left)
			{
				// return if we're already at the last system
				if (PlanetSystem.SystemData.Id >= m_planetSystemDatabase.SystemDatabase.Count)
					return;

				// get this system data and show it
				PlanetSystemData systemData = m_planetSystemDatabase.SystemDatabase[PlanetSystem.SystemData.Id + 1];
				ScrollToSystem(systemData);
			}
		}

		private void UpdateStars()
		{
			PersistentPlayerData playerData = Game.Instance.Player.PersistentData;
			// Records the earned stars as seen and saves only when the value changed; in either
			// case the unlock sequence is then marked done.
			if (playerData.NumStarsInPlanetSelection != playerData.NumStarsEarned)
			{
				playerData.NumStarsInPlanetSelection = playerData.NumStarsEarned;
				SaveGameManager.Instance.Save(Game.Instance.Player.PersistentData);
			}

			m_unlockingDone = true;
		}

		private void UpdateCurrencies()
		{
			var persistentPlayerData = Game.Instance.Player.PersistentData;
			if (persistentPlayerData == null)
			{
				return;
			}

			CurrencyLabel.text = persistentPlayerData.SoftCurrency.ToString();
			// For example, 12 earned stars out of 45 in the game show as "12/45".
			StarsLabel.text = persistentPlayerData.NumStarsEarned + "/" + NumAllStars;
		}

		private void UpdateStarsAndLocks()
		{
			if (GalaxyInfos == null) return;

			// update star labels with current player data
			PersistentPlayerData playerData = Game.Instance.Player.PersistentData;
			foreach (GalaxyInfo galaxyInfo in GalaxyInfos)
			{
				for (int j = 0; j < galaxyInfo.NumSystems; j++)
				{
					// A system is locked while its star requirement exceeds the recorded count;
					// for example, a system needing 10 stays locked with 8 recorded, even if 11
					// have been earned since.
					galaxyInfo.SelectionItem.ActivateLock(j, galaxyInfo.SystemData[j].Stars > playerData.NumStarsInPlanetSelection);
				}
			}

			PlanetSystem.UpdateLocksAndStars();
		}

		private void AnimateNewStarsAndRemoveLocks()
		{
			m_unlockedGalaxyId = -1;

			PersistentPlayerData playerData = Game.Instance.Player.PersistentData;
			// Equal counts mean nothing new was earned, so the stars are recorded at once and no
			// animation runs.
			if (playerData.NumStarsInPlanetSelection == playerData.NumStarsEarned)
			{
				UpdateStars();
				return;
			}

			BottomNavigation.DeactivateButtons();
			foreach (GalaxyInfo galaxyInfo in GalaxyInfos)
			{
				galaxyInfo.SelectionItem.DisableButtons();
			}

			// AnimateUnlocking returns the time its planet animation needs, and each later system
			// unlock is staggered one second after the one before it.
			float delay = PlanetSystem.AnimateUnlocking(0f);
			bool allUnlocked = true;
			for (int i = 0; i < GalaxyInfos.Count; i++)
			{
				GalaxyInfo info = GalaxyInfos[i];
				for (int j = 0; j < info.NumSystems; j++)
				{
					if (info.SystemData[j].Stars <= playerData.NumStarsEarned)
					{
						// Only systems after a galaxy's first are animated on the galaxy item,
						// adding one second only when AnimateUnlocking reports that it started an
						// animation.
						if (j > 0)
						{
							if (info.SelectionItem.AnimateUnlocking(j, delay))
							{
								delay += 1f;
							}
						}
						else
						{
							// special case, first galaxy that needs to unlock gets the unlocked panel!
							if (info.SelectionItem.Lock[j].activeSelf)
							{
								allUnlocked = false;
								m_unlockedGalaxyId = i;
								m_unlockedSystem = info.SystemData[j];
								UnlockedPanel.Init(true, delay, info.SelectionItem.Icon[j].sprite, OnUnlockGalaxyComplete);
							}
						}
					}
				}
			}

			// When no galaxy unlock is shown, the planet and system animations finish after the
			// summed delay; for example, a returned delay of 1.5 plus two system unlocks gives 3.5
			// seconds.
			if (allUnlocked)
			{
				DOVirtual.DelayedCall(delay, OnUnlockPlanetsComplete);
			}
			else if (m_unlockedGalaxyId == -1)
			{
				BottomNavigation.ActivateButtons();
				UpdateStars();
			}
		}

		/// <summary>
		/// Runs after a system change animation; it locks the galaxy buttons while the new system's
		/// planets animate, then restores them in OnUnlockPlanetsComplete.
		/// </summary>
		private void UnlockPlanets()
		{
			foreach (GalaxyInfo galaxyInfo in GalaxyInfos)
			{
				galaxyInfo.SelectionItem.DisableButtons();
			}

			float delay = PlanetSystem.AnimateUnlocking(0f);
			DOVirtual.DelayedCall(delay, OnUnlockPlanetsComplete);
		}

		private void OnUnlockPlanetsComplete()
		{
			BottomNavigation.ActivateButtons();
			foreach (GalaxyInfo galaxyInfo in GalaxyInfos)
			{
				galaxyInfo.SelectionItem.EnableButtons();
			}
			UpdateStars();
		}

		/// <summary>
		/// Callback of UnlockedPanel; the stars are recorded later, through ScrollToSystem,
		/// OnSystemChanged, ChangeSystem, UnlockPlanets and OnUnlockPlanetsComplete, when the
		/// scrolled-to system differs from the last selected one.
		/// </summary>
		private void OnUnlockGalaxyComplete()
		{
			BottomNavigation.ActivateButtons();
			if (PlanetInfo.gameObject.activeSelf)
			{
				PlanetInfo.GetComponent<CanvasGroup>().DOFade(1f, 0.25f);
			}

			ScrollToSystem(m_unlockedSystem);
			// The revealed system is always slot 0 of its galaxy, so its lock animation starts
			// immediately with no delay.
			GalaxyInfos[m_unlockedGalaxyId].SelectionItem.AnimateUnlocking(0, 0f);

			foreach (GalaxyInfo galaxyInfo in GalaxyInfos)
			{
				galaxyInfo.SelectionItem.EnableButtons();
			}
		}

		private void OnSimpleTap(Gesture _gesture)
		{
			// ignore the first touch
			if (m_ignoreFirstTouchOnEnabled)
			{
				m_ignoreFirstTouchOnEnabled = false;
				return;
			}

			// return if gear request is displayed
			if (GearRequesterPanel.gameObject.activeSelf)
				return;

			// return if a dialog is displayed
			if (GameUI.Instance.DialogPanel.gameObject.activeSelf)
				return;

			// return if planet gear selection is displayed
			if (GearSelectionMode)
				return;

			// A tap on empty space clears the selection; a picked object without a PlanetVisual
			// also reaches SelectPlanet as null and resets it.
			GameObject planet = _gesture.GetCurrentPickedObject();
			if (planet == null)
			{
				ResetPlanetSelection();
			}
			else
			{
				SelectPlanet(planet.GetComponent<PlanetVisual>());
			}
		}

		private void SelectPlanet(PlanetVisual _newPlanetVisual)
		{
			if (_newPlanetVisual == null)
			{
				m_lastPlanet = -1;
				ResetPlanetSelection();
				return;
			}

			// Tapping a locked planet only shakes its lock and changes neither the selection nor
			// m_lastPlanet.
			if (_newPlanetVisual.Lock.activeSelf)
			{
				// play lock shake sound
				MasterAudio.PlaySoundAndForget("lever_latch");

				// animate lock when planet is tapped and return
				_newPlanetVisual.Lock.transform.DOKill(true);
				// DOKill(true) first completes any running punch, so rapid taps do not stack scale
				// changes on the lock.
				_newPlanetVisual.Lock.transform.DOPunchScale(Vector3.one * 1.25f, 0.5f, 10).SetDelay(0.1f);
				return;
			}

			// return if click of an already selected planet was done!
			if (PlanetVisual == _newPlanetVisual)
			{
				return;
			}

			// reset old selection
			if (PlanetVisual != null)
			{
				PlanetVisual.ShowSelected(false);
			}

			// set new selection
			MasterAudio.PlaySoundAndForget("ui_select_level");
			// The galaxy strip stays non-interactive while a planet is selected;
			// ResetPlanetSelection makes it interactive again.
			GalaxySelection.interactable = false;

			PlanetVisual = _newPlanetVisual;
			PlanetSystem.ChangePlanetMovement(false);
			Game.Instance.PlanetSelected(PlanetVisual.Data);
			PlanetVisual.ShowSelected(true);
			PlanetInfo.Init(PlanetSystem.SystemData.Name, PlanetVisual.Data);

			// show info
			CanvasGroup planetInfoCanvasGroup = PlanetInfo.GetComponent<CanvasGroup>();
			// Completing a pending fade-out fires its OnComplete, which deactivates the info
			// panel, so this must happen before the panel is activated and faded in.
			planetInfoCanvasGroup.DOKill(true);
			PlanetInfo.gameObject.SetActive(true);
			planetInfoCanvasGroup.alpha = 0f;
			planetInfoCanvasGroup.DOFade(1f, 0.5f);
			ButtonBar.DOFade(0f, 0.25f);

			// change bottom navigation
			ChangeBottomNavigation(true);
			m_lastPlanet = PlanetVisual.Data.Id;
		}

		private void ResetPlanetSelection()
		{
			GalaxySelection.interactable = true;
			ChangeBottomNavigation(false);
			PlanetSystem.ChangePlanetMovement(true);
			// The info panel is deactivated only once its fade-out finishes, in
			// FadeOutPlanetInfoComplete.
			PlanetInfo.GetComponent<CanvasGroup>().DOFade(0f, 0.5f).OnComplete(FadeOutPlanetInfoComplete);
			ButtonBar.DOFade(1f, 0.25f);
			if (PlanetVisual != null)
			{
				PlanetVisual.ShowSelected(false);
			}
			PlanetVisual = null;
		}

		private void ChangeBottomNavigation(bool _play)
		{
			// BottomNavigation is looked up lazily because Start calls this before anything else
			// has set it.
			if (BottomNavigation == null)
			{
				BottomNavigation = GetComponentInChildren<BottomNavigation>();
			}

			Action[] newButtons;
			if (_play)
			{
				// A Play set is chosen: back-to-system while gear selection is shown, otherwise
				// main menu.
				newButtons = GearSelectionMode ? m_buttonsGearSelectionInit : m_buttonsPlanetInit;
				BottomNavigation.rectTransform().anchoredPosition = m_bottomNavigationPositionPlay;
			}
			else
			{
				BottomNavigation.transform.rectTransform().anchoredPosition = m_bottomNavigationPositionNoPlay;
				newButtons = m_buttonsNoPlanetInit;
			}
			// The same array instance means the buttons are already shown, so re-initializing and
			// replaying their show animation is skipped.
			if (m_activeButtons == newButtons)
			{
				return;
			}
			BottomNavigation.InitButtons(newButtons);
			m_activeButtons = newButtons;
			BottomNavigation.ShowButtons();
		}

		private void FadeOutPlanetInfoComplete()
		{
			if (PlanetInfo != null)
			{
				PlanetInfo.gameObject.SetActive(false);
			}
		}

		public void OnGalaxyChanged(int _galaxyId)
		{
			// Selecting the already active galaxy leaves m_oldGalaxy unchanged, so later
			// comparisons still see the last real change.
			if (ActiveGalaxy == _galaxyId) return;
			m_oldGalaxy = ActiveGalaxy;
			ActiveGalaxy = _galaxyId;
			UpdateArrowButtons();
		}

		public void ShowGearRequest()
		{
			// The last argument is true when the player owns no gear; the other panels fade out
			// here and OnGearRequestAction fades them back in.
			GearRequesterPanel.Show(ScriptLocalization.Get("Conquering a planet without gear is dangerous..."), OnGearRequestAction, Game.Instance.Player.PersistentData.Gears.Count == 0);
			BottomNavigation.GetComponent<CanvasGroup>().DOFade(0f, 0.5f);
			GalaxySelection.DOFade(0f, 0.5f);
			GearSelection.GetComponent<CanvasGroup>().DOFade(0f, 0.5f);
			PlanetInfo.GetComponent<CanvasGroup>().DOFade(0f, 0.5f);
		}

		/// <summary>
		/// This is static and finds the panel through GameUI; _action must parse as an int, with 0
		/// starting the level, 1 cancelling and 2 opening a shop, and non-numeric text makes
		/// int.Parse throw.
		/// </summary>
		public static void OnGearRequestAction(string _action)
		{
			// restore all panels
			PlanetSelectionPanel planetSelectionPanel = GameUI.Instance.PlanetSelectionPanel.GetComponent<PlanetSelectionPanel>();
			planetSelectionPanel.BottomNavigation.GetComponent<CanvasGroup>().DOFade(1f, 0.5f);
			planetSelectionPanel.GalaxySelection.DOFade(1f, 0.5f);
			planetSelectionPanel.GearSelection.GetComponent<CanvasGroup>().DOFade(1f, 0.5f);
			planetSelectionPanel.PlanetInfo.GetComponent<CanvasGroup>().DOFade(1f, 0.5f);

			var action = int.Parse(_action);
			switch (action)
			{
				// run without dangerous gear
				case 0:
					StartLevel();
					break;
				// cancel
				case 1:
					break;
				// open gear shop
				case 2:

					// The preview shop is used while paid-mode points are below
					// NeededPointsForPaidMode; from that threshold on the paid shop opens.
					bool canPreview = Game.Instance.Player.PersistentData.PointsForPaidMode < GachaManager.NeededPointsForPaidMode;
					Game.Instance.GameFsm.SetState(canPreview ? Game.STATE_SHOP : Game.STATE_SHOP_PAID);
					break;
			}
		}

		public static void StartLevel()
		{
			PlanetSelectionPanel planetSelectionPanel = GameUI.Instance.PlanetSelectionPanel.GetComponent<PlanetSelectionPanel>();
			// GetComponentInChildren without includeInactive skips inactive objects, so a hidden
			// gear selection panel leaves SelectedGear null.
			GearSelectionPanel gearSelection = planetSelectionPanel.GetComponentInChildren<GearSelectionPanel>();

			if (gearSelection != null)
			{
				Game.Instance.SelectedGear = gearSelection.GetCurrentSelectedGear();
			}
			else
			{
				Game.Instance.SelectedGear = null;
			}

			// Difficulty must be set before tracking, because TrackLevelStart reports
			// Game.Instance.Difficulty.
			SetDifficulty();

			TrackLevelStart();

			Game.Instance.GameFsm.SetState(Game.STATE_PLAYING);
		}

		public static void Button_MainMenu2()
		{
			MasterAudio.PlaySoundAndForget("ui_button_back");
			Game.Instance.GameFsm.SetState(Game.STATE_MAIN_MENU);
		}

		public static void Button_MainMenu3()
		{
			Button_MainMenu2();
		}

		public static void Button_BackToSystem()
		{
			MasterAudio.PlaySoundAndForget("ui_button_back");
			PlanetSelectionPanel planetSelectionPanel = GameUI.Instance.PlanetSelectionPanel.GetComponent<PlanetSelectionPanel>();
			planetSelectionPanel.SetGearSelectionMode(false);
		}

		private static void Button_Play()
		{
			MasterAudio.PlaySoundAndForget("ui_button");

			PlanetSelectionPanel planetSelectionPanel = GameUI.Instance.PlanetSelectionPanel.GetComponent<PlanetSelectionPanel>();

			GearSelectionPanel gearSelection = planetSelectionPanel.GetComponentInChildren<GearSelectionPanel>();
			// In gear selection mode an empty gear choice opens the gear request dialog instead of
			// starting; outside it, tutorial planets start at once and others first enter gear
			// selection.
			if (planetSelectionPanel.GearSelectionMode)
			{
				if (gearSelection.GetCurrentSelectedGear() == null)
				{
					planetSelectionPanel.ShowGearRequest();
				}
				else
				{
					StartLevel();
				}
			}
			else if (Playfield.IsSelectedPlanetTutorial(planetSelectionPanel.PlanetVisual.Data.StoryName))
			{
				StartLevel();
			}
			else if (!planetSelectionPanel.GearSelectionMode)
			{
				planetSelectionPanel.SetGearSelectionMode(true);
			}
		}

		/// <summary>
		/// Replays step up one difficulty until the planet's last one, where they stay; for
		/// example, with 3 difficulties a last result of 1 gives 2, a last result of 2 stays 2, and
		/// an unplayed planet gives 0, each plus the elite bonus.
		/// </summary>
		private static void SetDifficulty()
		{
			PlanetSelectionPanel planetSelectionPanel = GameUI.Instance.PlanetSelectionPanel.GetComponent<PlanetSelectionPanel>();
			PlanetSystemData planetData = planetSelectionPanel.PlanetVisual.Data;
			PersistentPlayerData persistentPlayerData = Game.Instance.Player.PersistentData;

			// NOTE: elite mode increases all difficulties by 2
			int eliteFactor = planetData.Elite ? Game.ELITE_DIFFICULTY : 0;

			// if we have already played this planet, increase difficulty by one
			if (persistentPlayerData.LevelDifficulty.ContainsKey(planetData.Id))
			{
				int lastAchievedDifficulty = persistentPlayerData.LevelDifficulty[planetData.Id];
				if (lastAchievedDifficulty >= planetData.Difficulties - 1)
				{
					Game.Instance.Difficulty = lastAchievedDifficulty + eliteFactor;
				}
				else
				{
					Game.Instance.Difficulty = lastAchievedDifficulty + 1 + eliteFactor;
				}
			}
			else
			{
				Game.Instance.Difficulty = 0 + eliteFactor;
			}
		}

		// we need this for animating, because we animate the canvas group that has the fixed parent not the panel itself
		private void SetGearSelectionMode(bool _activate, bool _kill = false)
		{
			GearSelectionMode = _activate;

			if (_kill)
			{
				return;
			}

			// The canvas group is faded rather than the panel itself; turning the panel off waits
			// for the fade to end in DeactivateGearSelection.
			CanvasGroup canvasGroup = GearSelection.GetComponent<CanvasGroup>();

			if (_activate)
			{
				GearSelection.gameObject.SetActive(true);
				canvasGroup.alpha = 0f;
				canvasGroup.DOFade(1f, 0.5f);
				ChangeBottomNavigation(true);
			}
			else
			{
				ChangeBottomNavigation(false);
				canvasGroup.DOFade(0f, 0.5f).OnComplete(DeactivateGearSelection);
			}
		}

		private void DeactivateGearSelection()
		{
			GearSelection.gameObject.SetActive(false);
		}

		/// <summary>
		/// Systems are read in dictionary enumeration order, and SystemOrGalaxy counts galaxies
		/// from 1; a larger value starts a new galaxy item, an equal value appends to the current
		/// one, and a smaller value throws.
		/// </summary>
		private void InitGalaxyInfos()
		{
			GalaxyInfos = new List<GalaxyInfo>();

			GalaxyInfo galaxyInfo = null;
			foreach (KeyValuePair<int, PlanetSystemData> systemEntry in m_planetSystemDatabase.SystemDatabase)
			{
				if (systemEntry.Value.SystemOrGalaxy > GalaxyInfos.Count)
				{
					galaxyInfo = new GalaxyInfo();
					galaxyInfo.SelectionItem = Utils.InstantiateFromResource<GalaxySelectionItem>("UIPrefabs/UIStatePanels/SubPanels/GalaxyItem", GalaxyScrollRect.content, string.Empty);
					// The item's Galaxy is its 0-based galaxy number, and OnSystemChangedButton
					// uses it to index GalaxyInfos.
					galaxyInfo.SelectionItem.Id = GalaxyInfos.Count;
					galaxyInfo.SelectionItem.Galaxy = systemEntry.Value.SystemOrGalaxy - 1;

					Utils.ResetItemTransform(galaxyInfo.SelectionItem.transform);
					galaxyInfo.SelectionItem.ButtonCallback = OnSystemChangedButton;
					galaxyInfo.SystemData = new List<PlanetSystemData>();
					GalaxyInfos.Add(galaxyInfo);
				}
				else if (systemEntry.Value.SystemOrGalaxy < GalaxyInfos.Count)
				{
					throw new ApplicationException("should never happen!");
				}

				if (galaxyInfo == null)
					throw new ApplicationException("galaxy info should have benn already created");

				galaxyInfo.SystemData.Add(systemEntry.Value);
				galaxyInfo.NumSystems++;

				// Planets whose SystemOrGalaxy equals this system's Id add to the galaxy's planet
				// count, and NumStars keeps the highest star requirement seen.
				foreach (var planet in m_planetSystemDatabase.PlanetDatabase)
				{
					if (planet.Value.SystemOrGalaxy == systemEntry.Value.Id)
					{
						galaxyInfo.NumPlanets++;

						// NOTE: as each planet has its own star count, we need to use the highest one as system star count.
						if (galaxyInfo.NumStars < planet.Value.Stars)
							galaxyInfo.NumStars = planet.Value.Stars;
					}
				}

				// check for other value entries with higher stars
				if (galaxyInfo.NumStars < systemEntry.Value.Stars)
					galaxyInfo.NumStars = systemEntry.Value.Stars;
			}

			// determine amount of all (easy, hard, elite) stars in the game
			NumAllStars = 0;
			foreach (var planetEntry in m_planetSystemDatabase.PlanetDatabase)
			{
				// Each planet contributes one star per difficulty; for example, a planet with 3
				// difficulties adds 3.
				NumAllStars += planetEntry.Value.Difficulties;
			}
		}

		private void OnSystemChangedButton(GalaxySelectionItem _item, int _systemIndex, Vector3 _position)
		{
			PlanetSystemData systemData = GalaxyInfos[_item.Galaxy].SystemData[_systemIndex];
			if (_item.Lock[_systemIndex].activeSelf)
			{
				// A locked system shows a tooltip with its required stars formatted into the
				// localized text instead of opening.
				ToolTip.Show(_position, string.Format(ScriptLocalization.Get(m_unlockStars), systemData.Stars));
				return;
			}

			// if we need to scroll to another galaxy, just call scroll to item
			if (_item.Galaxy != ActiveGalaxy)
			{
				DeactivateAllSystemMarkers();
				OnGalaxyChanged(_item.Galaxy);
				MasterAudio.PlaySoundAndForget("servo_click");
				PlanetSystemData system = m_planetSystemDatabase.SystemDatabase[systemData.Id];
				ScrollToSystem(system);
			}
			else
			{
				OnSystemChanged(_systemIndex, _position);
			}
		}

		private void OnSystemChanged(int _systemIndex, Vector3 _position)
		{
			PlanetSystemData systemData = GalaxyInfos[ActiveGalaxy].SystemData[_systemIndex];
			// NOTE: only reset the markers if the galaxy has changed
			if (ActiveGalaxy != m_oldGalaxy)
			{
				DeactivateAllSystemMarkers();
			}
			// The marker for the tapped slot is set even when the system has not changed.
			GalaxyInfos[ActiveGalaxy].SelectionItem.ActivateMarker(_systemIndex, true);

			// return early if the system has not changed
			PersistentPlayerData persistentPlayerData = Game.Instance.Player.PersistentData;
			int systemId = systemData.Id;
			// The persisted LastSelectedSystem is updated right after the change animation starts,
			// so a repeated tap on the same system returns early.
			if (systemId == persistentPlayerData.LastSelectedSystem) return;

			// change the system with animation
			PlanetSystem.ChangeSystem(systemData, ChangeSystemComplete);
			persistentPlayerData.LastSelectedSystem = systemId;
		}

		private void DeactivateAllSystemMarkers()
		{
			// NOTE: deactivate the markers in all other galaxies.
			for (int i = 0; i < GalaxyInfos.Count; i++)
			{
				if (i != ActiveGalaxy)
				{
					GalaxyInfos[i].SelectionItem.DeactivateAllMarkers();
				}
			}
		}

		private void ChangeSystemComplete()
		{
			// Called when the system change animation ends; it goes on to animate the new system's
			// planet unlocks.
			UnlockPlanets();
		}

		/// <summary>
		/// Selects a system, so that the system is in the middle and maybe reveals an unlock galaxy animation if needed.
		/// </summary>
		/// <param name="_systemData"> The system data of the system to center.</param>
		/// <param name="_init">Determines if the system should be set up, like when the scene is loaded.</param>
		private void ScrollToSystem(PlanetSystemData _systemData, bool _init = false)
		{
			// Finds the galaxy holding the system; a system still needing more stars than earned
			// is not scrolled to, and on init the screen falls back to system 1.
			for (int i = 0; i < GalaxyInfos.Count; i++)
			{
				GalaxyInfo galaxyInfo = GalaxyInfos[i];
				for (int j = 0; j < galaxyInfo.NumSystems; j++)
				{
					if (galaxyInfo.SystemData[j].Id != _systemData.Id) continue;
					// check if unlock animation block needed!
					if (galaxyInfo.SystemData[j].Stars > (int) Game.Instance.Player.PersistentData.NumStarsEarned)
					{
						if (_init)
						{
							// The fallback shows system 1 and marks slot 0 of the active galaxy
							// without scrolling, then runs the same unlock and restore steps as
							// OnScrollComplete.
							var systemData = m_planetSystemDatabase.SystemDatabase[1];
							GalaxyInfos[ActiveGalaxy].SelectionItem.ActivateMarker(0, true);
							PlanetSystem.Init(systemData, m_planetSystemDatabase.PlanetDatabase);
							DOVirtual.DelayedCall(1f, AnimateNewStarsAndRemoveLocks);
							TryToRestoreGearSelection();
						}
						return;
					}
					// The snap scroll goes to galaxy index i and calls OnScrollComplete with the
					// same system and init flag when it finishes.
					m_scrollRectSnap.ScrollTo(i, () => { OnScrollComplete(_systemData, _init); });
				}
			}
		}

		private void UpdateArrowButtons()
		{
			// Each arrow fades out and stops taking input at its end of the strip: the left one at
			// galaxy 0, the right one at galaxy 2.
			SystemArrowLeft.DOFade(ActiveGalaxy == 0 ? 0f : 1f, 0.25f);
			SystemArrowLeft.GetComponent<Button>().interactable = ActiveGalaxy != 0;
			SystemArrowRight.DOFade(ActiveGalaxy == 2 ? 0f : 1f, 0.25f);
			SystemArrowRight.GetComponent<Button>().interactable = ActiveGalaxy != 2;
		}

		private static void TrackLevelStart()
		{
			// The gear id is -1 when no gear is equipped; the event goes to Unity Analytics and
			// Google Analytics.
			int gearId = -1;
			if (Game.Instance.Player.CurrentGear != null)
			{
				gearId = Game.Instance.Player.CurrentGear.Id;
			}
			const string eventName = "LevelStart";
			var data = new Dictionary<string, object> { { "level", Game.Instance.PlanetData.StoryName }, { "gear", gearId }, { "difficulty", Game.Instance.Difficulty }, { "medals", Game.Instance.Player.PersistentData.NumStarsEarned } };
			Analytics.CustomEvent(eventName, data);
			GoogleAnalyticsV4.instance.LogEvent("GameEvent", "LevelStart", "Level", (long)Game.Instance.Planet);
		}


		private void OnScrollComplete(PlanetSystemData _systemData, bool _init)
		{
			// play scroll sound only if the flipped to another galaxy
			if (ActiveGalaxy != m_oldGalaxy)
			{
				MasterAudio.PlaySoundAndForget("servo_click");
				DeactivateAllSystemMarkers();
			}
			UpdateArrowButtons();

			if (_init)
			{
				// Global system ids map to slots within a galaxy by (Id - 1) % NUM_SYSTEMS; for
				// example, with 4 systems per galaxy, system 6 maps to slot 1.
				GalaxyInfos[ActiveGalaxy].SelectionItem.ActivateMarker((_systemData.Id - 1) % GalaxySelectionItem.NUM_SYSTEMS, true);
				PlanetSystem.Init(_systemData, m_planetSystemDatabase.PlanetDatabase);
				DOVirtual.DelayedCall(1f, AnimateNewStarsAndRemoveLocks);
				TryToRestoreGearSelection();
			}
			else
			{
				OnSystemChanged((_systemData.Id - 1) % GalaxySelectionItem.NUM_SYSTEMS, Vector3.zero);
			}
		}

		private void LoadPrefabs()
		{
			// The planet system view is placed under the camera's parent, while the sub-panels are
			// children of this panel; all of them start inactive.
			PlanetSystem = Utils.InstantiateFromResource<PlanetSystemVisuals>("UI/PlanetSystem", Camera.main.transform.parent, "PlanetSystem");
			PlanetInfo = Utils.InstantiateFromResource<PlanetInfo>("UIPrefabs/UIStatePanels/SubPanels/PlanetInfo", transform, "PlanetInfo");
			GearSelection = Utils.InstantiateFromResource<GearSelectionPanel>("UIPrefabs/UIStatePanels/SubPanels/GearSelectionPanel", transform, "GearSelection");
			UnlockedPanel = Utils.InstantiateFromResource<UnlockedPanel>("UIPrefabs/UIStatePanels/SubPanels/UnlockedPanel", transform, "UnlockedPanel");
			GearRequesterPanel = Utils.InstantiateFromResource<GearRequesterPanel>("UIPrefabs/UIStatePanels/SubPanels/GearRequesterPanel", transform, "GearRequester");
			Utils.ResetItemTransform(PlanetInfo.transform);
			Utils.ResetItemTransform(GearSelection.transform);
			Utils.ResetItemTransform(UnlockedPanel.transform);
			Utils.ResetItemTransform(GearRequesterPanel.transform);

			PlanetInfo.GetComponent<RectTransform>().anchoredPosition = m_planetInfoPosition;
			GearSelection.GetComponent<RectTransform>().anchoredPosition = m_gearSelectionPosition;

			PlanetSystem.gameObject.SetActive(false);
			PlanetInfo.gameObject.SetActive(false);
			GearSelection.gameObject.SetActive(false);
			UnlockedPanel.gameObject.SetActive(false);
			GearRequesterPanel.gameObject.SetActive(false);
		}

		private void DestroyPrefabs()
		{
			// Destroys the instantiated sub-panels that still exist, clears their references and
			// then asks Unity to unload unused assets.
			if (PlanetSystem)
				Destroy(PlanetSystem.gameObject);
			if (PlanetInfo)
				Destroy(PlanetInfo.gameObject);
			if (GearSelection)
				Destroy(GearSelection.gameObject);
			if (UnlockedPanel)
				Destroy(UnlockedPanel.gameObject);
			if (GearRequesterPanel)
				Destroy(GearRequesterPanel.gameObject);

			PlanetSystem = null;
			PlanetInfo = null;
			UnlockedPanel = null;
			GearRequesterPanel = null;

			Resources.UnloadUnusedAssets();
		}

		public void SendFeedback()
		{
			FeedbackPanel.gameObject.SetActive(true);
		}

		public void CloseFeedback()
		{
			FeedbackPanel.gameObject.SetActive(false);
		}

		public void OpenHelp()
		{
			HelpPanel.gameObject.SetActive(true);
		}

		public void CloseHelp()
		{
			HelpPanel.gameObject.SetActive(false);
		}

		public void RateGame()
		{
			// Opens the store listing for this app's bundle identifier through the market URI
			// scheme.
			Application.OpenURL("market://details?id=" + Application.bundleIdentifier);
		}

		public void SendEmail()
		{
			FeedbackPanel.gameObject.SetActive(false);
			const string email = "feedback@game-support.example";
			string subject = Uri.EscapeDataString("Feedback NeoWars");
			// Subject and body are URI-escaped for the mailto link, and a null input becomes an
			// empty body.
			string body = Uri.EscapeDataString(FeedbackInput.text ?? string.Empty);
			Application.OpenURL("mailto:" + email + "?subject=" + subject + "&body=" + body);
		}

		public void SendMailWithoutText()
		{
			HelpPanel.gameObject.SetActive(false);
			const string email = "feedback@game-support.example";
			string subject = Uri.EscapeDataString("Feedback NeoWars");
			string body = "";
			Application.OpenURL("mailto:" + email + "?subject=" + subject + "&body=" + body);
		}

		private void OpenGachaDraws()
		{
			// get gear
			m_rewardedGearList.Clear();
			// Large draw counts are halved; for example, 7 draws at or above the big panel size
			// roll 4 times and count 2, 2, 2 and 1, while 6 draws roll 3 times at 2 each; smaller
			// counts roll once per draw.
			foreach (KeyValuePair<int, ObscuredInt> gachaDraw in Game.Instance.Player.PersistentData.GachaDraws)
			{
				// rarity in gacha
				int rarity = gachaDraw.Key;

				// large draw counts are rolled in half and each result is counted twice; an odd
				// one left over is rolled last and counted once
				int drawsToGo = 1;
				var numGachaDraws = (int) gachaDraw.Value;
				if ((int) gachaDraw.Value >= m_showGearRewardBig.PanelSize)
				{
					numGachaDraws = ((int) gachaDraw.Value + 1) / 2;
					drawsToGo = 2;
				}

				// roll them
				for (var i = 0; i < numGachaDraws; i++)
				{
					if (i * 2 + 1 == (int) gachaDraw.Value)
					{
						drawsToGo = 1;
					}
					GearData gearData;
					// Rarity keys below 6 go to DrawGacha as the second argument with 0 first;
					// other keys go first with 0 second.
					if (rarity < 6)
					{
						gearData = GachaManager.Instance.DrawGacha(0, rarity);
					}
					else
					{
						gearData = GachaManager.Instance.DrawGacha(rarity, 0);
					}

					if (m_rewardedGearList.ContainsKey(gearData))
					{
						m_rewardedGearList[gearData] += drawsToGo;
					}
					else
					{
						m_rewardedGearList.Add(gearData, drawsToGo);
					}
				}
			}
			// All pending draws are cleared once rolled, and the result is saved only when the
			// reward panel reports it is done.
			Game.Instance.Player.PersistentData.RemoveAllGachaDraws();

			// The small panel is used when the number of distinct gear fits its PanelSize;
			// otherwise the big panel shows the rewards.
			if (m_rewardedGearList.Count <= m_showGearRewardSmall.PanelSize)
			{
				m_showGearRewardSmall.GetComponent<CanvasGroup>().DOFade(1f, .25f);
				m_showGearRewardSmall.gameObject.SetActive(true);
				m_showGearRewardSmall.Init(m_rewardedGearList, 0, OnOpeningGachasDone);
				CurrentGearReward = m_showGearRewardSmall;
			}
			else
			{
				m_showGearRewardBig.GetComponent<CanvasGroup>().DOFade(1f, .25f);
				m_showGearRewardBig.gameObject.SetActive(true);
				m_showGearRewardBig.Init(m_rewardedGearList, 0, OnOpeningGachasDone);
				CurrentGearReward = m_showGearRewardBig;
			}
		}

		private void OnOpeningGachasDone()
		{
			// Clearing the current reward lets Update offer popups again, and saving persists the
			// gear won and the cleared draws.
			CurrentGearReward = null;
			SaveGameManager.Instance.Save(Game.Instance.Player.PersistentData);
		}

		private void InitGachaDialogs()
		{
			// Each reward panel is created only once, kept hidden and placed at the shared reward
			// position until OpenGachaDraws shows it.
			m_rewardedGearList = new Dictionary<GearData, int>();
			if (m_showGearRewardBig == null)
			{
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
		}

		/// <summary>
		/// Data for one galaxy item: its systems in database order, how many systems and planets it
		/// holds, and the highest star requirement among them.
		/// </summary>
		public class GalaxyInfo
		{
			public List<PlanetSystemData> SystemData;
			public int NumSystems;
			public int NumPlanets;
			public int NumStars;
			public GalaxySelectionItem SelectionItem;
		}
	}
}
