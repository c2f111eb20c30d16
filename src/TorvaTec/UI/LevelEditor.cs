using System;
using DarkTonic.MasterAudio;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorvaTec.UI
{
	/// <summary>
	/// The level editor's panel over the editor playfield: test the test level, with or without
	/// the boosters' card list, or go back to the main menu.
	/// </summary>
	public class LevelEditor : MonoBehaviour
	{
		public const string TEST_LEVEL_NAME = "TestLevel";

		public Toggle BoosterToggle;
		public TextMeshProUGUI LevelLabel;

		private readonly Action[] m_buttonMethodsToInit = { Button_TestLevel, Button_MainMenu };

		// the card list is shown while testing with boosters
		public bool TestWithBooster
		{
			get { return BoosterToggle.isOn; }
		}

		public static void Button_TestLevel()
		{
			MasterAudio.PlaySoundAndForget("ui_button");
			Game.Instance.GameFsm.SetState(Game.STATE_TEST_LEVEL);
		}

		public static void Button_MainMenu()
		{
			MasterAudio.PlaySoundAndForget("ui_button_back");
			Game.Instance.GameFsm.SetState(Game.STATE_MAIN_MENU);
		}

		/// <summary>
		/// Called each time the editor is entered, before the test level is loaded again.
		/// </summary>
		public void Init()
		{
			LevelLabel.text = Game.Instance.AutoLoadTestLevel ? TEST_LEVEL_NAME : string.Empty;
		}

		private void Start()
		{
			BottomNavigation bottomNavigation = GetComponentInChildren<BottomNavigation>();
			bottomNavigation.InitButtons(m_buttonMethodsToInit);
			bottomNavigation.ShowButtons();
		}
	}
}
