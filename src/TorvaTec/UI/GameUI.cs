using System;
using System.Collections;
using DG.Tweening;
using GarneRa.FSM;
using GarneRa.utility;
using TorvaTec.Story;
using UnityEngine;

namespace TorvaTec.UI
{
	/// <summary>
	/// The UI root: shows the panel of each game state and the popups above them. A state's panel
	/// is made from its prefab the first time it is needed and is kept afterwards.
	/// </summary>
	public class GameUI : MonoBehaviour
	{
		public const string PANEL_PATH = "UIPrefabs/UIStatePanels/";

		private static GameUI m_instance;

		public DialogPanel DialogPanel;
		public RatingPopup RatingPopup;
		public DailyRewardPopup DailyRewardPopup;

		private CanvasGroup m_splashPanel;
		private IntroPanel m_introPanel;
		private MainMenuPanel m_mainMenuPanel;
		private PlanetSelectionPanel m_planetSelectionPanel;
		private SettingsPanel m_settingsPanel;
		private ShopPanel m_shopPanel;
		private ShopPanelPaid m_shopPaidPanel;
		private DeveloperTransmissionPanel m_developerTransmissionPanel;
		private PlayingPanel m_playingPanel;
		private PausePanel m_pausePanel;
		private LosePanel m_levelFailedPanel;
		private WinPanel m_levelSucceededPanel;
		private LevelEditor m_levelEditorPanel;

		public static GameUI Instance
		{
			get { return m_instance != null ? m_instance : (m_instance = FindObjectOfType<GameUI>()); }
		}

		// the canvas group of the panel of the current state
		public CanvasGroup CurrentPanel { get; private set; }

		public IntroPanel IntroPanel { get { return m_introPanel; } }
		public PlanetSelectionPanel PlanetSelectionPanel { get { return m_planetSelectionPanel; } }
		public PlayingPanel PlayingPanel { get { return m_playingPanel; } }
		public PausePanel PausePanel { get { return m_pausePanel; } }
		public ShopPanel ShopPanel { get { return m_shopPanel; } }
		public ShopPanelPaid ShopPaidPanel { get { return m_shopPaidPanel; } }
		public DeveloperTransmissionPanel DeveloperTransmissionPanel { get { return m_developerTransmissionPanel; } }
		public LevelEditor LevelEditorPanel { get { return m_levelEditorPanel; } }

		// made hidden on first use, as the rewards are written to it before its state shows it
		public WinPanel LevelSuceededPanel
		{
			get
			{
				if (m_levelSucceededPanel == null)
				{
					LoadPanel(ref m_levelSucceededPanel, "WinPanel").gameObject.SetActive(false);
				}
				return m_levelSucceededPanel;
			}
		}

		private void Awake()
		{
			m_instance = this;
			DialogPanel.gameObject.SetActive(false);
			RatingPopup.gameObject.SetActive(false);
			DailyRewardPopup.gameObject.SetActive(false);
		}

		public void Splash(int _event, bool _fade)
		{
			ChangePanel(ref m_splashPanel, "SplashPanel", _event, _fade);
		}

		public void Intro(int _event, bool _fade)
		{
			ChangePanel(ref m_introPanel, "IntroPanel", _event, _fade);
		}

		public void RemoveIntro()
		{
			if (m_introPanel != null)
			{
				Destroy(m_introPanel.gameObject);
			}
			m_introPanel = null;
		}

		public void MainMenu(int _event, bool _fade)
		{
			ChangePanel(ref m_mainMenuPanel, "MainMenuPanel", _event, _fade);
		}

		public void PlanetMap(int _event, bool _fade)
		{
			ChangePanel(ref m_planetSelectionPanel, "PlanetSelectionPanel", _event, _fade);
		}

		public void Settings(int _event, bool _fade)
		{
			ChangePanel(ref m_settingsPanel, "SettingsPanel", _event, _fade);
		}

		public void Shop(int _event, bool _fade)
		{
			ChangePanel(ref m_shopPanel, "ShopPanel", _event, _fade);
		}

		public void ShopPaid(int _event, bool _fade)
		{
			ChangePanel(ref m_shopPaidPanel, "ShopPanelPaid", _event, _fade);
		}

		public void DeveloperTransmission(int _event, bool _fade)
		{
			ChangePanel(ref m_developerTransmissionPanel, "DeveloperTransmissionPanel", _event, _fade);
		}

		public void Playing(int _event, bool _fade)
		{
			ChangePanel(ref m_playingPanel, "PlayingPanel", _event, _fade);
		}

		public void Pause(int _event, bool _fade)
		{
			ChangePanel(ref m_pausePanel, "PausePanel", _event, _fade);
		}

		public void LevelFailed(int _event, bool _fade)
		{
			ChangePanel(ref m_levelFailedPanel, "LosePanel", _event, _fade);
		}

		public void LevelSucceeded(int _event, bool _fade)
		{
			ChangePanel(ref m_levelSucceededPanel, "WinPanel", _event, _fade);
		}

		public void LevelEdit(int _event)
		{
			ChangePanel(ref m_levelEditorPanel, "LevelEditorPanel", _event, false);
		}

		/// <summary>
		/// Fades the current state's panel out (true) or back in (false) while a popup is shown.
		/// </summary>
		public void HideUI(bool _hide)
		{
			CurrentPanel.DOKill();
			CurrentPanel.interactable = !_hide;
			CurrentPanel.DOFade(_hide ? 0f : 1f, Game.FADE_SPEED);
		}

		public void ShowDialog(DialogData _dialogData)
		{
			DialogPanel.Show(_dialogData);
		}

		public void ShowRatingPopup(Action _openGachaDraws)
		{
			HideUI(true);
			RatingPopup.Show(_openGachaDraws);
		}

		public void ShowDailyRewardPopup(Action _openGachaDraws)
		{
			HideUI(true);
			DailyRewardPopup.Show(_openGachaDraws);
		}

		private T LoadPanel<T>(ref T _panel, string _name) where T : Component
		{
			if (_panel == null)
			{
				_panel = Utils.InstantiateFromResource<T>(PANEL_PATH + _name, transform, _name);
			}
			return _panel;
		}

		/// <summary>
		/// Shows the panel on ON_ENTER and hides it on ON_LEAVE, fading its canvas group if asked.
		/// </summary>
		private void ChangePanel<T>(ref T _panel, string _name, int _event, bool _fade) where T : Component
		{
			GameObject panel = LoadPanel(ref _panel, _name).gameObject;
			CanvasGroup canvasGroup = panel.GetComponent<CanvasGroup>();
			canvasGroup.DOKill();
			if (_event == FSM.ON_ENTER)
			{
				CurrentPanel = canvasGroup;
				canvasGroup.interactable = true;
				canvasGroup.alpha = _fade ? 0f : 1f;
				panel.SetActive(true);
				if (_fade)
				{
					canvasGroup.DOFade(1f, Game.FADE_SPEED);
				}
			}
			else if (_event == FSM.ON_LEAVE)
			{
				canvasGroup.interactable = false;
				if (_fade)
				{
					canvasGroup.DOFade(0f, Game.FADE_SPEED);
					StartCoroutine(HideAfterFade(canvasGroup));
				}
				else
				{
					panel.SetActive(false);
				}
			}
		}

		/// <summary>
		/// Hides a faded out panel by time rather than by the fade's end, as leaving a level kills
		/// all tweens; a panel entered again meanwhile stays.
		/// </summary>
		private IEnumerator HideAfterFade(CanvasGroup _panel)
		{
			yield return new WaitForSeconds(Game.FADE_SPEED);
			if (_panel != CurrentPanel)
			{
				_panel.gameObject.SetActive(false);
			}
		}
	}
}
