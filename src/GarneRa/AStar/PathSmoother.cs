using System.Collections.Generic;

namespace GarneRa.AStar
{
	/// <summary>
	/// Drops the waypoints of a grid path that a straight line can skip: from each kept point the
	/// path goes straight to the farthest later point whose line crosses only walkable cells.
	/// </summary>
	public static class PathSmoother
	{
		public static IntVector2[] Smooth(ICell[,] _cellList, IntVector2[] _path, uint _ignoreTypes)
		{
			if (_path.Length < 3)
			{
				return _path;
			}
			List<IntVector2> result = new List<IntVector2> { _path[0] };
			int anchor = 0;
			for (int i = 2; i < _path.Length; i++)
			{
				if (!IsLineFree(_cellList, _path[anchor], _path[i], _ignoreTypes))
				{
					anchor = i - 1;
					result.Add(_path[anchor]);
				}
			}
			result.Add(_path[_path.Length - 1]);
			return result.ToArray();
		}

		/// <summary>
		/// Walks the cells of the line from _from to _to (Bresenham); each must be walkable from the
		/// one before, or be of a type in _ignoreTypes.
		/// </summary>
		private static bool IsLineFree(ICell[,] _cellList, IntVector2 _from, IntVector2 _to, uint _ignoreTypes)
		{
			int dx = System.Math.Abs(_to.X - _from.X);
			int dy = -System.Math.Abs(_to.Y - _from.Y);
			int stepX = _from.X < _to.X ? 1 : -1;
			int stepY = _from.Y < _to.Y ? 1 : -1;
			int error = dx + dy;
			int x = _from.X;
			int y = _from.Y;
			while (x != _to.X || y != _to.Y)
			{
				ICell previous = _cellList[x, y];
				int error2 = 2 * error;
				if (error2 >= dy)
				{
					error += dy;
					x += stepX;
				}
				if (error2 <= dx)
				{
					error += dx;
					y += stepY;
				}
				ICell cell = _cellList[x, y];
				if ((cell.CellType & _ignoreTypes) == 0 && !cell.IsWalkable(previous))
				{
					return false;
				}
			}
			return true;
		}
	}
}
