namespace GarneRa.AStar
{
	/// <summary>
	/// One cell of the grid handed to Pathfinder.Init by its caller.
	/// </summary>
	public interface ICell
	{
		/// <summary>
		/// A bit flag; PathSmoother lets a straight line cross a cell whose type is in its ignore
		/// mask.
		/// </summary>
		uint CellType { get; }

		/// <summary>
		/// Whether a search may end on this cell.
		/// </summary>
		bool IsValidTarget();

		/// <summary>
		/// Whether this cell can be entered from the neighbouring cell _from.
		/// </summary>
		bool IsWalkable(ICell _from);
	}
}
