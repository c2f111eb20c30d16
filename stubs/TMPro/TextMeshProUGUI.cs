// Stands in for TextMesh Pro's UI label (TMPro.TextMeshProUGUI): keeps its text; colour comes from Graphic.
using UnityEngine.UI;

namespace TMPro
{
	public class TextMeshProUGUI : MaskableGraphic
	{
		public string text { get; set; } = string.Empty;
	}
}
