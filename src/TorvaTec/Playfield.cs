using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using GarneRa.utility;
using TorvaTec.UI;
using UnityEngine;

namespace TorvaTec
{
	/// <summary>
	/// The board of a level: its players, cities, barriers and links. A level file
	/// (Levels/NAME.bytes) reads:
	/// &lt;level name="Calyx" terrain="1" color="2" tutorial="false" camera="80"&gt;
	///   &lt;player id="2" ai="ATTACKER" gear="4"/&gt;   a computer opponent (ATTACKER, BALANCED or
	///                                             DEFENDER) and the GearPool id of its cards;
	///                                             player 0 is neutral, player 1 the human
	///   &lt;city x="-20" z="0" owner="1" virus="20" space="50" prodspeed="1" attack="1" defense="1"
	///         linespeed="10" sendspeed="0.5" connections="2"/&gt;   stats left out keep NodeData's
	///   &lt;barrier x="0" z="0" radius="3"/&gt;
	/// &lt;/level&gt;
	/// </summary>
	public class Playfield : MonoBehaviour
	{
		public const int GAMESTATUS_PLAYING = 0;
		public const int GAMESTATUS_WON = 1;
		public const int GAMESTATUS_LOST = 2;

		public const int NEUTRAL_PLAYER_ID = 0;
		public const int HUMAN_PLAYER_ID = 1;

		private const string CITY_PREFAB = "Playfield/City";
		private const string BARRIER_PREFAB = "Playfield/Barrier";
		private const float DEFAULT_CAMERA_DISTANCE = 80f;

		public ObjectManager ObjectManager;
		/// <summary>
		/// A node's stats before a level or a card changes them.
		/// </summary>
		public NodeData StandardNodeData;

		public bool Initialized { get; private set; }
		public string LevelName { get; private set; }
		public bool Tutorial { get; private set; }
		public PlayerData NeutralPlayer { get; private set; }
		public List<PlayerData> Players { get; private set; }
		public List<PlayerData> HumanPlayers { get; private set; }
		public List<City> CityList { get; private set; }
		public List<Barrier> BarrierList { get; private set; }
		public List<Connection> ConnectionList { get; private set; }

		/// <summary>
		/// Lost when the human holds no city, won when the human holds them all (a neutral city
		/// counts against the human until taken).
		/// </summary>
		public int GameStatus
		{
			get
			{
				bool humanCity = false;
				bool otherCity = false;
				foreach (City city in CityList)
				{
					if (city.Owner.IsHuman())
						humanCity = true;
					else
						otherCity = true;
				}

				if (!humanCity)
					return GAMESTATUS_LOST;
				return otherCity ? GAMESTATUS_PLAYING : GAMESTATUS_WON;
			}
		}

		public static int TerrainId(string _storyName)
		{
			XmlElement level = LoadStoryLevel(_storyName);
			return level != null ? ReadInt(level, "terrain", 0) : 0;
		}

		public static int PlanetColor(string _storyName)
		{
			XmlElement level = LoadStoryLevel(_storyName);
			return level != null ? ReadInt(level, "color", 0) : 0;
		}

		public static bool IsSelectedPlanetTutorial(string _storyName)
		{
			XmlElement level = LoadStoryLevel(_storyName);
			return level != null && level.GetAttribute("tutorial") == "true";
		}

		/// <summary>
		/// False when a barrier lies within its radius of the straight line between both cities.
		/// </summary>
		public static bool LineOfSightCheck(City _startCity, City _endCity)
		{
			float lineX = _endCity.X - _startCity.X;
			float lineZ = _endCity.Z - _startCity.Z;
			float lengthSquared = lineX * lineX + lineZ * lineZ;

			foreach (Barrier barrier in Game.Instance.Playfield.BarrierList)
			{
				// The point of the line nearest to the barrier.
				float t = Mathf.Clamp01(((barrier.X - _startCity.X) * lineX + (barrier.Z - _startCity.Z) * lineZ) / lengthSquared);
				float distanceX = _startCity.X + t * lineX - barrier.X;
				float distanceZ = _startCity.Z + t * lineZ - barrier.Z;
				if (distanceX * distanceX + distanceZ * distanceZ < barrier.Radius * barrier.Radius)
					return false;
			}
			return true;
		}

		/// <summary>
		/// Which nodes a card can be played on by _user: PLAYFIELD cards act on each of the user's
		/// cities, or on each opponent's city when they are NEGATIVE.
		/// </summary>
		public static bool IsCardTarget(CardData _card, Node _node, PlayerData _user)
		{
			City city = _node as City;
			switch (_card.Target)
			{
				case CardData.TargetEnum.BARRIER:
					return _node is Barrier;
				case CardData.TargetEnum.PLAYER_NODE:
					return city != null && city.Owner == _user;
				case CardData.TargetEnum.ENEMY_NODE:
					return city != null && city.Owner != _user && !city.Owner.IsNeutral();
				case CardData.TargetEnum.NEUTRAL_NODE:
					return city != null && city.Owner.IsNeutral();
				default:
					if (city == null)
						return false;
					return _card.Alignment == CardData.AlignmentEnum.NEGATIVE
						? city.Owner != _user && !city.Owner.IsNeutral()
						: city.Owner == _user;
			}
		}

		public void Init(int _x, int _y, int _width, int _height, float _scale)
		{
			NeutralPlayer = new PlayerData(NEUTRAL_PLAYER_ID, PlayerData.PlayerType.NEUTRAL);
			Players = new List<PlayerData> { NeutralPlayer, new PlayerData(HUMAN_PLAYER_ID, PlayerData.PlayerType.HUMAN) };
			HumanPlayers = new List<PlayerData> { Players[1] };
			CityList = new List<City>();
			BarrierList = new List<Barrier>();
			ConnectionList = new List<Connection>();
			LevelName = string.Empty;
			Tutorial = false;
			Initialized = true;
		}

		public void LoadLevel(string _path)
		{
			XmlElement level = LoadLevelData(_path);
			LevelName = level.GetAttribute("name");
			Tutorial = level.GetAttribute("tutorial") == "true";

			foreach (XmlElement element in level.GetElementsByTagName("player"))
			{
				GearData gear;
				GachaManager.Instance.GearPool.TryGetValue(ReadInt(element, "gear", -1), out gear);
				Players.Add(new PlayerData(ReadInt(element, "id", Players.Count), PlayerData.PlayerType.AI, GetAiType(element.GetAttribute("ai")), gear));
			}

			foreach (XmlElement element in level.GetElementsByTagName("city"))
			{
				var city = Utils.InstantiateFromResource<City>(CITY_PREFAB, transform, "City_" + CityList.Count);
				city.transform.position = ReadPosition(element);
				int owner = ReadInt(element, "owner", NEUTRAL_PLAYER_ID);
				city.Init(Players.Find(_player => _player.Id == owner), ReadFloat(element, "virus", 0f),
					CityList.Count * GraphicManager.Instance.CitySpawnDelay);
				ReadNodeData(element, city.Data);
				CityList.Add(city);
			}

			foreach (XmlElement element in level.GetElementsByTagName("barrier"))
			{
				var barrier = Utils.InstantiateFromResource<Barrier>(BARRIER_PREFAB, transform, "Barrier_" + BarrierList.Count);
				barrier.transform.position = ReadPosition(element);
				barrier.Init(ReadFloat(element, "radius", barrier.Radius));
				BarrierList.Add(barrier);
			}

			GameCamera.Instance.InitCamDistance(ReadFloat(level, "camera", DEFAULT_CAMERA_DISTANCE));
		}

		/// <summary>
		/// One computer opponent for each AI player of the level.
		/// </summary>
		public void ActivatePlayerAis()
		{
			foreach (PlayerData player in Players)
			{
				if (!player.IsAi())
					continue;

				var aiObject = new GameObject("PlayerAi_" + player.Id);
				aiObject.transform.SetParent(transform, false);
				aiObject.AddComponent<PlayerAi>().Init(player);
			}
		}

		public void RegisterConnection(Connection _connection)
		{
			ConnectionList.Add(_connection);
		}

		public void RemoveConnection(Connection _connection)
		{
			ConnectionList.Remove(_connection);
		}

		/// <summary>
		/// _target is ignored for PLAYFIELD cards; a RANDOM card plays a random card of the card
		/// pool with the same target and alignment. The card's info shows over the target.
		/// </summary>
		public void PlayCard(CardData _card, Node _target, PlayerData _user)
		{
			if (_card.Effect == CardData.EffectEnum.RANDOM)
				_card = GetRandomCard(_card);
			GameUI.Instance.PlayingPanel.ShowCardInfo(_target != null ? _target.Position : Vector3.zero, _card, _user.Id);

			if (_card.Target == CardData.TargetEnum.PLAYFIELD)
			{
				foreach (City city in CityList)
				{
					if (IsCardTarget(_card, city, _user))
						city.ApplyCard(_card, _user);
				}
				return;
			}

			Barrier barrier = _target as Barrier;
			if (barrier != null)
			{
				if (_card.Effect == CardData.EffectEnum.BARRIER_DESTRUCTION)
				{
					BarrierList.Remove(barrier);
					Destroy(barrier.gameObject);
				}
				return;
			}

			((City)_target).ApplyCard(_card, _user);
		}

		private CardData GetRandomCard(CardData _card)
		{
			var cards = new List<CardData>();
			foreach (CardData card in GachaManager.Instance.CardPool.Values)
			{
				if (card.Effect != CardData.EffectEnum.RANDOM && card.Target == _card.Target && card.Alignment == _card.Alignment)
					cards.Add(card);
			}
			return cards.Count > 0 ? cards[Random.Range(0, cards.Count)] : _card;
		}

		private static int GetAiType(string _name)
		{
			switch (_name)
			{
				case "ATTACKER":
					return AiControlData.ATTACKER_TYPE;
				case "DEFENDER":
					return AiControlData.DEFENDER_TYPE;
				default:
					return AiControlData.BALANCED_TYPE;
			}
		}

		private static void ReadNodeData(XmlElement _element, NodeData _data)
		{
			_data.ProdSpeed = ReadFloat(_element, "prodspeed", _data.ProdSpeed);
			_data.Attack = ReadFloat(_element, "attack", _data.Attack);
			_data.Defense = ReadFloat(_element, "defense", _data.Defense);
			_data.Space = ReadInt(_element, "space", _data.Space);
			_data.LineSpeed = ReadFloat(_element, "linespeed", _data.LineSpeed);
			_data.SendSpeed = ReadFloat(_element, "sendspeed", _data.SendSpeed);
			_data.MaxConnections = ReadInt(_element, "connections", _data.MaxConnections);
			_data.StoreOriginalValues();
		}

		private static Vector3 ReadPosition(XmlElement _element)
		{
			return new Vector3(ReadFloat(_element, "x", 0f), 0f, ReadFloat(_element, "z", 0f));
		}

		private static float ReadFloat(XmlElement _element, string _name, float _default)
		{
			string value = _element.GetAttribute(_name);
			return value.Length > 0 ? float.Parse(value, CultureInfo.InvariantCulture) : _default;
		}

		private static int ReadInt(XmlElement _element, string _name, int _default)
		{
			string value = _element.GetAttribute(_name);
			return value.Length > 0 ? int.Parse(value, CultureInfo.InvariantCulture) : _default;
		}

		private static XmlElement LoadStoryLevel(string _storyName)
		{
			return LoadLevelData(Game.LOAD_LEVEL_PATH + _storyName.Replace(" ", string.Empty));
		}

		/// <summary>
		/// Null when there is no such level; Resources paths go without the file's extension.
		/// </summary>
		private static XmlElement LoadLevelData(string _path)
		{
			var levelFile = Resources.Load<TextAsset>(Path.ChangeExtension(_path, null));
			if (levelFile == null)
				return null;

			var document = new XmlDocument();
			document.LoadXml(levelFile.text);
			return document.DocumentElement;
		}
	}
}
