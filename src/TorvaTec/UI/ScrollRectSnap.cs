using System;
using UnityEngine;
using UnityEngine.UI;

namespace TorvaTec.UI
{
	/// <summary>
	/// Snaps the horizontal scroll rect beside it to one item at a time and tells which item is
	/// selected.
	/// </summary>
	public class ScrollRectSnap : MonoBehaviour
	{
		private ScrollRect m_scrollRect;
		private int m_selected;

		// raised with the index of the newly selected item
		public event Action<int> OnSelectionChange;

		private void Awake()
		{
			m_scrollRect = transform.parent.GetComponentInChildren<ScrollRect>();
		}

		public void ScrollTo(int _index, Action _callback)
		{
			int numItems = m_scrollRect.content.childCount;
			_index = Mathf.Clamp(_index, 0, numItems - 1);
			m_scrollRect.StopMovement();
			m_scrollRect.horizontalNormalizedPosition = numItems > 1 ? (float) _index / (numItems - 1) : 0f;
			if (_index != m_selected)
			{
				m_selected = _index;
				if (OnSelectionChange != null)
				{
					OnSelectionChange(m_selected);
				}
			}
			if (_callback != null)
			{
				_callback();
			}
		}

		public void ScrollTOneItem(bool _next)
		{
			ScrollTo(m_selected + (_next ? 1 : -1), null);
		}
	}
}
