// Stands in for UnityEngine's Renderer, MeshRenderer, MeshFilter and Light: they keep what is set on them and draw nothing.
namespace UnityEngine
{
	public class Renderer : Component
	{
		[SerializeField]
		private Material m_sharedMaterial;
		private Material m_instance;

		public Material sharedMaterial
		{
			get { return m_sharedMaterial; }
			set { m_sharedMaterial = value; }
		}

		public Material material
		{
			get
			{
				if (m_sharedMaterial != null && m_sharedMaterial != m_instance)
				{
					m_instance = new Material(m_sharedMaterial);
					m_sharedMaterial = m_instance;
				}
				return m_sharedMaterial;
			}
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public sealed class MeshFilter : Component
	{
		public Mesh mesh { get; set; }
	}

	public sealed class Light : Behaviour
	{
		public Color color { get; set; } = Color.white;
	}
}
