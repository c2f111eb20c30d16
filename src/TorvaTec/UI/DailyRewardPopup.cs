using System;
using DarkTonic.MasterAudio;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorvaTec.UI
{
	/// <summary>
	/// The daily reward: OK grants gear draws, stamps the time of the reward and opens the draws.
	/// </summary>
	public class DailyRewardPopup : MonoBehaviour
	{
		// the draws of one daily reward, by the rarity key of PersistentPlayerData.GachaDraws
		public int RewardRarity = 0;
		public int RewardDraws = 1;
		public TextMeshProUGUI Text;
		public Button Button_Collect;

		private static string m_rewardText = "Your daily reward: {0} gear draws";

		private Action m_openGachaCallback;

		private void Awake()
		{
			Button_Collect.onClick.AddListener(OkButton);
		}

		public void Show(Action _openGachas)
		{
			m_openGachaCallback = _openGachas;
			Text.text = string.Format(ScriptLocalization.Get(m_rewardText), RewardDraws);
			gameObject.SetActive(true);
		}

		public void OkButton()
		{
			MasterAudio.PlaySoundAndForget("ui_button");
			PersistentPlayerData data = Game.Instance.Player.PersistentData;
			// milliseconds since DateTime.MinValue in local time, as Game.CheckForDailyRewardPopup reads it
			data.LastDailyReward = (long) (DateTime.Now - DateTime.MinValue).TotalMilliseconds;
			data.AddGachaDraws(RewardRarity, RewardDraws);
			SaveGameManager.Instance.Save(data);

			gameObject.SetActive(false);
			GameUI.Instance.HideUI(false);
			if (m_openGachaCallback != null)
			{
				m_openGachaCallback();
			}
			m_openGachaCallback = null;
		}
	}
}
