/*
 * Steps through a dialog's lines, each Continue press showing the next line's localized speaker,
 * text and portrait. Passing the last line clears the dialog, which turns DialogActive false, and
 * hides the panel.
 */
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
	/// Shows a story dialog line by line over the current panel; it hides after the last line.
	/// </summary>
	public class DialogPanel : MonoBehaviour
	{
		public TextMeshProUGUI SpeakerLabel;
		public TextMeshProUGUI Text;
		public Image Portrait;
		public Button Button_Continue;

		private DialogData m_dialog;
		private int m_line;

		public bool DialogActive
		{
			get { return m_dialog != null; }
		}

		private void Awake()
		{
			Button_Continue.onClick.AddListener(AdvanceDialog);
		}

		public void Show(DialogData _dialog)
		{
			m_dialog = _dialog;
			m_line = -1;
			gameObject.SetActive(true);
			AdvanceDialog();
		}

		public void AdvanceDialog()
		{
			m_line++;
			// A dialog with no lines hides at once, before any sound plays.
			if (m_line >= m_dialog.Lines.Count)
			{
				m_dialog = null;
				gameObject.SetActive(false);
				return;
			}
			MasterAudio.PlaySoundAndForget("ui_button");
			DialogLine line = m_dialog.Lines[m_line];
			SpeakerLabel.text = ScriptLocalization.Get(line.Speaker);
			Text.text = ScriptLocalization.Get(line.Text);
			Portrait.sprite = SpriteManager.Instance.GetSprite(line.Portrait);
		}
	}
}
