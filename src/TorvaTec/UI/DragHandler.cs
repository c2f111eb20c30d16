using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

namespace TorvaTec.UI
{
	/// <summary>
	/// Moves a card with the pointer while it is dragged and plays it where it is dropped; plays
	/// the card's appear and use animations.
	/// </summary>
	public class DragHandler : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		public const float APPEAR_DELAY = 0.1f;

		private Vector3 m_slotPosition;

		public void OnBeginDrag(PointerEventData _eventData)
		{
			transform.DOKill(true);
			m_slotPosition = transform.position;
		}

		public void OnDrag(PointerEventData _eventData)
		{
			transform.position = _eventData.position;
		}

		/// <summary>
		/// The card goes back to its slot; dropped on a fitting target it is played there.
		/// </summary>
		public void OnEndDrag(PointerEventData _eventData)
		{
			transform.DOMove(m_slotPosition, 0.25f).SetEase(Ease.OutCubic);
			Game.Instance.Player.PlayCard(GetComponent<PlayCardHandler>(), _eventData.position);
		}

		/// <summary>
		/// Scales the card in, the slot index staggering the cards.
		/// </summary>
		public void Appear(int _index)
		{
			transform.DOKill(true);
			GetComponent<CanvasGroup>().alpha = 1f;
			transform.localScale = Vector3.one;
			transform.DOScale(0f, 0.25f).From().SetDelay(_index * APPEAR_DELAY).SetEase(Ease.OutBack);
		}

		/// <summary>
		/// Punches the card and fades it out, then calls back.
		/// </summary>
		public void PlayUseAnimation(Action _callback)
		{
			transform.DOKill(true);
			CanvasGroup canvasGroup = GetComponent<CanvasGroup>();
			transform.DOPunchScale(Vector3.one * 0.25f, 0.5f, 10);
			canvasGroup.DOFade(0f, 0.5f).OnComplete(() =>
			{
				canvasGroup.alpha = 1f;
				_callback();
			});
		}
	}
}
