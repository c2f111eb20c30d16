using UnityEngine;

namespace TorvaTec
{
	/// <summary>
	/// The viruses a city holds, shown by its container visuals.
	/// </summary>
	public class NodeContainer : MonoBehaviour
	{
		public ContainerVisuals ContainerVisuals;

		public float VirusCount { get; set; }
		public NodeData Data { get; private set; }

		public void Init(NodeData _data, float _virusCount)
		{
			Data = _data;
			VirusCount = _virusCount;
			ContainerVisuals.Init(this);
		}
	}
}
