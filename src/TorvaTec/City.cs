using System.Collections.Generic;
using UnityEngine;

namespace TorvaTec
{
	/// <summary>
	/// A city of the playfield. It lands at the level start and is Ready then; owned by a player it
	/// produces one virus per ProdSpeed seconds up to Space and sends viruses along its links. A
	/// virus of another owner takes Attack / Defense viruses away; the one that brings the count
	/// below zero takes the city over for its owner, and all links of the city are cut.
	/// </summary>
	public class City : Node
	{
		public NodeContainer Container;
		public NodeAnimationController AnimationController;
		public NeutralNodeCrackAnimationController NeutralCrack;

		public PlayerData Owner { get; private set; }
		public CityAiData AiData { get; private set; }
		public CityVisuals Visuals { get; private set; }

		public bool UnderAttack
		{
			get { return ConnectionHandler.CheckUnderAttack(); }
		}

		private float m_productionTimer;
		private bool m_full;

		private void Awake()
		{
			// The visuals look for the container among their children, so they sit on the city.
			Visuals = GetComponent<CityVisuals>();
			AiData = new CityAiData();
		}

		public void Init(PlayerData _owner, float _virusCount, float _landingDelay)
		{
			InitDataObject(false);
			Container.Init(Data, _virusCount);
			InitUi();
			ConnectionHandler.Init(this);
			SetOwner(_owner);

			AnimationController.LandingDuration = GraphicManager.Instance.CitySpawnDuration;
			AnimationController.InitLanding(Position, _landingDelay, OnLanded);
		}

		/// <summary>
		/// Only a landed city of a player sends viruses.
		/// </summary>
		public bool ConnectionAllowed()
		{
			return Ready && !Owner.IsNeutral();
		}

		/// <summary>
		/// A virus that arrived along the link: support from the same owner, else an attack.
		/// </summary>
		public void ReceiveVirus(Connection _connection, float _power)
		{
			PlayerData sender = _connection.StartCity.Owner;
			if (sender == Owner)
			{
				Container.VirusCount = Mathf.Max(Container.VirusCount, Mathf.Min(Container.VirusCount + 1f, Data.Space));
				return;
			}

			Container.VirusCount -= _power / Data.Defense;
			if (Container.VirusCount >= 0f)
				return;

			Container.VirusCount = -Container.VirusCount;
			TakeOver(sender);
		}

		public void TakeOver(PlayerData _owner)
		{
			ConnectionHandler.CutAllConnections();
			ConnectionHandler.CutAllForeignConnections();
			SetOwner(_owner);
			m_productionTimer = 0f;
		}

		/// <summary>
		/// Upgrades stay, boosters and debuffs last their card's Duration; the other effects act at
		/// once.
		/// </summary>
		public void ApplyCard(CardData _card, PlayerData _user)
		{
			float value;
			switch (_card.Effect)
			{
				case CardData.EffectEnum.KILL_SHIELD:
					if (HasShield())
						RemoveBooster();
					break;
				case CardData.EffectEnum.VIRUS_KILL:
					_card.Modifiers.TryGetValue(CardData.ModifierEnum.VIRUS_KILL, out value);
					Container.VirusCount = Mathf.Max(0f, Container.VirusCount - value);
					Visuals.OneTimeDebuffEffect();
					break;
				case CardData.EffectEnum.VIRUS_FILL:
					_card.Modifiers.TryGetValue(CardData.ModifierEnum.VIRUS_FILL, out value);
					Container.VirusCount = Mathf.Max(Container.VirusCount, Mathf.Min(Container.VirusCount + value, Data.Space));
					Visuals.OneTimeBuffEffect();
					break;
				case CardData.EffectEnum.KILL_INCOMING:
					ConnectionHandler.CutAllForeignConnectionsExceptOfOwner(Owner);
					break;
				case CardData.EffectEnum.COPY_INCOMING:
					Playfield playfield = Game.Instance.Playfield;
					foreach (var connection in new List<Connection>(ConnectionHandler.ForeignConnections))
					{
						if (connection.StartCity.Owner != Owner &&
						    NodeConnectionHandler.Connectable(playfield.CityList, playfield.BarrierList, this, connection.StartCity))
							ConnectionHandler.AddConnection(connection.StartCity);
					}
					break;
				case CardData.EffectEnum.CUT_CONNECTION:
					ConnectionHandler.CutAllConnections();
					break;
				case CardData.EffectEnum.REMOVE_DEBUFFS:
					RemoveDebuff();
					break;
				case CardData.EffectEnum.REMOVE_BOOSTER:
					RemoveBooster();
					break;
				case CardData.EffectEnum.NEUTRALIZE_NODE:
					TakeOver(Game.Instance.Playfield.NeutralPlayer);
					break;
				case CardData.EffectEnum.CHANGE_NODE_OWNER:
					TakeOver(_user);
					break;
				default:
					// NODE_DATA and the blocking effects; NodeConnectionHandler looks for the latter
					// in the booster slot only.
					if (_card.Type == CardData.TypeEnum.UPGRADE)
						SetUpgrade(_card);
					else if (_card.Effect == CardData.EffectEnum.NODE_DATA && _card.Alignment == CardData.AlignmentEnum.NEGATIVE)
						SetDebuff(_card);
					else
						SetBooster(_card);
					break;
			}
		}

		private void OnLanded()
		{
			Ready = true;
			UpdateOwnerVisuals();
		}

		private void SetOwner(PlayerData _owner)
		{
			Owner = _owner;
			Color color = GraphicManager.Instance.PlayerColors[_owner.Id];
			NodeUI.Label.color = _owner.IsNeutral() ? Color.grey : color;
			Container.ContainerVisuals.SetColor(color);
			Visuals.SetShieldEffectColor(color);
			if (Ready)
				UpdateOwnerVisuals();
		}

		/// <summary>
		/// Runs once the city has landed, after the visuals' own Init.
		/// </summary>
		private void UpdateOwnerVisuals()
		{
			Visuals.ToggleNeutralStateVisuals(Owner.IsNeutral());
			NeutralCrack.gameObject.SetActive(Owner.IsNeutral());
			AnimationController.SetPlayerColor(Owner.Id);
			AnimationController.MakeUpgradeVisible(Data.CardUpgrade, Owner.Id);
		}

		private bool HasShield()
		{
			return Data.CardBooster != null &&
			       (Data.CardBooster.Effect == CardData.EffectEnum.BLOCK_ENEMY_CONNECTION ||
			        Data.CardBooster.Modifiers.ContainsKey(CardData.ModifierEnum.DEFENSE));
		}

		private void SetBooster(CardData _card)
		{
			Visuals.StopBuffEffect();
			Data.SetBooster(_card);
			Visuals.StartBuffEffect();
			Visuals.ToggleShieldEffect(HasShield());
			ConnectionHandler.ResetConnectionSpeed();
		}

		private void RemoveBooster()
		{
			Visuals.StopBuffEffect();
			Visuals.ToggleShieldEffect(false);
			Data.SetBooster(null);
			ConnectionHandler.ResetConnectionSpeed();
		}

		private void SetDebuff(CardData _card)
		{
			Data.SetDebuff(_card);
			Visuals.StartDebuffEffect();
			ConnectionHandler.ResetConnectionSpeed();
		}

		private void RemoveDebuff()
		{
			Visuals.StopDebuffEffect();
			Data.SetDebuff(null);
			ConnectionHandler.ResetConnectionSpeed();
		}

		private void SetUpgrade(CardData _card)
		{
			Data.SetUpgrade(_card);
			Visuals.SetUpgradeEffectColor(GraphicManager.Instance.PlayerColors[Owner.Id]);
			Visuals.ToggleUpgradeEffect(true);
			AnimationController.MakeUpgradeVisible(_card, Owner.Id);
			ConnectionHandler.ResetConnectionSpeed();
		}

		private void Update()
		{
			if (!Ready || !Game.Instance.IsPlaying())
				return;

			float deltaTime = Time.deltaTime;
			Produce(deltaTime);

			if (Data.CardBooster != null && (Data.BoosterDuration -= deltaTime) <= 0f)
				RemoveBooster();
			if (Data.CardDebuff != null && (Data.DebuffDuration -= deltaTime) <= 0f)
				RemoveDebuff();

			Visuals.ToggleIncomingEffect(UnderAttack);
			bool full = Container.VirusCount >= Data.Space;
			if (full != m_full)
			{
				m_full = full;
				Container.ContainerVisuals.ToggleFullEffect(full);
			}
		}

		private void Produce(float _deltaTime)
		{
			if (Owner.IsNeutral() || Container.VirusCount >= Data.Space)
			{
				m_productionTimer = 0f;
				return;
			}

			m_productionTimer += _deltaTime;
			if (m_productionTimer < Data.ProdSpeed)
				return;

			m_productionTimer -= Data.ProdSpeed;
			Container.VirusCount = Mathf.Min(Container.VirusCount + 1f, Data.Space);
		}
	}
}
