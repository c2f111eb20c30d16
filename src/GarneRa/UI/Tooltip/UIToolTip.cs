using TMPro;
using UnityEngine;

namespace GarneRa.UI.Tooltip
{
	/// <summary>
	/// A tooltip shown at a position with a text; it hides itself ShowDuration seconds later.
	/// </summary>
	public class UIToolTip : MonoBehaviour
	{
		public TextMeshProUGUI Text;
		public float ShowDuration = 3f;

		private float m_hideTime;

		public void Show(Vector3 _position, string _text)
		{
			transform.position = _position;
			Text.text = _text;
			m_hideTime = Time.time + ShowDuration;
			gameObject.SetActive(true);
		}

		/// <summary>
		/// Also hides a tooltip that was never shown at its first update.
		/// </summary>
		void Update()
		{
			if (Time.time >= m_hideTime)
			{
				gameObject.SetActive(false);
			}
		}
	}
}
