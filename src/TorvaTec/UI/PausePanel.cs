using System;
using DarkTonic.MasterAudio;
using I2.Loc;
using UnityEngine;

namespace TorvaTec.UI
{
	/// <summary>
	/// The pause screen: resume, settings, and quitting the level after a yes/no question. A test
	/// level is resumed or left back to the level editor.
	/// </summary>
	public class PausePanel : MonoBehaviour
	{
		public YesNoRequesterPanel YesNoRequester;

		private static string m_wantToQuitLevel = "Do you really want to quit the level?";

		private readonly Action[] m_buttonMethodsToInit = { Button_Resume, Button_Settings, Button_Quit };

		// the state that was paused, PLAYING or TEST_LEVEL
		private int m_pausedState;

		public static void Button_Resume()
		{
			MasterAudio.PlaySoundAndForget("ui_button");
			Game.Instance.GameFsm.SetState(GameUI.Instance.PausePanel.m_pausedState);
		}

		public static void Button_Settings()
		{
			MasterAudio.PlaySoundAndForget("ui_button");
			Game.Instance.GameFsm.SetState(Game.STATE_SETTINGS);
		}

		public static void Button_Quit()
		{
			MasterAudio.PlaySoundAndForget("ui_button");
			GameUI.Instance.PausePanel.YesNoRequester.Show(ScriptLocalization.Get(m_wantToQuitLevel), QuitLevel, null);
		}

		private static void QuitLevel()
		{
			// the level goes, so the next one loads fresh; a test level is reloaded by the editor
			Game.Instance.DestroyPlayfield();
			bool testLevel = GameUI.Instance.PausePanel.m_pausedState == Game.STATE_TEST_LEVEL;
			Game.Instance.GameFsm.SetState(testLevel ? Game.STATE_LEVEL_EDIT : Game.STATE_PLANET_SELECTION);
		}

		private void Start()
		{
			BottomNavigation bottomNavigation = GetComponentInChildren<BottomNavigation>();
			bottomNavigation.InitButtons(m_buttonMethodsToInit);
			bottomNavigation.ShowButtons();
		}

		private void OnEnable()
		{
			// coming back from the settings keeps the state paused before
			if (Game.Instance.GameFsm.GetLastState() != Game.STATE_SETTINGS)
			{
				m_pausedState = Game.Instance.GameFsm.GetLastState();
			}
			YesNoRequester.Hide();
		}
	}
}
