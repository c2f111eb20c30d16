using System.Collections.Generic;
using UnityEngine;

namespace TorvaTec
{
	/// <summary>
	/// A link from StartCity to EndCity. Every SendSpeed seconds it takes one virus from the start
	/// city and carries it at LineSpeed to the end city, which is supported by it when both have the
	/// same owner and attacked by it otherwise. The viruses of two opposing links meet and fight.
	/// </summary>
	public class Connection : MonoBehaviour
	{
		/// <summary>
		/// A virus on its way: how far it travelled and its strength, the start city's Attack when
		/// sent, lowered by fights.
		/// </summary>
		private struct Virus
		{
			public float Distance;
			public float Power;
		}

		public City StartCity { get; private set; }
		public City EndCity { get; private set; }
		/// <summary>
		/// The enemy link running the opposite way, or null.
		/// </summary>
		public Connection CounterConnection { get; private set; }
		/// <summary>
		/// Score NodeConnectionHandler.CutMostUselessConnection keeps here.
		/// </summary>
		public int Priority { get; set; }

		public float Length { get { return Vector3.Distance(StartCity.Position, EndCity.Position); } }

		private readonly List<Virus> m_viruses = new List<Virus>();
		private float m_sendTimer;
		private float m_lineSpeed;
		private float m_sendSpeed;

		public void Init(City _startCity, City _endCity, Connection _counterConnection)
		{
			StartCity = _startCity;
			EndCity = _endCity;
			CounterConnection = _counterConnection;
			Priority = 0;
			m_viruses.Clear();
			m_sendTimer = 0f;
			transform.position = _startCity.Position;
			ResetConnectionSpeed();
		}

		public void AddCounter(Connection _connection)
		{
			CounterConnection = _connection;
		}

		public void RemoveCounter()
		{
			CounterConnection = null;
		}

		public bool IsBeingCountered()
		{
			return CounterConnection != null;
		}

		/// <summary>
		/// The viruses on the way are lost and the link goes back to the pool.
		/// </summary>
		public void Kill()
		{
			m_viruses.Clear();
			Game.Instance.Playfield.ObjectManager.ConnectionPool.Despawn(transform);
		}

		/// <summary>
		/// Takes the start city's current speeds, e.g. after a card changed them.
		/// </summary>
		public void ResetConnectionSpeed()
		{
			m_lineSpeed = StartCity.Data.LineSpeed;
			m_sendSpeed = StartCity.Data.SendSpeed;
		}

		private void Update()
		{
			if (StartCity == null || !Game.Instance.IsPlaying())
				return;

			float deltaTime = Time.deltaTime;
			m_sendTimer += deltaTime;
			if (m_sendTimer >= m_sendSpeed)
			{
				m_sendTimer = SendVirus() ? m_sendTimer - m_sendSpeed : m_sendSpeed;
			}

			for (int i = 0; i < m_viruses.Count; ++i)
			{
				Virus virus = m_viruses[i];
				virus.Distance += m_lineSpeed * deltaTime;
				m_viruses[i] = virus;
			}

			float length = Length;
			if (CounterConnection != null)
				Fight(length);

			// The first virus sent is always the one furthest on.
			while (m_viruses.Count > 0 && m_viruses[0].Distance >= length)
			{
				float power = m_viruses[0].Power;
				m_viruses.RemoveAt(0);
				EndCity.ReceiveVirus(this, power);
			}
		}

		/// <summary>
		/// No virus is sent from an empty city, nor as support to a full one.
		/// </summary>
		private bool SendVirus()
		{
			if (StartCity.Container.VirusCount < 1f)
				return false;

			if (EndCity.Owner == StartCity.Owner && EndCity.Container.VirusCount >= EndCity.Data.Space)
				return false;

			StartCity.Container.VirusCount -= 1f;
			m_viruses.Add(new Virus { Distance = 0f, Power = StartCity.Data.Attack });
			return true;
		}

		/// <summary>
		/// The leading viruses of both links meet once their distances add up to the length; the
		/// stronger goes on with the difference of both powers, equal ones both die.
		/// </summary>
		private void Fight(float _length)
		{
			List<Virus> counterViruses = CounterConnection.m_viruses;
			while (m_viruses.Count > 0 && counterViruses.Count > 0 &&
			       m_viruses[0].Distance + counterViruses[0].Distance >= _length)
			{
				Virus virus = m_viruses[0];
				Virus counterVirus = counterViruses[0];
				float power = virus.Power - counterVirus.Power;

				if (power >= 0f)
					counterViruses.RemoveAt(0);
				if (power <= 0f)
					m_viruses.RemoveAt(0);

				if (power > 0f)
				{
					virus.Power = power;
					m_viruses[0] = virus;
				}
				else if (power < 0f)
				{
					counterVirus.Power = -power;
					counterViruses[0] = counterVirus;
				}
			}
		}
	}
}
