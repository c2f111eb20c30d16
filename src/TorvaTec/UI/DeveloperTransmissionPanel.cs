using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.UI;

namespace TorvaTec.UI
{
	/// <summary>
	/// The transmission shown once the paid mode points are reached; OK marks it seen and opens
	/// the paid shop.
	/// </summary>
	public class DeveloperTransmissionPanel : MonoBehaviour
	{
		public Button Button_Ok;

		private void Awake()
		{
			Button_Ok.onClick.AddListener(OnOkButton);
		}

		public void OnOkButton()
		{
			MasterAudio.PlaySoundAndForget("ui_button");
			Game.Instance.Player.PersistentData.DeveloperTransmission = true;
			SaveGameManager.Instance.Save(Game.Instance.Player.PersistentData);
			Game.Instance.GameFsm.SetState(Game.STATE_SHOP_PAID);
		}
	}
}
