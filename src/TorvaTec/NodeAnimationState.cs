namespace TorvaTec
{
	/// <summary>
	/// What a node's model is doing: landing at the level start, starting to fly elsewhere,
	/// harvesting (its normal state) or shut down.
	/// </summary>
	public enum NodeAnimationState
	{
		LANDING,
		STARTING,
		HARVESTING,
		OFF
	}
}
