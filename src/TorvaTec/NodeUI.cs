/*
 * Keeps a pooled node panel current: each frame it shows a city's virus count, rounded down, and
 * the selection and mark rings keep their state only in whether their images are active.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorvaTec
{
	/// <summary>
	/// A node's panel from the UI pool: the virus count label and the selection and mark rings.
	/// </summary>
	public class NodeUI : MonoBehaviour
	{
		public TextMeshProUGUI Label;
		public Image Selection;
		public Image Marker;

		private City m_city;

		public void Init(Node _node)
		{
			// A node that is no city gives null here, so Update skips it and the label stays
			// empty.
			m_city = _node as City;
			Label.name = _node.name + "_Label";
			Label.text = string.Empty;
			Select(false, Color.white);
			Mark(false, Color.white);
		}

		public void Select(bool _select, Color _color)
		{
			Selection.gameObject.SetActive(_select);
			Selection.color = _color;
		}

		public void Mark(bool _mark, Color _color)
		{
			Marker.gameObject.SetActive(_mark);
			Marker.color = _color;
		}

		public bool IsSelected()
		{
			return Selection.gameObject.activeSelf;
		}

		public bool IsMarked()
		{
			return Marker.gameObject.activeSelf;
		}

		private void Update()
		{
			if (m_city == null)
				return;

			Label.text = Mathf.FloorToInt(m_city.Container.VirusCount).ToString();
		}
	}
}
