/*
 * Manages a city's connections: the outgoing ones it started (Connections) and the incoming ones
 * other cities started (ForeignConnections). Outgoing connections are limited by
 * City.Data.MaxConnections through the ActiveConnections count. Cutting happens in two steps.
 * CutConnection lowers the count and queues the connection, and DeleteConnections in Update later
 * tears it down and removes it from this handler, the Playfield and the end city's foreign set.
 * Because the sets only change in that later step, the Cut methods can queue cuts while they loop
 * over the sets. The class also pairs opposing connections as counter connections, scores threat
 * for the AI and offers a static check of whether two cities may connect.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TorvaTec
{
	public class NodeConnectionHandler : MonoBehaviour
	{
		/// <summary>
		/// A cut connection stays here until DeleteConnections runs, so Connections.Count can be
		/// larger than ActiveConnections.
		/// </summary>
		public HashSet<Connection> Connections { get; private set; }
		/// <summary>
		/// The same Connection objects also sit in their start cities' Connections sets.
		/// </summary>
		public HashSet<Connection> ForeignConnections { get; private set; }
		/// <summary>
		/// Raised only by AddConnection and lowered only by CutConnection.
		/// </summary>
		public int ActiveConnections { get; private set; }

		/// <summary>
		/// When false, AddConnection and AddForeignConnection refuse new connections.
		/// </summary>
		[HideInInspector] public bool AcceptingConnections;

		public City City { get; set; }

		public List<Connection> ConnectionDeletionList;

		public void Awake()
	    {
            Connections = new HashSet<Connection>();
            ForeignConnections = new HashSet<Connection>();
            ConnectionDeletionList = new List<Connection>();
            
            AcceptingConnections = true;
		}

        /// <summary>
        /// Clears only the two sets; ActiveConnections and the deletion queue keep their values.
        /// </summary>
        public void Init(City _city)
	    {
	        City = _city;
            Connections.Clear();
            ForeignConnections.Clear();
	    }

	    /// <summary>
	    /// Only outgoing and queued connections are destroyed here; incoming ones belong to their
	    /// start cities' handlers, so only the set is cleared.
	    /// </summary>
	    public void OnDestroy()
	    {
            foreach (var connection in Connections) //always correct as every connection in "connections" should be displayed..
                Destroy(connection.gameObject);

            foreach (var connection in ConnectionDeletionList) //both clear at the OnDestroy to avoid ghost connections
                Destroy(connection.gameObject);
            ForeignConnections.Clear();
	        ForeignConnections = null;
            
            Connections.Clear();
            Connections = null;

	        ConnectionDeletionList.Clear();
	        ConnectionDeletionList = null;

            ActiveConnections = 0;
	        City = null;
	    }

	    public bool HasFreeConnection()
	    {
			return City.Data.MaxConnections > ActiveConnections;
		}

	    public int NumFreeConnections()
	    {
			// Example: with MaxConnections 3 and 1 active connection, this gives 2. It turns
			// negative if the maximum drops below the active count, which Update then trims.
			return City.Data.MaxConnections - ActiveConnections;
		}

	    /// <summary>
	    /// Compares owners with == rather than by Id, unlike the other checks.
	    /// </summary>
	    public bool HasFriendlyConnection()
	    {
	        foreach (var connection in ForeignConnections)
	        {
	            if (City.Owner == connection.StartCity.Owner)
	                return true;
	        }
	        return false;
	    }

	    /// <summary>
	    /// Also finds connections that are queued for deletion but not yet removed.
	    /// </summary>
	    public bool HasConnectionTo(City _city)
	    {
            foreach (var connection in Connections)
            {
                if (connection.EndCity == _city)
                    return true;
            }
            return false;
	    }

	    /// <summary>
	    /// Cuts at most one connection, the first found to _city.
	    /// </summary>
	    public void CutConnectionToCity(City _city)
	    {
            foreach (var connection in Connections)
            {
                if (connection.EndCity != _city)
                    continue;
                CutConnection(connection);
                return;
            }
	    }

        public void CutConnection(Connection _connection)
        {
            // Each link can only be counted down once, so duplicate cuts are ignored instead of
            // lowering ActiveConnections twice, also once CutAllConnections has cleared the link.
            if (ConnectionDeletionList.Contains(_connection))
				return;

            if (!Connections.Contains(_connection))//should never happen
                throw new ApplicationException("want to cut a connection which is not in the connection list");

            ActiveConnections--;
            ConnectionDeletionList.Add(_connection);
        }

        /// <summary>
        /// Returns false without changes if the handler or the city refuses. When the city is full,
        /// it first cuts its lowest-priority connection; that only lowers the count, and the object
        /// goes away on the next Update. A friendly end city's link back to this city is cut, so
        /// two same-owner cities never link both ways.
        /// </summary>
        public bool AddConnection(City _endCity)
	    {
	        if (!AcceptingConnections)
	            return false;

	        if (!City.ConnectionAllowed())
	            return false;

            if (ActiveConnections >= City.Data.MaxConnections) //force new connection by cutting connection
                CutMostUselessConnection();
            if (_endCity.ConnectionHandler.HasConnectionTo(City) && _endCity.Owner == City.Owner)
                _endCity.ConnectionHandler.CutConnectionToCity(City);

	        var connectionObject = Game.Instance.Playfield.ObjectManager.ConnectionPool
                .Spawn("Connection", transform);

	        var connection = connectionObject.gameObject.GetComponent<Connection>();

            // Looked up before Init, because Init takes the counter connection.
            Connection counterConnection = CheckForCounterConnection(_endCity);

            connection.Init(City, _endCity, counterConnection);
	        if (Connections.Contains(connection))
	            throw new ApplicationException("connection already in connection list");
            Connections.Add(connection);

	        // Pairs the new connection with the enemy's connection only when the end city is an
	        // enemy that isn't neutral.
	        if (counterConnection != null && _endCity.Owner != City.Owner && !_endCity.Owner.IsNeutral())
	            counterConnection.AddCounter(connection);

	        _endCity.ConnectionHandler.AddForeignConnection(connection);
            Game.Instance.Playfield.RegisterConnection(connection);

	        ActiveConnections++;
	        return true;
	    }

	    /// <summary>
	    /// Each cut goes through the start city's handler, which owns the count; this loop only
	    /// queues the cuts.
	    /// </summary>
	    public void CutForeignConnectionsOfOwner(PlayerData _owner) //works even if there are none of the owner's connections in the list
	    {
	        foreach (var foreignConnection in ForeignConnections)
	        {
	            if (foreignConnection.StartCity.Owner.Id == _owner.Id)
	                CutForeignConnection(foreignConnection);
	        }
	    }

		/// <summary>
		/// Cuts incoming and outgoing connections whose other city is not owned by _owner.
		/// </summary>
		public void CutAllEnemyConnections(PlayerData _owner)
		{
			CutAllForeignConnectionsExceptOfOwner(_owner);

			foreach (var connection in Connections)
			{
			    if (connection.EndCity.Owner.Id != _owner.Id)
			        CutConnection(connection);
			}
		}
		
        /// <summary>
        /// Cuts incoming and outgoing connections whose other city is owned by _owner.
        /// </summary>
        public void CutAllFriendlyConnections(PlayerData _owner) //works even if there are none of the owner's connections in the list
        {
            CutForeignConnectionsOfOwner(_owner);

            foreach (var connection in Connections)
            {
                if (connection.EndCity.Owner.Id == _owner.Id)
                    CutConnection(connection);
            }
        }

        public void CutAllForeignConnectionsExceptOfOwner(PlayerData _owner)
	    {
	        foreach (var foreignConnection in ForeignConnections)
	        {
	            if (foreignConnection.StartCity.Owner.Id != _owner.Id)
	                CutForeignConnection(foreignConnection);
	        }
	    }

		public void CutAllForeignConnections()
		{
			foreach (var foreignConnection in ForeignConnections)
				CutForeignConnection(foreignConnection);
		}

	    /// <summary>
	    /// Only the start city's handler may count the connection down, so the cut is passed to it.
	    /// </summary>
	    public void CutForeignConnection(Connection _connection)
	    {
	        _connection.StartCity.ConnectionHandler.CutConnection(_connection);
	    }

	    /// <summary>
	    /// Scores each outgoing connection: 1 if it has a counter connection, else 0, plus 1 if the
	    /// end city has the same owner, plus 1 if the end city holds fewer viruses. The lowest
	    /// score is cut, and ties go to the first connection enumerated. Example: an unpaired
	    /// connection to an own, weaker city scores 2, and a paired connection to a stronger enemy
	    /// scores 1, so the enemy connection is cut.
	    /// </summary>
	    public void CutMostUselessConnection()
	    {
	        if (ActiveConnections <= 0)
	            return;

	        foreach (var connection in Connections)
	        {
				connection.Priority = connection.CounterConnection != null ? 1 : 0;
	            if (connection.EndCity.Owner.Id == City.Owner.Id)
	                connection.Priority++;
                if (connection.EndCity.Container.VirusCount < City.Container.VirusCount)
	                connection.Priority++;
	        }

			Connection toCut = null;
	        var lowestPrio = int.MaxValue;
	        foreach (var connection in Connections)
	        {
	            if (connection.Priority >= lowestPrio)
	                continue;

	            lowestPrio = connection.Priority;
	            toCut = connection;
	        }
	        if(toCut != null)
                CutConnection(toCut);
	    }

        /// <summary>
        /// Throws on a duplicate. Returns true only when the start city has a different owner.
        /// </summary>
        public bool AddForeignConnection(Connection _connection)
	    {
	        if (!AcceptingConnections)
	            return false;

	        if (ForeignConnections.Contains(_connection))
	            throw new ApplicationException("connection already in foreign connection list");
            ForeignConnections.Add(_connection);
			return _connection.StartCity.Owner.Id != City.Owner.Id; //in case the city just got taken over - all connection will be cut and kept in connectionlist
	    }

	    public void RemoveForeignConnection(Connection _connection)
	    {
           ForeignConnections.Remove(_connection);
		}

	    /// <summary>
	    /// The queued connections are still torn down by DeleteConnections, whose
	    /// Connections.Remove then finds nothing to remove.
	    /// </summary>
	    public void CutAllConnections()
	    {
	        foreach (var connection in Connections)
	            CutConnection(connection);

	        Connections.Clear();
	    }

	    /// <summary>
	    /// Returns the first outgoing connection to _attackingCity, or null if there is none.
	    /// </summary>
	    public Connection GetCounterConnection(City _attackingCity)
	    {
	        foreach (var connection in Connections)
	        {
	            if (connection.EndCity == _attackingCity)
	                return connection;
	        }
	        return null;
	    }

	    public bool CheckUnderAttack()
	    {
	        foreach (var connection in ForeignConnections)
	        {
                // Any incoming connection from another owner counts as an attack.
                if (connection.StartCity.Owner.Id != City.Owner.Id)
	                return true;
	        }
	        return false;
	    }

	    public bool DefenseActive()
	    {
	        foreach (var connection in ForeignConnections)
	        {
	            // An enemy connection that has no counter connection is one this city is not
	            // answering.
	            if (connection.StartCity.Owner.Id != City.Owner.Id && connection.CounterConnection == null)
	                return true;
	        }
	        return false;
	    }

	    /// <summary>
	    /// Weights that UpdateUnderAttackRatio adds once for each enemy connection, so the total
	    /// can go above 1.
	    /// </summary>
	    public const float UNDER_ATTACK_BETTER_VIRUSSTRENGTH = 10;
	    public const float UNDER_ATTACK_RATIO_VIRUSSTRENGTH = 0.2f;
	    public const float UNDER_ATTACK_RATIO_ATTACKER = 0.3f;
	    public const float UNDER_ATTACK_RATIO_DEFENDER = 0.1f;
	    public const float UNDER_ATTACK_RATIO_PRODUCER = 0.2f;
	    public const float UNDER_ATTACK_RATIO_SPACE = 0.2f;
	    public const float UNDER_ATTACK_RATIO_SPEED = 0.3f;
	    public const float UNDER_ATTACK_RATIO_SUPPORT = 0.2f;

	    /// <summary>
	    /// Rebuilt from 0 on each call. Example: with 20 viruses here and 35 at the attacker, 20 -
	    /// 35 = -15 &lt; -10 adds 0.2, and a higher attacker Attack adds 0.3, for 0.5 from that
	    /// connection. The support term does not depend on the connection, so it adds 0.2 once for
	    /// each enemy connection.
	    /// </summary>
	    public void UpdateUnderAttackRatio()
	    {
	        City.AiData.UnderAttackRatio = 0;
	        foreach (var connection in ForeignConnections)
	        {
	            var startCity = connection.StartCity;

				if (startCity.Owner.Id == City.Owner.Id) //same player, its fine
					continue;

				//enemy connection
	            if (City.Container.VirusCount - startCity.Container.VirusCount < -UNDER_ATTACK_BETTER_VIRUSSTRENGTH)
	                City.AiData.UnderAttackRatio += UNDER_ATTACK_RATIO_VIRUSSTRENGTH;

	            if (City.Data.Space < startCity.Data.Space)
	                City.AiData.UnderAttackRatio += UNDER_ATTACK_RATIO_SPACE;

	            if (City.Data.LineSpeed < startCity.Data.LineSpeed)
	                City.AiData.UnderAttackRatio += UNDER_ATTACK_RATIO_SPEED;

	            if (City.Data.Attack < startCity.Data.Attack)
	                City.AiData.UnderAttackRatio += UNDER_ATTACK_RATIO_ATTACKER;

	            if (City.Data.Defense < startCity.Data.Defense)
	                City.AiData.UnderAttackRatio += UNDER_ATTACK_RATIO_DEFENDER;

	            if (City.Data.ProdSpeed > startCity.Data.ProdSpeed) //this city has a higher production speed than attacker - maybe worth a defense?
	                City.AiData.UnderAttackRatio += UNDER_ATTACK_RATIO_PRODUCER;

	            if (City.ConnectionHandler.HasFriendlyConnection()) //there is an opened conenction to a "good ally" - virusstrength not sufficient probably..
	                City.AiData.UnderAttackRatio += UNDER_ATTACK_RATIO_SUPPORT;
	        }
	    }

		/// <summary>
		/// A card booster on either city blocks connections: BLOCK_SUPPORT_CONNECTION blocks
		/// same-owner pairs and BLOCK_ENEMY_CONNECTION blocks different-owner pairs. After that,
		/// the start city must not already link to the end city, must allow connections and must
		/// have line of sight.
		/// </summary>
		public static bool Connectable(List<City> _cityList, List<Barrier> _barrierList, City _startCity, City _endCity)
		{
		    if (_startCity.Data.CardBooster != null)
		    {
		        if (_startCity.Data.CardBooster.Effect == CardData.EffectEnum.BLOCK_SUPPORT_CONNECTION
		            && _endCity.Owner.Id == _startCity.Owner.Id)
		            return false;

		        if (_startCity.Data.CardBooster.Effect == CardData.EffectEnum.BLOCK_ENEMY_CONNECTION
		            && _endCity.Owner.Id != _startCity.Owner.Id)
		            return false;
		    }

		    if (_endCity.Data.CardBooster != null)
		    {
		        if (_endCity.Data.CardBooster.Effect == CardData.EffectEnum.BLOCK_SUPPORT_CONNECTION
		            && _endCity.Owner.Id == _startCity.Owner.Id)
		            return false;

		        if (_endCity.Data.CardBooster.Effect == CardData.EffectEnum.BLOCK_ENEMY_CONNECTION
		            && _endCity.Owner.Id != _startCity.Owner.Id)
		            return false;
		    }

		    if (_startCity.ConnectionHandler.HasConnectionTo(_endCity))
				return false;

		    if (!_startCity.ConnectionAllowed())
		        return false;
            
            if (!Playfield.LineOfSightCheck(_startCity, _endCity))
                return false;

		    return true;
		}

	    public void ResetConnectionSpeed()
	    {
            foreach (var connection in Connections)
				connection.ResetConnectionSpeed();
	    }

	    /// <summary>
	    /// Cuts at most one connection per frame, so an excess of two takes two frames to clear.
	    /// </summary>
	    void Update()
	    {
	        if (City == null) //dead city sometimes
	            return;
	        if (City.Data == null) //dead city sometimes
	            return;

	        if (City.Data.MaxConnections < ActiveConnections) //to remove former boni conenctions if there are too many active connections
                CutMostUselessConnection();

	        DeleteConnections();
	    }

	    /// <summary>
	    /// For each queued connection, it stops the connection, clears the counter on both sides,
	    /// then unregisters it everywhere and empties the queue.
	    /// </summary>
	    private void DeleteConnections()
	    {
	        if (ConnectionDeletionList.Count == 0)
	            return;

	        for (int i = 0; i < ConnectionDeletionList.Count; i++)
	        {
                var connection = ConnectionDeletionList[i];
                connection.Kill();
                // Uses Unity's object bool check, which is false for null or destroyed objects.
                if (connection.CounterConnection)
                    connection.CounterConnection.RemoveCounter();
                connection.RemoveCounter();
                
                Game.Instance.Playfield.RemoveConnection(connection);
                Connections.Remove(connection);
                connection.EndCity.ConnectionHandler.RemoveForeignConnection(connection);
	        }
	        ConnectionDeletionList.Clear();
	    }

	    /// <summary>
	    /// Returns the first incoming connection from _endCity owned by someone other than this
	    /// city's owner, or null when _endCity is neutral. Throws if the connection found has an
	    /// inactive GameObject.
	    /// </summary>
	    private Connection CheckForCounterConnection(City _endCity)
	    {
	        Connection counterConnection = null;
	        foreach (var foreignConnection in ForeignConnections)
	        {
				if (foreignConnection.StartCity.Owner == City.Owner) //own connections never count as counter connections
                    continue;
				if (foreignConnection.StartCity != _endCity || _endCity.Owner.IsNeutral())
                    continue;

	            counterConnection = foreignConnection;
	            break;
	        }

			if (counterConnection && !counterConnection.gameObject.activeSelf)
				throw new ApplicationException("there ist still a invalid counter connection in the connection list");

	        return counterConnection;
	    }
	}
}
