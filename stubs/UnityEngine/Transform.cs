// Stand-in for Unity's UnityEngine.Transform: hierarchy, local and world position, rotation and scale.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum Space { World, Self }

	public class Transform : Component, IEnumerable
	{
		internal Transform m_Parent;
		internal readonly List<Transform> m_Children = new List<Transform>();
		Vector3 m_LocalPosition = Vector3.zero;
		Quaternion m_LocalRotation = Quaternion.identity;
		Vector3 m_LocalScale = Vector3.one;

		internal Transform() { }

		public Vector3 localPosition { get { return m_LocalPosition; } set { m_LocalPosition = value; } }
		public Quaternion localRotation { get { return m_LocalRotation; } set { m_LocalRotation = Quaternion.Normalize(value); } }
		public Vector3 localScale { get { return m_LocalScale; } set { m_LocalScale = value; } }
		public Vector3 localEulerAngles { set { m_LocalRotation = Quaternion.Euler(value); } }

		public Vector3 position
		{
			get { return m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition); }
			set { m_LocalPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
			set { localRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
		}

		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 lossyScale { get { return m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale); } }
		public Vector3 forward { get { return rotation * Vector3.forward; } }

		public Transform parent { get { return m_Parent; } }
		public int childCount { get { return m_Children.Count; } }

		public Vector3 TransformPoint(Vector3 _point)
		{
			Vector3 v = m_LocalPosition + m_LocalRotation * Vector3.Scale(m_LocalScale, _point);
			return m_Parent == null ? v : m_Parent.TransformPoint(v);
		}

		public Vector3 InverseTransformPoint(Vector3 _point)
		{
			Vector3 v = m_Parent == null ? _point : m_Parent.InverseTransformPoint(_point);
			return Divide(Quaternion.Inverse(m_LocalRotation) * (v - m_LocalPosition), m_LocalScale);
		}

		public Vector3 TransformDirection(Vector3 _direction) { return rotation * _direction; }

		static Vector3 Divide(Vector3 _v, Vector3 _s)
		{
			return new Vector3(_s.x == 0f ? 0f : _v.x / _s.x, _s.y == 0f ? 0f : _v.y / _s.y, _s.z == 0f ? 0f : _v.z / _s.z);
		}

		public void Translate(Vector3 _translation) { Translate(_translation, Space.Self); }
		public void Translate(Vector3 _translation, Space _relativeTo) { position += _relativeTo == Space.World ? _translation : TransformDirection(_translation); }

		public void Rotate(Vector3 _eulers) { Rotate(_eulers, Space.Self); }

		public void Rotate(Vector3 _eulers, Space _relativeTo)
		{
			Quaternion q = Quaternion.Euler(_eulers);
			if (_relativeTo == Space.Self)
				localRotation = m_LocalRotation * q;
			else
				rotation = q * rotation;
		}

		public void Rotate(Vector3 _axis, float _angle) { Rotate(_axis, _angle, Space.Self); }

		public void Rotate(Vector3 _axis, float _angle, Space _relativeTo)
		{
			if (_relativeTo == Space.Self)
				localRotation = m_LocalRotation * Quaternion.AngleAxis(_angle, _axis);
			else
				rotation = Quaternion.AngleAxis(_angle, _axis) * rotation;
		}

		public void SetParent(Transform _parent) { SetParent(_parent, true); }

		public void SetParent(Transform _parent, bool _worldPositionStays)
		{
			if (_parent == m_Parent)
				return;
			for (Transform t = _parent; t != null; t = t.m_Parent)
				if (t == this)
				{
					Debug.LogError("Cannot make a transform a child of itself.");
					return;
				}
			GameObject go = m_GameObject;
			bool wasActive = go.activeInHierarchy;
			Vector3 worldPosition = position;
			Quaternion worldRotation = rotation;
			Vector3 worldScale = lossyScale;
			if (m_Parent != null)
				m_Parent.m_Children.RemoveAll(c => ReferenceEquals(c, this));
			m_Parent = _parent;
			if (_parent != null)
				_parent.m_Children.Add(this);
			if (_worldPositionStays)
			{
				position = worldPosition;
				rotation = worldRotation;
				m_LocalScale = _parent == null ? worldScale : Divide(worldScale, _parent.lossyScale);
			}
			if (wasActive != go.activeInHierarchy)
				EngineLoop.HierarchyActivityChanged(go, !wasActive);
		}

		public Transform GetChild(int _index)
		{
			if (_index < 0 || _index >= m_Children.Count)
				throw new UnityException("Transform child out of bounds");
			return m_Children[_index];
		}

		public Transform Find(string _name)
		{
			Transform t = this;
			foreach (string part in _name.Split('/'))
			{
				Transform next = null;
				foreach (Transform child in t.m_Children)
					if (child.name == part && !child.m_Destroyed)
					{
						next = child;
						break;
					}
				// Unity's Find gives null when a name matches no child; under prefab content this
				// stub makes that child and goes on, so there it gives null only once the
				// transform is destroyed.
				if (next == null)
				{
					if (!m_GameObject.IsPrefabContent || m_Destroyed)
						return null;
					next = PrefabContent.Child(t.m_GameObject, part).transform;
				}
				t = next;
			}
			return t;
		}

		public IEnumerator GetEnumerator() { return m_Children.ToArray().GetEnumerator(); }

		internal virtual void CopyLocalTo(Transform _other)
		{
			_other.m_LocalPosition = m_LocalPosition;
			_other.m_LocalRotation = m_LocalRotation;
			_other.m_LocalScale = m_LocalScale;
		}
	}
}
