using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorvaTec.UI
{
	/// <summary>
	/// Asks before a level is played without gear. The answers are "0" play without gear, "1"
	/// cancel and "2" open the shop; the hint shows when the player has no gear at all.
	/// </summary>
	public class GearRequesterPanel : MonoBehaviour
	{
		public TextMeshProUGUI Text;
		public GameObject NoGearHint;
		public Button Button_PlayWithoutGear;
		public Button Button_Cancel;
		public Button Button_Shop;

		private Action<string> m_action;

		private void Awake()
		{
			Button_PlayWithoutGear.onClick.AddListener(() => OnButton("0"));
			Button_Cancel.onClick.AddListener(() => OnButton("1"));
			Button_Shop.onClick.AddListener(() => OnButton("2"));
		}

		public void Show(string _text, Action<string> _action, bool _noGear)
		{
			Text.text = _text;
			m_action = _action;
			NoGearHint.SetActive(_noGear);
			gameObject.SetActive(true);
		}

		public void OnButton(string _id)
		{
			gameObject.SetActive(false);
			m_action(_id);
		}
	}
}
