using System.Collections.Generic;
using TorvaTec.UI;
using UnityEngine;

namespace TorvaTec
{
	/// <summary>
	/// A computer opponent. Once a second it rates the cities (CityAiData) and lets each of its
	/// landed cities do one thing, by the thresholds of its AiControlData: keep its viruses when
	/// hard pressed, counter an attacker, stop a support or an attack it can no longer afford,
	/// support a friend, take a neutral city or attack an enemy. Every CARD_INTERVAL seconds it plays
	/// a card of its gear.
	/// </summary>
	public class PlayerAi : MonoBehaviour
	{
		public const float THINK_INTERVAL = 1f;
		public const float CARD_INTERVAL = 10f;

		public PlayerData Player { get; private set; }
		public AiControlData Control { get; private set; }

		private readonly List<CardData> m_cards = new List<CardData>();
		private readonly List<City> m_ownCities = new List<City>();
		private readonly List<City> m_neutralCities = new List<City>();
		private readonly List<City> m_enemyCities = new List<City>();
		private float m_thinkTimer;
		private float m_cardTimer = CARD_INTERVAL;
		private float m_playTime;

		public void Init(PlayerData _player)
		{
			Player = _player;
			Control = gameObject.AddComponent<AiControlData>();
			InitControlData(Control, _player.AiType);
			if (_player.Gear != null)
				m_cards.AddRange(_player.Gear.Gear);
		}

		/// <summary>
		/// The tuning of each type: the attacker goes for the weakest cities early and spends its
		/// viruses, the defender waits longer, wants a clear advantage and keeps more at home.
		/// Fills are viruses over space; advantages are the city's power over the target's.
		/// </summary>
		public static void InitControlData(AiControlData _data, int _type)
		{
			if (_type == AiControlData.ATTACKER_TYPE)
			{
				_data.PreferredEnemy = AiControlData.PreferredEnemyEnum.WEAKEST;
				_data.PreferredNeutral = AiControlData.PreferredNeutralEnum.NEAREST;
				_data.CombinedPlayerAttackAdvantage = 10f;
				_data.CombinedNeutralAttackAdvantage = 0f;
				_data.AttackPlayerThreshold = 1.2f;
				_data.AttackNeutralThreshold = 1.2f;
				_data.SupportThreshold = 0.7f;
				_data.KeepPowerThreshold = 0.1f;
				_data.KeepPowerSafetyThreshold = 0.3f;
				_data.SupportSafetyThreshold = 0.3f;
				_data.CutSupportSafetyThreshold = 0.05f;
				_data.UpgradeThreshold = 0.6f;
				_data.GeneralBoostSafety = 0.8f;
				_data.GeneralUpgradeSafety = 0.4f;
				_data.NeutralCityTakeOverThreshold = 0.05f;
			}
			else if (_type == AiControlData.DEFENDER_TYPE)
			{
				_data.PreferredEnemy = AiControlData.PreferredEnemyEnum.NEAREST;
				_data.PreferredNeutral = AiControlData.PreferredNeutralEnum.NEAREST;
				_data.CombinedPlayerAttackAdvantage = 40f;
				_data.CombinedNeutralAttackAdvantage = 10f;
				_data.AttackPlayerThreshold = 2f;
				_data.AttackNeutralThreshold = 1.6f;
				_data.SupportThreshold = 0.4f;
				_data.KeepPowerThreshold = 0.3f;
				_data.KeepPowerSafetyThreshold = 0.5f;
				_data.SupportSafetyThreshold = 0.2f;
				_data.CutSupportSafetyThreshold = 0.3f;
				_data.UpgradeThreshold = 0.4f;
				_data.GeneralBoostSafety = 1.2f;
				_data.GeneralUpgradeSafety = 0.8f;
				_data.NeutralCityTakeOverThreshold = 0.3f;
			}
			else
			{
				_data.PreferredEnemy = AiControlData.PreferredEnemyEnum.MOSTVALUEABLE;
				_data.PreferredNeutral = AiControlData.PreferredNeutralEnum.MOSTVALUEABLE;
				_data.CombinedPlayerAttackAdvantage = 20f;
				_data.CombinedNeutralAttackAdvantage = 5f;
				_data.AttackPlayerThreshold = 1.5f;
				_data.AttackNeutralThreshold = 1.4f;
				_data.SupportThreshold = 0.5f;
				_data.KeepPowerThreshold = 0.2f;
				_data.KeepPowerSafetyThreshold = 0.4f;
				_data.SupportSafetyThreshold = 0.25f;
				_data.CutSupportSafetyThreshold = 0.15f;
				_data.UpgradeThreshold = 0.5f;
				_data.GeneralBoostSafety = 1f;
				_data.GeneralUpgradeSafety = 0.6f;
				_data.NeutralCityTakeOverThreshold = 0.15f;
			}
		}

		private void Update()
		{
			if (!Game.Instance.IsPlaying())
				return;

			float deltaTime = Time.deltaTime;
			m_playTime += deltaTime;
			m_cardTimer -= deltaTime;
			m_thinkTimer -= deltaTime;
			if (m_thinkTimer > 0f)
				return;

			m_thinkTimer = THINK_INTERVAL;
			Think();
		}

		private void Think()
		{
			m_ownCities.Clear();
			m_neutralCities.Clear();
			m_enemyCities.Clear();
			foreach (City city in Game.Instance.Playfield.CityList)
			{
				city.AiData.CalculateNodePower(city);
				city.AiData.CalculateNodeValue(city);
				if (city.Owner == Player)
					m_ownCities.Add(city);
				else if (city.Owner.IsNeutral())
					m_neutralCities.Add(city);
				else
					m_enemyCities.Add(city);
			}

			if (m_ownCities.Count == 0)
				return;

			foreach (City city in m_ownCities)
				UpdateAiData(city);

			foreach (City city in m_ownCities)
			{
				if (city.ConnectionAllowed())
					Decide(city);
			}

			if (m_cardTimer > 0f)
				return;

			m_cardTimer = CARD_INTERVAL;
			PlayCard();
		}

		private void UpdateAiData(City _city)
		{
			CityAiData data = _city.AiData;
			_city.ConnectionHandler.UpdateUnderAttackRatio();
			data.Safety = 1f - data.UnderAttackRatio;
			data.ReadyToBoost = data.UnderAttackRatio < Control.GeneralBoostSafety;
			data.WeakestFriend = CityUtils.FindWeakest(_city, m_ownCities);
			data.NearestNeutral = CityUtils.FindNearest(_city, m_neutralCities);
			data.MostValueableNeutral = CityUtils.FindMostValueable(_city, m_neutralCities);
			data.NearestEnemy = CityUtils.FindNearest(_city, m_enemyCities);
			data.WeakestEnemy = CityUtils.FindWeakest(_city, m_enemyCities);
			data.MostValueableEnemy = CityUtils.FindMostValueable(_city, m_enemyCities);
		}

		/// <summary>
		/// One action per city and think, the first that applies.
		/// </summary>
		private void Decide(City _city)
		{
			CityAiData data = _city.AiData;
			NodeConnectionHandler handler = _city.ConnectionHandler;
			float fill = GetFill(_city);
			bool underAttack = _city.UnderAttack;

			if (underAttack && fill < Control.KeepPowerThreshold && handler.ActiveConnections > 0)
			{
				handler.CutMostUselessConnection();
				return;
			}

			if (underAttack)
			{
				City attacker = null;
				foreach (Connection connection in handler.ForeignConnections)
				{
					City startCity = connection.StartCity;
					if (startCity.Owner != Player && GetAdvantage(_city, startCity) > Control.AttackPlayerThreshold)
						attacker = startCity;
				}
				if (attacker != null && Connect(_city, attacker))
					return;
			}

			foreach (Connection connection in handler.Connections)
			{
				bool support = connection.EndCity.Owner == Player;
				if (support && (fill < Control.SupportSafetyThreshold ||
				                (!connection.EndCity.UnderAttack && fill < Control.KeepPowerSafetyThreshold)) ||
				    !support && fill < Control.CutSupportSafetyThreshold &&
				    connection.EndCity.Container.VirusCount > _city.Container.VirusCount)
				{
					handler.CutConnection(connection);
					return;
				}
			}

			// A full city feeds its weakest friend rather than stop producing.
			City friend = data.WeakestFriend;
			if (!underAttack && fill > Control.SupportThreshold && friend != null && (friend.UnderAttack || fill >= 1f) &&
			    friend.Container.VirusCount < _city.Container.VirusCount && Connect(_city, friend))
				return;

			if (!handler.HasFreeConnection())
				return;

			// Alone a city attacks with enough advantage; once the time has come, the cities of an
			// army stronger than the target's (and holding more cities than an enemy) attack together.
			City neutral = Control.PreferredNeutral == AiControlData.PreferredNeutralEnum.NEAREST
				? data.NearestNeutral
				: data.MostValueableNeutral;
			if (neutral != null &&
			    (GetAdvantage(_city, neutral) > Control.AttackNeutralThreshold &&
			     (_city.Container.VirusCount - neutral.Container.VirusCount * neutral.Data.Defense / _city.Data.Attack) / _city.Data.Space > Control.NeutralCityTakeOverThreshold ||
			     m_playTime >= Control.CombinedNeutralAttackAdvantage && fill > Control.SupportThreshold &&
			     GetArmy(Player) > neutral.Container.VirusCount * neutral.Data.Defense) &&
			    Connect(_city, neutral))
				return;

			City enemy = GetPreferredEnemy(data);
			if (enemy != null &&
			    (GetAdvantage(_city, enemy) > Control.AttackPlayerThreshold ||
			     m_playTime >= Control.CombinedPlayerAttackAdvantage && fill > Control.SupportThreshold &&
			     GetArmy(Player) > GetArmy(enemy.Owner) && GetCityCount(Player) > GetCityCount(enemy.Owner)))
				Connect(_city, enemy);
		}

		private static float GetArmy(PlayerData _owner)
		{
			float viruses = 0f;
			foreach (City city in Game.Instance.Playfield.CityList)
			{
				if (city.Owner == _owner)
					viruses += city.Container.VirusCount;
			}
			return viruses;
		}

		private static int GetCityCount(PlayerData _owner)
		{
			return Game.Instance.Playfield.CityList.FindAll(_city => _city.Owner == _owner).Count;
		}

		private City GetPreferredEnemy(CityAiData _data)
		{
			switch (Control.PreferredEnemy)
			{
				case AiControlData.PreferredEnemyEnum.WEAKEST:
					return _data.WeakestEnemy;
				case AiControlData.PreferredEnemyEnum.NEAREST:
					return _data.NearestEnemy;
				default:
					return _data.MostValueableEnemy;
			}
		}

		private static bool Connect(City _city, City _target)
		{
			Playfield playfield = Game.Instance.Playfield;
			return NodeConnectionHandler.Connectable(playfield.CityList, playfield.BarrierList, _city, _target) &&
			       _city.ConnectionHandler.AddConnection(_target);
		}

		private static float GetFill(City _city)
		{
			return _city.Container.VirusCount / _city.Data.Space;
		}

		/// <summary>
		/// The city's viruses times its Attack over the target's viruses times its Defense.
		/// </summary>
		private static float GetAdvantage(City _city, City _target)
		{
			return _city.Container.VirusCount * _city.Data.Attack /
			       (_target.Container.VirusCount * _target.Data.Defense + 1f);
		}

		/// <summary>
		/// The first card of the gear that has a target now is played.
		/// </summary>
		private void PlayCard()
		{
			for (int i = 0; i < m_cards.Count; ++i)
			{
				CardData card = m_cards[i];
				Node target = FindCardTarget(card);
				if (target == null && card.Target != CardData.TargetEnum.PLAYFIELD)
					continue;

				m_cards.RemoveAt(i);
				Game.Instance.Playfield.PlayCard(card, target, Player);
				GameUI.Instance.PlayingPanel.UseAiCard(target != null ? target.Position : Vector3.zero, card);
				return;
			}
		}

		private Node FindCardTarget(CardData _card)
		{
			City firstCity = m_ownCities[0];
			switch (_card.Target)
			{
				case CardData.TargetEnum.BARRIER:
					List<Barrier> barriers = Game.Instance.Playfield.BarrierList;
					return barriers.Count > 0 ? barriers[0] : null;
				case CardData.TargetEnum.NEUTRAL_NODE:
					return firstCity.AiData.NearestNeutral;
				case CardData.TargetEnum.ENEMY_NODE:
					return CityUtils.FindStrongest(firstCity, m_enemyCities);
				case CardData.TargetEnum.PLAYER_NODE:
					return _card.Type == CardData.TypeEnum.UPGRADE ? FindUpgradeCity(_card) : FindBoostCity(_card);
				default:
					return null;
			}
		}

		/// <summary>
		/// A defensive card goes to the city most under attack, any other to the strongest city
		/// ready for a boost.
		/// </summary>
		private City FindBoostCity(CardData _card)
		{
			City best = null;
			foreach (City city in m_ownCities)
			{
				CityAiData data = city.AiData;
				if (_card.Usage == CardData.UsageEnum.DEFENSIVE)
				{
					if (data.UnderAttackRatio > 0f && (best == null || data.UnderAttackRatio > best.AiData.UnderAttackRatio))
						best = city;
				}
				else if (data.ReadyToBoost && city.Data.CardBooster == null &&
				         (best == null || data.OverallPower > best.AiData.OverallPower))
				{
					best = city;
				}
			}
			return best;
		}

		/// <summary>
		/// The city, safe and full enough and not yet upgraded, that gives the card's modifiers the
		/// highest upgrade priority.
		/// </summary>
		private City FindUpgradeCity(CardData _card)
		{
			City best = null;
			float bestPriority = 0f;
			foreach (City city in m_ownCities)
			{
				CityAiData data = city.AiData;
				float fill = GetFill(city);
				if (city.Data.CardUpgrade != null || data.UnderAttackRatio >= Control.GeneralUpgradeSafety ||
				    fill < Control.UpgradeThreshold)
					continue;

				data.GetUpgradePriority(CardData.ModifierEnum.PRODUCTION).Priority = data.Safety;
				data.GetUpgradePriority(CardData.ModifierEnum.DEFENSE).Priority = data.UnderAttackRatio;
				data.GetUpgradePriority(CardData.ModifierEnum.ATTACK).Priority = data.NearestEnemy != null ? 0.5f : 0f;
				data.GetUpgradePriority(CardData.ModifierEnum.STORAGE).Priority = fill;
				data.GetUpgradePriority(CardData.ModifierEnum.SPEED).Priority = data.NearestEnemy != null ? 0.3f : 0.1f;
				data.GetUpgradePriority(CardData.ModifierEnum.CONNECTIONS).Priority = city.ConnectionHandler.HasFreeConnection() ? 0.1f : 0.6f;
				data.SortUpgradePriorities();

				foreach (CityAiData.ModfierPriority priority in data.ModfierPriorityList)
				{
					if (!_card.Modifiers.ContainsKey(priority.Modifier) || priority.Priority <= bestPriority)
						continue;

					best = city;
					bestPriority = priority.Priority;
					data.UpgradeCard = _card;
				}
			}
			return best;
		}
	}
}
