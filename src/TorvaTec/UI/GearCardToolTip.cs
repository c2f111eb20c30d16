using System.Collections.Generic;
using I2.Loc;
using TMPro;
using UnityEngine;

namespace TorvaTec.UI
{
	/// <summary>
	/// Shows a gear's name and its cards with their counts at a position, until it is hidden.
	/// </summary>
	public class GearCardToolTip : MonoBehaviour
	{
		public TextMeshProUGUI NameLabel;
		public TextMeshProUGUI CardsLabel;

		private void Awake()
		{
			gameObject.SetActive(false);
		}

		public void Show(GearData _gear, Vector3 _position)
		{
			transform.position = _position;
			NameLabel.text = ScriptLocalization.Get(_gear.Name);
			string cards = string.Empty;
			foreach (KeyValuePair<string, int> card in _gear.CardCounts)
			{
				cards += card.Value + "x " + ScriptLocalization.Get(card.Key) + "\n";
			}
			CardsLabel.text = cards;
			gameObject.SetActive(true);
		}
	}
}
