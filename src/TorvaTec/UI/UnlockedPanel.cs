using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace TorvaTec.UI
{
	/// <summary>
	/// Announces a newly unlocked galaxy: it fades in after a delay with the galaxy's icon, stays
	/// for ShowDuration seconds, fades out and then calls back.
	/// </summary>
	public class UnlockedPanel : MonoBehaviour
	{
		public Image Icon;
		public float ShowDuration = 2f;

		public void Init(bool _show, float _delay, Sprite _sprite, Action _callback)
		{
			CanvasGroup canvasGroup = GetComponent<CanvasGroup>();
			canvasGroup.DOKill();
			if (!_show)
			{
				gameObject.SetActive(false);
				return;
			}

			Icon.sprite = _sprite;
			canvasGroup.alpha = 0f;
			gameObject.SetActive(true);
			canvasGroup.DOFade(1f, 0.5f).SetDelay(_delay).OnComplete(() =>
				canvasGroup.DOFade(0f, 0.5f).SetDelay(ShowDuration).OnComplete(() =>
				{
					gameObject.SetActive(false);
					_callback();
				}));
		}
	}
}
