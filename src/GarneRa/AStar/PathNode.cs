using System.Collections.Generic;

namespace GarneRa.AStar
{
	/// <summary>
	/// A search node: one per grid cell, with the scores of the running search.
	/// </summary>
	public class PathNode
	{
		/// <summary>
		/// Orders by F, ties by H, so the node nearer the end comes first.
		/// </summary>
		public static readonly IComparer<PathNode> COMPARER = new Comparer();

		public int X { get; private set; }
		public int Y { get; private set; }
		public ICell Cell { get; private set; }
		public double G { get; set; }
		public double H { get; set; }
		public double F { get; set; }

		public PathNode(int _x, int _y, ICell _cell)
		{
			X = _x;
			Y = _y;
			Cell = _cell;
		}

		public bool IsWalkable(ICell _from)
		{
			return Cell.IsWalkable(_from);
		}

		private class Comparer : IComparer<PathNode>
		{
			public int Compare(PathNode _a, PathNode _b)
			{
				int result = _a.F.CompareTo(_b.F);
				return result != 0 ? result : _a.H.CompareTo(_b.H);
			}
		}
	}
}
