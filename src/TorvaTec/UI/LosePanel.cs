using System;
using DarkTonic.MasterAudio;
using UnityEngine;

namespace TorvaTec.UI
{
	/// <summary>
	/// The level failed screen: back leads to the map.
	/// </summary>
	public class LosePanel : MonoBehaviour
	{
		private readonly Action[] m_buttonMethodsToInit = { Button_Back };

		public static void Button_Back()
		{
			MasterAudio.PlaySoundAndForget("ui_button_back");
			// the lost level goes, so the next one loads fresh
			Game.Instance.DestroyPlayfield();
			Game.Instance.GameFsm.SetState(Game.STATE_PLANET_SELECTION);
		}

		private void Start()
		{
			BottomNavigation bottomNavigation = GetComponentInChildren<BottomNavigation>();
			bottomNavigation.InitButtons(m_buttonMethodsToInit);
			bottomNavigation.ShowButtons();
		}
	}
}
