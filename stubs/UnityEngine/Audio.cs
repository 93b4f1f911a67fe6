// Stand-in for Unity's AudioClip and AudioSource: they hold their values and play nothing (a clip "plays" for its length).
namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		public float length { get; set; } = 1f;
	}

	public sealed class AudioSource : Behaviour, IEngineTick
	{
		bool m_playing;
		bool m_autoPlayed;

		public AudioClip clip { get; set; }
		public bool loop { get; set; }
		public float time { get; set; }
		public bool isPlaying { get { return m_playing; } }

		public void Play()
		{
			m_playing = clip != null;
			time = 0f;
			m_autoPlayed = true;
		}

		public void Stop()
		{
			m_playing = false;
			time = 0f;
		}

		public void Pause()
		{
			m_playing = false;
		}

		void IEngineTick.Tick(float deltaTime)
		{
			// A clip always auto-plays on the first tick, like playOnAwake, which here cannot be
			// turned off.
			if (!m_autoPlayed)
			{
				m_autoPlayed = true;
				if (clip != null)
					Play();
			}
			if (!m_playing || clip == null)
				return;
			time += deltaTime;
			if (time >= clip.length)
			{
				if (loop)
					time = clip.length > 0f ? time % clip.length : 0f;
				else
					Stop();
			}
		}
	}

}
