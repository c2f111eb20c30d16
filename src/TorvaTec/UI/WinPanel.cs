using System;
using DarkTonic.MasterAudio;
using TMPro;
using UnityEngine;

namespace TorvaTec.UI
{
	/// <summary>
	/// The level succeeded screen: the stars and the coins won; next leads back to the map.
	/// </summary>
	public class WinPanel : MonoBehaviour
	{
		public TextMeshProUGUI StarsLabel;
		public TextMeshProUGUI CoinsLabel;

		private readonly Action[] m_buttonMethodsToInit = { Button_Next };

		// coins of this win, set by the game before the panel shows
		public int RewardedCoins { get; set; }

		public static void Button_Next()
		{
			MasterAudio.PlaySoundAndForget("ui_button");
			// the finished level goes, so the next one loads fresh
			Game.Instance.DestroyPlayfield();
			Game.Instance.GameFsm.SetState(Game.STATE_PLANET_SELECTION);
		}

		private void Start()
		{
			BottomNavigation bottomNavigation = GetComponentInChildren<BottomNavigation>();
			bottomNavigation.InitButtons(m_buttonMethodsToInit);
			bottomNavigation.ShowButtons();
		}

		private void OnEnable()
		{
			StarsLabel.text = Game.Instance.Player.PersistentData.NumStarsEarned.ToString();
			CoinsLabel.text = "+" + RewardedCoins;
		}

		private void OnDisable()
		{
			RewardedCoins = 0;
		}
	}
}
