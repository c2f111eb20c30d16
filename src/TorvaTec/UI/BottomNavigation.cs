/*
 * Builds a row of buttons from a set of actions, reusing buttons from earlier sets and making one
 * from the NavigationButton prefab only when the pool runs short; buttons past the set are hidden.
 * Fading acts on the row's CanvasGroup, while interactability is set per button.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using GarneRa.utility;
using UnityEngine;
using UnityEngine.UI;

namespace TorvaTec.UI
{
	/// <summary>
	/// The bottom row of a panel: one button per action, each named after its action's method
	/// (e.g. Button_Start). The buttons are reused when a new set is given.
	/// </summary>
	public class BottomNavigation : MonoBehaviour
	{
		private readonly List<Button> m_buttons = new List<Button>();

		public void InitButtons(Action[] _actions)
		{
			for (int i = 0; i < _actions.Length; i++)
			{
				// The pool grows only when i reaches its count; e.g. three pooled buttons and five
				// actions add two.
				if (i == m_buttons.Count)
				{
					m_buttons.Add(Utils.InstantiateFromResource<Button>("UIPrefabs/UIStatePanels/SubPanels/NavigationButton", transform, string.Empty));
				}
				Action action = _actions[i];
				Button button = m_buttons[i];
				button.name = action.Method.Name;
				// Clearing first keeps a reused button from also running an earlier set's action.
				button.onClick.RemoveAllListeners();
				button.onClick.AddListener(() => action());
				button.gameObject.SetActive(true);
			}
			for (int i = _actions.Length; i < m_buttons.Count; i++)
			{
				m_buttons[i].gameObject.SetActive(false);
			}
		}

		public void ShowButtons()
		{
			FadeButtons(true);
		}

		public void HideButtons()
		{
			FadeButtons(false);
		}

		public void ActivateButtons()
		{
			SetButtonsInteractable(true);
		}

		public void DeactivateButtons()
		{
			SetButtonsInteractable(false);
		}

		private void FadeButtons(bool _show)
		{
			CanvasGroup canvasGroup = GetComponent<CanvasGroup>();
			// Killing the running fade lets the new one take over; interactable changes at once,
			// not at the fade's end.
			canvasGroup.DOKill();
			canvasGroup.interactable = _show;
			canvasGroup.DOFade(_show ? 1f : 0f, Game.FADE_SPEED);
		}

		private void SetButtonsInteractable(bool _interactable)
		{
			foreach (Button button in m_buttons)
			{
				button.interactable = _interactable;
			}
		}
	}
}
