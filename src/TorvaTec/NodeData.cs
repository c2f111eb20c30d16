using UnityEngine;

namespace TorvaTec
{
	/// <summary>
	/// A node's stats. The Orig values are the level's; the current values are the Orig values with
	/// the modifiers of the node's upgrade, booster and debuff cards applied as factors (1 + value),
	/// the CONNECTIONS modifier as a count.
	/// </summary>
	public class NodeData : MonoBehaviour
	{
		/// <summary>
		/// Seconds per virus produced; lower is faster.
		/// </summary>
		public float ProdSpeed = 1f;
		public float Attack = 1f;
		public float Defense = 1f;
		/// <summary>
		/// The most viruses the node produces up to and holds.
		/// </summary>
		public int Space = 50;
		/// <summary>
		/// World units per second a sent virus travels along a link.
		/// </summary>
		public float LineSpeed = 10f;
		/// <summary>
		/// Seconds between two viruses sent along a link; lower is faster.
		/// </summary>
		public float SendSpeed = 0.5f;
		public int MaxConnections = 2;

		public Node Node { get; set; }

		public float OrigProdSpeed { get; private set; }
		public float OrigAttack { get; private set; }
		public float OrigDefense { get; private set; }
		public int OrigSpace { get; private set; }
		public float OrigLineSpeed { get; private set; }
		public float OrigSendSpeed { get; private set; }
		public int OrigMaxConnections { get; private set; }

		public CardData CardBooster { get; private set; }
		public CardData CardDebuff { get; private set; }
		public CardData CardUpgrade { get; private set; }
		/// <summary>
		/// Seconds left of the booster; the city counts it down while playing.
		/// </summary>
		public float BoosterDuration { get; set; }
		public float DebuffDuration { get; set; }

		private void Awake()
		{
			StoreOriginalValues();
		}

		/// <summary>
		/// Takes the current stats as the node's own, e.g. after a level set them.
		/// </summary>
		public void StoreOriginalValues()
		{
			OrigProdSpeed = ProdSpeed;
			OrigAttack = Attack;
			OrigDefense = Defense;
			OrigSpace = Space;
			OrigLineSpeed = LineSpeed;
			OrigSendSpeed = SendSpeed;
			OrigMaxConnections = MaxConnections;
		}

		/// <summary>
		/// 1 for the node's own space; a storage upgrade of +50% gives 1.5.
		/// </summary>
		public float GetContainerScale()
		{
			return Space / (float)OrigSpace;
		}

		public void SetBooster(CardData _card)
		{
			CardBooster = _card;
			BoosterDuration = _card != null ? _card.Duration : 0f;
			UpdateStats();
		}

		public void SetDebuff(CardData _card)
		{
			CardDebuff = _card;
			DebuffDuration = _card != null ? _card.Duration : 0f;
			UpdateStats();
		}

		public void SetUpgrade(CardData _card)
		{
			CardUpgrade = _card;
			UpdateStats();
		}

		private void UpdateStats()
		{
			ProdSpeed = OrigProdSpeed;
			Attack = OrigAttack;
			Defense = OrigDefense;
			Space = OrigSpace;
			LineSpeed = OrigLineSpeed;
			SendSpeed = OrigSendSpeed;
			MaxConnections = OrigMaxConnections;

			ApplyModifiers(CardUpgrade);
			ApplyModifiers(CardBooster);
			ApplyModifiers(CardDebuff);
		}

		private void ApplyModifiers(CardData _card)
		{
			if (_card == null || _card.Effect != CardData.EffectEnum.NODE_DATA)
				return;

			foreach (var _modifier in _card.Modifiers)
			{
				float factor = 1f + _modifier.Value;
				switch (_modifier.Key)
				{
					case CardData.ModifierEnum.PRODUCTION:
						ProdSpeed /= factor;
						break;
					case CardData.ModifierEnum.ATTACK:
						Attack *= factor;
						break;
					case CardData.ModifierEnum.DEFENSE:
						Defense *= factor;
						break;
					case CardData.ModifierEnum.STORAGE:
						Space = Mathf.RoundToInt(Space * factor);
						break;
					case CardData.ModifierEnum.SPEED:
						SendSpeed /= factor;
						LineSpeed *= factor;
						break;
					case CardData.ModifierEnum.CONNECTIONS:
						MaxConnections += (int)_modifier.Value;
						break;
				}
			}
		}
	}
}
