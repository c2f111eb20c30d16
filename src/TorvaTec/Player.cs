using System.Collections.Generic;
using HedgehogTeam.EasyTouch;
using TorvaTec.UI;
using UnityEngine;

namespace TorvaTec
{
	/// <summary>
	/// The human at the playfield: the save, the gear's cards in hand and in the deck, and the
	/// touch. A drag from an own city draws the line and links it to the city it is released over,
	/// if that one is connectable; a drag from elsewhere cuts the player's links it crosses; a tap
	/// on a city shows its info.
	/// </summary>
	public class Player : MonoBehaviour
	{
		/// <summary>
		/// Screen pixels around a node's centre that count as touching it.
		/// </summary>
		private const float PICK_RADIUS = 60f;
		private const int LINE_THICKNESS = 4;

		public PersistentPlayerData PersistentData { get; set; }
		public PlayerData HumanPlayer { get; private set; }
		public GearData CurrentGear { get; private set; }
		/// <summary>
		/// The cards in hand, one per card slot of the playing panel.
		/// </summary>
		public List<CardData> ActiveCards { get; private set; }
		/// <summary>
		/// The rest of the gear's cards, dealt in order.
		/// </summary>
		public List<CardData> CurrentCards { get; private set; }
		/// <summary>
		/// The gear comes back after a loss as long as none of its cards was played.
		/// </summary>
		public bool GearRecovered { get; private set; }

		private LineData m_lineData;
		private bool m_dragging;
		private StatusBar.StatusBarType m_statusType = StatusBar.StatusBarType.NONE;

		private void Awake()
		{
			ActiveCards = new List<CardData>();
			CurrentCards = new List<CardData>();
			m_lineData = new GameObject("LineData").AddComponent<LineData>();
			m_lineData.transform.SetParent(transform, false);
		}

		private void OnEnable()
		{
			EasyTouch.On_TouchStart += OnTouchStart;
			EasyTouch.On_TouchDown += OnTouchDown;
			EasyTouch.On_TouchUp += OnTouchUp;
			EasyTouch.On_SimpleTap += OnSimpleTap;
			EasyTouch.On_Pinch += OnPinch;
		}

		private void OnDisable()
		{
			EasyTouch.On_TouchStart -= OnTouchStart;
			EasyTouch.On_TouchDown -= OnTouchDown;
			EasyTouch.On_TouchUp -= OnTouchUp;
			EasyTouch.On_SimpleTap -= OnSimpleTap;
			EasyTouch.On_Pinch -= OnPinch;
		}

		public void Init(PlayerData _humanPlayer, GearData _gear)
		{
			HumanPlayer = _humanPlayer;
			CurrentGear = _gear;
			ActiveCards.Clear();
			CurrentCards.Clear();
			if (_gear != null)
				CurrentCards.AddRange(_gear.Gear);
			while (ActiveCards.Count < PlayingPanel.MAX_ACTIVE_CARDS && CurrentCards.Count > 0)
			{
				ActiveCards.Add(CurrentCards[0]);
				CurrentCards.RemoveAt(0);
			}

			// Tutorial gear is never taken, so it is never given back either.
			GearRecovered = _gear != null && !Game.Instance.Playfield.Tutorial;
			m_dragging = false;
		}

		public void ShowSelectionForCards(CardData _card)
		{
			if (_card == null)
				return;

			foreach (Node node in GetNodes())
			{
				if (Playfield.IsCardTarget(_card, node, HumanPlayer))
					node.Mark(true, Game.PickSelectionColor);
			}
		}

		public void HideSelectionForCards()
		{
			foreach (Node node in GetNodes())
				node.Mark(false, Color.white);
		}

		/// <summary>
		/// Plays the card of the slot on the node at the screen position (a PLAYFIELD card anywhere)
		/// and deals the next card into the slot. False when there is no fitting target.
		/// </summary>
		public bool PlayCard(PlayCardHandler _cardHandler, Vector2 _screenPosition)
		{
			CardData card = _cardHandler.CardData;
			if (card == null || !Game.Instance.IsPlaying())
				return false;

			Node target = GetNodeAt(_screenPosition, null);
			if (card.Target != CardData.TargetEnum.PLAYFIELD &&
			    (target == null || !Playfield.IsCardTarget(card, target, HumanPlayer)))
				return false;

			HideSelectionForCards();
			Game.Instance.Playfield.PlayCard(card, target, HumanPlayer);
			GearRecovered = false;

			// The next card takes the played card's slot; the test level's card list deals nothing.
			int index = ActiveCards.IndexOf(card);
			if (index < 0)
				return true;

			CardData nextCard = null;
			if (CurrentCards.Count > 0)
			{
				nextCard = CurrentCards[0];
				CurrentCards.RemoveAt(0);
				ActiveCards[index] = nextCard;
			}
			else
			{
				ActiveCards.RemoveAt(index);
			}

			GameUI.Instance.PlayingPanel.UpdateCardList(_cardHandler, nextCard, ActiveCards.Count + CurrentCards.Count, CurrentGear.Gear.Count);
			return true;
		}

		private void Update()
		{
			if (Game.Instance.IsPlaying())
				GameCamera.Instance.Zoom();
		}

		private void OnTouchStart(Gesture _gesture)
		{
			if (!Game.Instance.IsPlaying() || _gesture.IsOverUIElement())
				return;

			m_dragging = true;
			City city = GetNodeAt(_gesture.position, _gesture.GetCurrentPickedObject()) as City;
			if (city != null && city.Owner == HumanPlayer && city.ConnectionAllowed())
			{
				Playfield playfield = Game.Instance.Playfield;
				m_lineData.Init(_gesture.position, city, LINE_THICKNESS, Game.PickSelectionColor);
				m_lineData.UpdateCityList(city, null, playfield.CityList, playfield.BarrierList);
				ShowStatus(StatusBar.StatusBarType.MAKE_CONNECTION);
			}
			else
			{
				// Without a start city the line is the cut line.
				m_lineData.Init(_gesture.position, null, LINE_THICKNESS, Color.white);
				ShowStatus(StatusBar.StatusBarType.CUT_CONNECTION1);
			}
		}

		private void OnTouchDown(Gesture _gesture)
		{
			if (!m_dragging || !Game.Instance.IsPlaying())
				return;

			City startCity = m_lineData.StartCity;
			if (startCity == null)
			{
				m_lineData.Move(_gesture.position, Color.white);
				ShowStatus(GetCrossedConnections(m_lineData.Start, _gesture.position).Count > 0
					? StatusBar.StatusBarType.CUT_CONNECTION2
					: StatusBar.StatusBarType.CUT_CONNECTION1);
				return;
			}

			City city = GetNodeAt(_gesture.position, _gesture.GetCurrentPickedObject()) as City;
			bool connectable = city != null && m_lineData.IsInConnectionList(city);
			m_lineData.EndCity = city;
			m_lineData.Move(_gesture.position, connectable ? Game.PickSelectionColor : Game.InvalidPickSelectionColor);
			ShowStatus(GetConnectionType(startCity, city, connectable));
		}

		private void OnTouchUp(Gesture _gesture)
		{
			if (!m_dragging)
				return;

			m_dragging = false;
			City startCity = m_lineData.StartCity;
			if (Game.Instance.IsPlaying())
			{
				if (startCity == null)
				{
					foreach (Connection connection in GetCrossedConnections(m_lineData.Start, _gesture.position))
						connection.StartCity.ConnectionHandler.CutConnection(connection);
				}
				else
				{
					City city = GetNodeAt(_gesture.position, _gesture.GetCurrentPickedObject()) as City;
					if (city != null && m_lineData.IsInConnectionList(city) && startCity.Owner == HumanPlayer)
						startCity.ConnectionHandler.AddConnection(city);
				}
			}

			m_lineData.Kill();
			GetStatusBar().ToggleStatusBar(false);
			m_statusType = StatusBar.StatusBarType.NONE;
		}

		private void OnSimpleTap(Gesture _gesture)
		{
			if (!Game.Instance.IsPlaying() || _gesture.IsOverUIElement())
				return;

			StatusBar statusBar = GetStatusBar();
			City city = GetNodeAt(_gesture.position, _gesture.GetCurrentPickedObject()) as City;
			if (city == null)
			{
				statusBar.ToggleStatusBar(false);
				return;
			}

			statusBar.SetStatusBarType(StatusBar.StatusBarType.NODE_INFO, city);
			statusBar.ToggleStatusBar(true);
		}

		private void OnPinch(Gesture _gesture)
		{
			if (Game.Instance.IsPlaying())
				GameCamera.Instance.Pinch(_gesture.deltaPinch);
		}

		private StatusBar.StatusBarType GetConnectionType(City _startCity, City _city, bool _connectable)
		{
			if (_city == null || _city == _startCity)
				return StatusBar.StatusBarType.MAKE_CONNECTION;
			if (!_connectable)
				return Playfield.LineOfSightCheck(_startCity, _city)
					? StatusBar.StatusBarType.INVALID_CONNECTION1
					: StatusBar.StatusBarType.INVALID_CONNECTION2;
			if (_city.Owner == _startCity.Owner)
				return StatusBar.StatusBarType.SUPPORT_CONNECTION;
			if (_city.Owner.IsNeutral())
				return StatusBar.StatusBarType.NEUTRAL_CONNECTION;
			return _city.ConnectionHandler.HasConnectionTo(_startCity)
				? StatusBar.StatusBarType.COUNTER_CONNECTION
				: StatusBar.StatusBarType.ATTACK_CONNECTION;
		}

		/// <summary>
		/// The help shows while dragging; it changes only with the type.
		/// </summary>
		private void ShowStatus(StatusBar.StatusBarType _type)
		{
			if (_type == m_statusType)
				return;

			m_statusType = _type;
			StatusBar statusBar = GetStatusBar();
			statusBar.SetStatusBarType(_type);
			statusBar.ToggleStatusBar(true);
		}

		private static StatusBar GetStatusBar()
		{
			return GameUI.Instance.PlayingPanel.GetComponent<StatusBar>();
		}

		private static List<Node> GetNodes()
		{
			Playfield playfield = Game.Instance.Playfield;
			var nodes = new List<Node>(playfield.CityList);
			nodes.AddRange(playfield.BarrierList);
			return nodes;
		}

		/// <summary>
		/// The picked node, else the node nearest to the screen position within PICK_RADIUS.
		/// </summary>
		private static Node GetNodeAt(Vector2 _position, GameObject _picked)
		{
			Node nearest = null;
			float nearestDistance = PICK_RADIUS;
			foreach (Node node in GetNodes())
			{
				if (_picked != null && node.gameObject == _picked)
					return node;

				float distance = Vector2.Distance(_position, Camera.main.WorldToScreenPoint(node.Position));
				if (distance >= nearestDistance)
					continue;

				nearest = node;
				nearestDistance = distance;
			}
			return nearest;
		}

		/// <summary>
		/// The human's links whose line on screen crosses the line from _start to _end.
		/// </summary>
		private List<Connection> GetCrossedConnections(Vector2 _start, Vector2 _end)
		{
			var crossed = new List<Connection>();
			foreach (City city in Game.Instance.Playfield.CityList)
			{
				if (city.Owner != HumanPlayer)
					continue;

				foreach (Connection connection in city.ConnectionHandler.Connections)
				{
					Vector2 lineStart = Camera.main.WorldToScreenPoint(connection.StartCity.Position);
					Vector2 lineEnd = Camera.main.WorldToScreenPoint(connection.EndCity.Position);
					if (Cross(_start, _end, lineStart) * Cross(_start, _end, lineEnd) < 0f &&
					    Cross(lineStart, lineEnd, _start) * Cross(lineStart, lineEnd, _end) < 0f)
						crossed.Add(connection);
				}
			}
			return crossed;
		}

		/// <summary>
		/// Positive when _point lies left of the line from _a to _b, negative when right of it.
		/// </summary>
		private static float Cross(Vector2 _a, Vector2 _b, Vector2 _point)
		{
			return (_b.x - _a.x) * (_point.y - _a.y) - (_b.y - _a.y) * (_point.x - _a.x);
		}
	}
}
