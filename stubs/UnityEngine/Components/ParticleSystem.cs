// Stands in for UnityEngine.ParticleSystem: keeps a playing flag and the emission flag; no particles are simulated.
namespace UnityEngine
{
	public sealed class ParticleSystem : Component
	{
		private bool m_playing = true;
		private bool m_emitting = true;

		public struct EmissionModule
		{
			private readonly ParticleSystem m_system;

			internal EmissionModule(ParticleSystem _system)
			{
				m_system = _system;
			}

			public bool enabled
			{
				set { m_system.m_emitting = value; }
			}
		}

		public EmissionModule emission
		{
			get { return new EmissionModule(this); }
		}

		public bool enableEmission
		{
			get { return m_emitting; }
			set { m_emitting = value; }
		}

		public bool isPlaying
		{
			get { return m_playing; }
		}

		public void Play(bool _withChildren = true)
		{
			SetPlaying(true);
		}

		public void Stop()
		{
			SetPlaying(false);
		}

		public void Clear()
		{
		}

		public bool IsAlive(bool _withChildren)
		{
			foreach (ParticleSystem system in GetComponentsInChildren<ParticleSystem>())
			{
				if (system.m_playing)
				{
					return true;
				}
			}
			return false;
		}

		// The game always plays and stops a system with its children.
		private void SetPlaying(bool _playing)
		{
			m_playing = _playing;
			foreach (ParticleSystem system in GetComponentsInChildren<ParticleSystem>())
			{
				system.m_playing = _playing;
			}
		}
	}
}
