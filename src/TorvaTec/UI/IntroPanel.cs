using System;
using DarkTonic.MasterAudio;
using GarneRa;
using I2.Loc;
using TMPro;
using TorvaTec.Story;
using UnityEngine;
using UnityEngine.UI;

namespace TorvaTec.UI
{
	/// <summary>
	/// Shows the intro page by page; the next button turns the page, and after the last one the
	/// intro counts as watched and is saved.
	/// </summary>
	public class IntroPanel : MonoBehaviour
	{
		public TextMeshProUGUI Text;
		public Image Picture;
		public Button Button_Next;

		private DialogData m_introData;
		private Action m_doneCallback;
		private int m_page;

		private void Awake()
		{
			Button_Next.onClick.AddListener(OnNextButton);
		}

		public void Init(DialogData _introData, Action _doneCallback)
		{
			m_introData = _introData;
			m_doneCallback = _doneCallback;
			m_page = -1;
			OnNextButton();
		}

		public void OnNextButton()
		{
			m_page++;
			if (m_introData == null || m_page >= m_introData.Lines.Count)
			{
				m_doneCallback();
				SaveGameManager.Instance.Save(Game.Instance.Player.PersistentData);
				return;
			}
			if (m_page > 0)
			{
				MasterAudio.PlaySoundAndForget("ui_button");
			}
			DialogLine page = m_introData.Lines[m_page];
			Text.text = ScriptLocalization.Get(page.Text);
			Picture.sprite = SpriteManager.Instance.GetSprite(page.Portrait);
		}
	}
}
