/*
 * Keeps its items in a list laid out as a binary heap. The item at index i has its children at
 * 2i+1 and 2i+2 and is never larger than either, so index 0 holds the smallest. Push and Pop
 * restore that order by sifting one item. Update finds a changed item by linear search and sifts
 * it the way its new key needs.
 */
using System.Collections.Generic;

namespace GarneRa.AStar
{
	/// <summary>
	/// A binary min-heap: Pop returns the smallest item by the comparer. Update restores the order
	/// after an item's key changed.
	/// </summary>
	public class PriorityQueue<T>
	{
		readonly List<T> m_heap = new List<T>();
		readonly IComparer<T> m_comparer;

		public PriorityQueue(IComparer<T> _comparer)
		{
			m_comparer = _comparer;
		}

		public int Count
		{
			get { return m_heap.Count; }
		}

		public void Push(T _item)
		{
			m_heap.Add(_item);
			SiftUp(m_heap.Count - 1);
		}

		public T Pop()
		{
			// The last item fills the root and sifts down. On an empty queue, reading index 0
			// throws.
			T result = m_heap[0];
			int last = m_heap.Count - 1;
			m_heap[0] = m_heap[last];
			m_heap.RemoveAt(last);
			if (m_heap.Count > 0)
			{
				SiftDown(0);
			}
			return result;
		}

		public void Update(T _item)
		{
			// An item that is not in the heap is ignored.
			int index = m_heap.IndexOf(_item);
			if (index < 0)
			{
				return;
			}
			// SiftUp returns where the item stopped, and SiftDown starts from there. At most one
			// of the two moves the item.
			SiftDown(SiftUp(index));
		}

		public void Clear()
		{
			m_heap.Clear();
		}

		private int SiftUp(int _index)
		{
			while (_index > 0)
			{
				int parent = (_index - 1) / 2;
				// With >= an equal item stops climbing, so ties do not swap.
				if (m_comparer.Compare(m_heap[_index], m_heap[parent]) >= 0)
				{
					break;
				}
				Swap(_index, parent);
				_index = parent;
			}
			return _index;
		}

		private void SiftDown(int _index)
		{
			while (true)
			{
				int smallest = _index;
				int left = 2 * _index + 1;
				int right = left + 1;
				if (left < m_heap.Count && m_comparer.Compare(m_heap[left], m_heap[smallest]) < 0)
				{
					smallest = left;
				}
				if (right < m_heap.Count && m_comparer.Compare(m_heap[right], m_heap[smallest]) < 0)
				{
					smallest = right;
				}
				if (smallest == _index)
				{
					return;
				}
				Swap(_index, smallest);
				_index = smallest;
			}
		}

		private void Swap(int _a, int _b)
		{
			T temp = m_heap[_a];
			m_heap[_a] = m_heap[_b];
			m_heap[_b] = temp;
		}
	}
}
