// Stand-in for Unity's UnityEngine.RectTransform: a Transform with anchors and size (anchoredPosition is the local x/y).
namespace UnityEngine
{
	public sealed class RectTransform : Transform
	{
		public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

		public Vector2 anchoredPosition
		{
			set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
		}

		internal override void CopyLocalTo(Transform _other)
		{
			base.CopyLocalTo(_other);
			RectTransform o = (RectTransform)_other;
			o.anchorMin = anchorMin;
			o.anchorMax = anchorMax;
			o.sizeDelta = sizeDelta;
		}
	}
}
