namespace GarneRa.AStar
{
	/// <summary>
	/// A set of path nodes kept by cell, so membership and lookup take one array access.
	/// </summary>
	public class OpenCloseMap
	{
		readonly PathNode[,] m_map;
		readonly int m_width;
		readonly int m_height;

		public OpenCloseMap(int _width, int _height)
		{
			m_width = _width;
			m_height = _height;
			m_map = new PathNode[_width, _height];
		}

		public PathNode this[PathNode _node]
		{
			get { return m_map[_node.X, _node.Y]; }
		}

		public void Add(PathNode _node)
		{
			m_map[_node.X, _node.Y] = _node;
		}

		public void Remove(PathNode _node)
		{
			m_map[_node.X, _node.Y] = null;
		}

		public bool Contains(PathNode _node)
		{
			return m_map[_node.X, _node.Y] != null;
		}

		public void Clear()
		{
			for (int x = 0; x < m_width; x++)
			{
				for (int y = 0; y < m_height; y++)
				{
					m_map[x, y] = null;
				}
			}
		}
	}
}
