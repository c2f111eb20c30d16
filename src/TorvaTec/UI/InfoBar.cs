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
		public const float FADE_DURATION = 0.5f;

		public TextMeshProUGUI CardLabel;
		public float ShowDuration = 2f;

		private float m_hideTime;

		private void Awake()
		{
			gameObject.SetActive(false);
		}

		public void Show(Vector3 _position, CardData _cardData, int _playerId)
		{
			transform.position = Camera.main.WorldToScreenPoint(_position);
			CardLabel.text = ScriptLocalization.Get(_cardData.Name);
			CardLabel.color = GraphicManager.Instance.PlayerColors[_playerId];
			CanvasGroup canvasGroup = GetComponent<CanvasGroup>();
			canvasGroup.DOKill();
			canvasGroup.alpha = 1f;
			gameObject.SetActive(true);
			canvasGroup.DOFade(0f, FADE_DURATION).SetDelay(ShowDuration);
			m_hideTime = Time.time + ShowDuration + FADE_DURATION;
		}

		/// <summary>
		/// Hidden by time, so a bar whose fade was killed with the level is freed too.
		/// </summary>
		private void Update()
		{
			if (Time.time >= m_hideTime)
			{
				gameObject.SetActive(false);
			}
		}
	}
}
