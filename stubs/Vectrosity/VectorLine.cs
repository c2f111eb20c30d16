// Stands in for Vectrosity (Vectrosity.VectorLine): a line keeps its points, colour, width and flags on its own object; drawing is a no-op.
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Vectrosity
{
	public enum Joins { None, Weld }

	public class VectorLine
	{
		private readonly GameObject m_gameObject;

		public VectorLine(string _name, List<Vector3> _points, float _width)
			: this(_name, _width)
		{
			points3 = _points;
		}

		public VectorLine(string _name, List<Vector2> _points, float _width)
			: this(_name, _width)
		{
			points2 = _points;
		}

		private VectorLine(string _name, float _width)
		{
			name = _name;
			lineWidth = _width;
			m_gameObject = new GameObject(_name);
			rectTransform = m_gameObject.AddComponent<RectTransform>();
		}

		public string name { get; set; }
		public List<Vector2> points2 { get; private set; }
		public List<Vector3> points3 { get; private set; }
		public Color color { get; set; } = Color.white;
		public float lineWidth { get; set; }
		public Texture texture { get; set; }
		public Material material { get; set; }
		public Joins joins { get; set; }
		public bool active { get; set; } = true;
		public RectTransform rectTransform { get; private set; }

		// Replaces the points with _segments points on the circle around _origin, in the plane facing _up.
		public void MakeCircle(Vector3 _origin, Vector3 _up, float _radius, int _segments)
		{
			Vector3 normal = _up.normalized;
			Vector3 side = Vector3.Cross(Math.Abs(normal.y) < 0.99f ? Vector3.up : Vector3.right, normal).normalized;
			Vector3 forward = Vector3.Cross(normal, side);
			points3.Clear();
			for (int i = 0; i < _segments; ++i)
			{
				float angle = 2f * Mathf.PI * i / _segments;
				points3.Add(_origin + (side * Mathf.Cos(angle) + forward * Mathf.Sin(angle)) * _radius);
			}
		}

		public void Draw()
		{
		}

		public void Draw3DAuto()
		{
		}

		public static void Destroy(ref VectorLine _line)
		{
			if (_line == null)
				return;
			Object.Destroy(_line.m_gameObject);
			_line = null;
		}
	}
}
