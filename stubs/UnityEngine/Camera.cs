// Stand-in for Unity's UnityEngine.Camera: a plain perspective projection onto the 1280 x 720 screen.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Camera : Behaviour
	{
		const float FIELD_OF_VIEW = 60f;
		static readonly List<Camera> s_All = new List<Camera>();

		public Camera() { s_All.Add(this); }

		/// <summary>
		/// This is fixed at 5 and read-only, unlike Unity's, which can be set.
		/// </summary>
		public float orthographicSize { get; } = 5f;

		public static Camera main
		{
			get
			{
				// Unlike Unity, which needs the MainCamera tag, a camera named Main Camera also
				// counts here.
				foreach (Camera c in s_All)
					if (c && c.isActiveAndEnabled && c.gameObject.IsLive && (c.name == "Main Camera" || c.gameObject.CompareTag("MainCamera")))
						return c;
				return null;
			}
		}

		Vector2 HalfExtents(float _distance)
		{
			float h = _distance * (float)Math.Tan(FIELD_OF_VIEW * 0.5f * Mathf.Deg2Rad);
			return new Vector2(h * ((float)Screen.width / Screen.height), h);
		}

		public Vector3 WorldToViewportPoint(Vector3 _position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (_position - transform.position);
			Vector2 half = HalfExtents(local.z);
			if (half.y == 0f)
				return new Vector3(0.5f, 0.5f, local.z);
			return new Vector3(0.5f + 0.5f * local.x / half.x, 0.5f + 0.5f * local.y / half.y, local.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 _position) { return ViewportToScreenPoint(WorldToViewportPoint(_position)); }

		public Vector3 ViewportToWorldPoint(Vector3 _position)
		{
			Vector2 half = HalfExtents(_position.z);
			Vector3 local = new Vector3((_position.x - 0.5f) * 2f * half.x, (_position.y - 0.5f) * 2f * half.y, _position.z);
			return transform.position + transform.rotation * local;
		}

		public Vector3 ScreenToWorldPoint(Vector3 _position) { return ViewportToWorldPoint(ScreenToViewportPoint(_position)); }
		public Vector3 ScreenToViewportPoint(Vector3 _position) { return new Vector3(_position.x / Screen.width, _position.y / Screen.height, _position.z); }
		public Vector3 ViewportToScreenPoint(Vector3 _position) { return new Vector3(_position.x * Screen.width, _position.y * Screen.height, _position.z); }

		internal static void Reset() { s_All.Clear(); }
	}
}
