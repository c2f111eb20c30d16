using DG.Tweening;
using I2.Loc;
using TMPro;
using UnityEngine;

namespace TorvaTec.UI
{
	/// <summary>
	/// Tells which card was played over a position of the playfield, then fades out and frees
	/// itself for the next card.
	/// </summary>
	public class InfoBar : MonoBehaviour
	{
		public TextMeshProUGUI CardLabel;
		public float ShowDuration = 2f;

		public void Show(Vector3 _position, CardData _cardData, int _playerId)
		{
			transform.position = Camera.main.WorldToScreenPoint(_position);
			CardLabel.text = ScriptLocalization.Get(_cardData.Name);
			CardLabel.color = GraphicManager.Instance.PlayerColors[_playerId];
			CanvasGroup canvasGroup = GetComponent<CanvasGroup>();
			canvasGroup.DOKill();
			canvasGroup.alpha = 1f;
			gameObject.SetActive(true);
			canvasGroup.DOFade(0f, 0.5f).SetDelay(ShowDuration).OnComplete(() => gameObject.SetActive(false));
		}
	}
}
