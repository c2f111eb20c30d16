namespace TorvaTec
{
	/// <summary>
	/// A barrier of the playfield: no link passes within Radius of it. It is no city and belongs to
	/// no one; a BARRIER_DESTRUCTION card removes it.
	/// </summary>
	public class Barrier : Node
	{
		public float Radius = 3f;

		public void Init(float _radius)
		{
			InitDataObject(true);
			InitUi();
			Radius = _radius;
			Ready = true;
		}
	}
}
