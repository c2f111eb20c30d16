// Stand-in for Unity's UnityEngine.RectTransform: a Transform with anchors, pivot and size (anchoredPosition is the local x/y).
namespace UnityEngine
{
	public sealed class RectTransform : Transform
	{
		public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

		public Vector2 anchoredPosition
		{
			get { return new Vector2(localPosition.x, localPosition.y); }
			set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
		}

		Vector2 ParentSize
		{
			get
			{
				RectTransform p = parent as RectTransform;
				return p != null ? p.rect.size : new Vector2(Screen.width, Screen.height);
			}
		}

		public Rect rect
		{
			get
			{
				Vector2 size = sizeDelta + Vector2.Scale(anchorMax - anchorMin, ParentSize);
				return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
			}
		}

		internal override void CopyLocalTo(Transform _other)
		{
			base.CopyLocalTo(_other);
			RectTransform o = (RectTransform)_other;
			o.anchorMin = anchorMin;
			o.anchorMax = anchorMax;
			o.pivot = pivot;
			o.sizeDelta = sizeDelta;
		}
	}
}
