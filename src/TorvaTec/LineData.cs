/*
 * Draws a two-point Vectrosity line in screen space, from a start city's screen position to a
 * pointer position, and tracks the cities that city could connect to. Awake creates the line. Init
 * resets the state and must run before the city-list methods, because it creates ConnectCityList.
 * Move updates the end point and redraws the line. UpdateCityList adds connectable cities and
 * marks them selected, and Kill clears the list and hides the line.
 */
using System.Collections.Generic;
using UnityEngine;
using Vectrosity;

namespace TorvaTec
{
	public class LineData : MonoBehaviour
	{
		public Camera Camera;
		public Texture LineTexture;
		public Material LineMaterial;

		public VectorLine m_line;

		public City StartCity { get; set; }
		public City EndCity { get; set; }

		public Vector2 Start { get; private set; }
		public Vector2 End { get; private set; }

		public int Thickness { get; private set; }
		public float Alpha { get; private set; }
		public float UpgradeTime { get; private set; }
		public List<City> ConnectCityList { get; private set; }

		public void Awake()
		{
			Camera = Camera.main;
			// Both points start at zero because Start and End are not yet set; Init overwrites
			// them.
			m_line = new VectorLine("line", new List<Vector2> { Start, End }, 1.0f) { color = new Color(1.0f, 1.0f, 1.0f), texture = LineTexture, material = LineMaterial };
		}

		public void Init(Vector2 _pos, City _city, int _thickness, Color _color)
		{
			Start = new Vector2();
			End = new Vector2();
			StartCity = _city;
			UpgradeTime = 0.0f;
			EndCity = null;

			if (_city != null)
			{
				// Converts the city container's world position to screen space, matching the
				// screen coordinates used for the end point.
				Start = Camera.WorldToScreenPoint(_city.Container.transform.position);
				End = _pos;
			}
			else
			{
				Start = _pos;
				End = _pos;
			}

			m_line.points2[0] = Start;
			m_line.points2[1] = End;

			ConnectCityList = new List<City>();
			m_line.color = _color;
			m_line.lineWidth = Thickness = _thickness;
			m_line.active = true;
		}

		public void OnDestroy()
		{
			VectorLine.Destroy(ref m_line);
			m_line = null;
		}

		public void UpdateCityList(City _startCity, City _endCity, List<City> _cityList, List<Barrier> _barrierList)
		{
			if (_startCity == null)
				return;

			foreach (var _city in _cityList)
			{
				//-- ignore own city
				if (_city == _startCity)
					continue;

				//-- check if nodes are connectable
				if (!NodeConnectionHandler.Connectable(_cityList, _barrierList, _startCity, _city))
				{
					// The current end city keeps its selection even when it cannot be connected;
					// every other unconnectable city is deselected.
					if(_city != _endCity)
						_city.Select(false);
					continue;
				}

				//-- add list entry
				ConnectCityList.Add(_city);
				_city.Select(true);
			}
		}

		public bool IsInConnectionList(City _city)
		{
			foreach (var _connectEntry in ConnectCityList)
			{
				if (_connectEntry == _city)
					return true;
			}

			return false;
		}

		public void ClearCityList()
		{
			foreach (var _city in ConnectCityList)
			{
				_city.Select(false);
			}

			ConnectCityList.Clear();
		}

		public void Move(Vector3 _pos, Color _color)
		{
			m_line.color = _color;
			// The cast drops z, so x and y are used directly as screen coordinates.
			var _endScreen = (Vector2)_pos;
			m_line.points2[1] = _endScreen;
			End = _endScreen;
			m_line.Draw();
		}

		public void UpdateLineColor(Color _color)
		{
			m_line.color = _color;
		}

		public void Kill()
		{
			ClearCityList();

			StartCity = null;
			EndCity = null;

			// The points are zeroed and drawn once before the line is deactivated, so no old
			// segment stays on screen.
			m_line.points2[0] = Vector3.zero;
			m_line.points2[1] = Vector3.zero;
			m_line.Draw();
			m_line.active = false;
		}
	}
}
