/*
 * Keeps the latest question's text and answer actions; the buttons, wired once in Awake, read them
 * when clicked, so each Show replaces the previous actions.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorvaTec.UI
{
	/// <summary>
	/// Asks a yes/no question; either answer hides the panel and then calls its action.
	/// </summary>
	public class YesNoRequesterPanel : MonoBehaviour
	{
		public TextMeshProUGUI Text;
		public Button Button_Yes;
		public Button Button_No;

		private Action m_yesAction;
		private Action m_noAction;

		private void Awake()
		{
			Button_Yes.onClick.AddListener(() => Answer(m_yesAction));
			Button_No.onClick.AddListener(() => Answer(m_noAction));
		}

		public void Show(string _text, Action _yes, Action _no)
		{
			Text.text = _text;
			m_yesAction = _yes;
			m_noAction = _no;
			gameObject.SetActive(true);
		}

		public void Hide()
		{
			gameObject.SetActive(false);
		}

		private void Answer(Action _action)
		{
			// Hiding first lets an action that calls Show again keep the panel open; a null
			// action, as PausePanel passes for no, only hides it.
			Hide();
			if (_action != null)
			{
				_action();
			}
		}
	}
}
