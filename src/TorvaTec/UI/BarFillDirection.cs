namespace TorvaTec.UI
{
	/// <summary>
	/// The side a ProgressBarFill fills from.
	/// </summary>
	public enum BarFillDirection
	{
		Left,
		Right
	}
}
