// Stands in for UnityEngine.UI's Graphic, MaskableGraphic, Image and Text: they keep colour, material, sprite, fill and text, and draw nothing.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class Graphic : UIBehaviour
	{
		public Color color { get; set; } = Color.white;

		/// <summary>
		/// With no material set this gives null, where Unity's Graphic returns its default material
		/// instead.
		/// </summary>
		public Material material { get; set; }

		public RectTransform rectTransform
		{
			get { return transform as RectTransform; }
		}
	}

	public abstract class MaskableGraphic : Graphic
	{
	}

	public class Image : MaskableGraphic
	{
		[SerializeField]
		private Sprite m_sprite;
		private float m_fillAmount = 1f;

		public enum Type
		{
			Simple,
			Filled
		}

		public enum FillMethod
		{
			Horizontal,
			Radial360
		}

		public Sprite sprite
		{
			get { return m_sprite; }
			set { m_sprite = value; }
		}

		public Type type { get; set; }

		public FillMethod fillMethod { get; set; } = FillMethod.Radial360;

		public int fillOrigin { get; set; }

		public float fillAmount
		{
			get { return m_fillAmount; }
			set { m_fillAmount = Mathf.Clamp01(value); }
		}

		public void SetNativeSize()
		{
			if (sprite != null)
			{
				rectTransform.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
			}
		}
	}

	public class Text : MaskableGraphic
	{
		public string text { get; set; } = string.Empty;
	}
}
