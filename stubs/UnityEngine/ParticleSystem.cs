// Stand-in for Unity's ParticleSystem: holds its state and emits nothing.
namespace UnityEngine
{
	public sealed class ParticleSystem : Component
	{
		bool m_playing;

		public bool isPlaying { get { return m_playing; } }
		public bool loop { get; set; }
		public Color startColor { get; set; } = Color.white;
		public void Play() { m_playing = true; }
		public void Stop() { m_playing = false; }
		public void Pause() { m_playing = false; }
	}
}
