// Stand-in for Unity's Animation, AnimationState, AnimationClip and their enums: clips "play" for their length and animate nothing.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum WrapMode
	{
		Once = 1,
		Loop = 2,
		PingPong = 4,
		Default = 0,
		ClampForever = 8,
		Clamp = 1
	}

	public enum QueueMode
	{
		CompleteOthers = 0,
		PlayNow = 2
	}

	public enum PlayMode
	{
		StopSameLayer = 0,
		StopAll = 4
	}

	public sealed class AnimationClip : Object
	{
		public float length { get; set; } = 1f;
		public WrapMode wrapMode { get; set; }
	}

	public sealed class AnimationState
	{
		internal Animation m_owner;
		internal bool m_playing;

		public string name { get; set; }
		public AnimationClip clip { get; internal set; }
		public bool enabled { get { return m_playing; } set { m_playing = value; } }
		public float time { get; set; }
		public float speed { get; set; } = 1f;

		public float normalizedSpeed
		{
			get { return length > 0f ? speed / length : 0f; }
			set { speed = value * length; }
		}
		public int layer { get; set; }
		public WrapMode wrapMode { get; set; }
		public float length { get { return clip != null ? clip.length : 0f; } }

		public float normalizedTime
		{
			get { return length > 0f ? time / length : 0f; }
			set { time = value * length; }
		}
	}

	public sealed class Animation : Behaviour, IEnumerable, IEngineTick
	{
		readonly List<AnimationState> m_states = new List<AnimationState>();
		readonly List<string> m_queue = new List<string>();
		bool m_autoPlayed;

		public AnimationClip clip { get; set; }
		public bool playAutomatically { get; set; } = true;
		public WrapMode wrapMode { get; set; }

		public AnimationState this[string name]
		{
			// An unknown name creates a new state with a clip of length 1 here; Unity's indexer
			// gives null for a name with no state.
			get { return State(name, true); }
		}

		AnimationState State(string name, bool create)
		{
			if (name == null)
				return null;
			foreach (AnimationState s in m_states)
				if (s.name == name)
					return s;
			if (!create)
				return null;
			AnimationClip c = clip != null && clip.name == name ? clip : new AnimationClip { name = name };
			return AddState(c, name);
		}

		AnimationState AddState(AnimationClip c, string name)
		{
			AnimationState s = new AnimationState();
			s.m_owner = this;
			s.name = name;
			s.clip = c;
			s.wrapMode = c.wrapMode != WrapMode.Default ? c.wrapMode : wrapMode;
			m_states.Add(s);
			return s;
		}

		public int GetClipCount()
		{
			return m_states.Count;
		}

		public bool isPlaying
		{
			get
			{
				foreach (AnimationState s in m_states)
					if (s.m_playing)
						return true;
				return false;
			}
		}

		public bool IsPlaying(string name)
		{
			AnimationState s = State(name, false);
			return s != null && s.m_playing;
		}

		public bool Play()
		{
			return clip != null ? Play(clip.name) : m_states.Count > 0 && Play(m_states[0].name);
		}

		public bool Play(string animation)
		{
			return Play(animation, PlayMode.StopSameLayer);
		}

		public bool Play(string animation, PlayMode mode)
		{
			// An unknown name is given a new state and the call returns true, where Unity returns
			// false when no clip can be played.
			AnimationState target = State(animation, true);
			if (target == null)
				return false;
			foreach (AnimationState s in m_states)
				if (s != target && (mode == PlayMode.StopAll || s.layer == target.layer))
					s.m_playing = false;
			target.m_playing = true;
			target.time = target.speed < 0f ? target.length : 0f;
			return true;
		}

		/// <summary>
		/// Every CrossFade overload switches at once with no blend; fadeLength is ignored, where
		/// Unity fades over it.
		/// </summary>
		public void CrossFade(string animation)
		{
			Play(animation);
		}

		public void CrossFade(string animation, float fadeLength)
		{
			Play(animation);
		}

		public void CrossFade(string animation, float fadeLength, PlayMode mode)
		{
			Play(animation, mode);
		}

		public AnimationState PlayQueued(string animation)
		{
			return PlayQueued(animation, QueueMode.CompleteOthers);
		}

		public AnimationState PlayQueued(string animation, QueueMode queue)
		{
			AnimationState s = State(animation, true);
			if (queue == QueueMode.PlayNow || !isPlaying)
				Play(animation);
			else
				m_queue.Add(animation);
			return s;
		}

		public AnimationState CrossFadeQueued(string animation)
		{
			return PlayQueued(animation, QueueMode.CompleteOthers);
		}

		/// <summary>
		/// fadeLength is ignored and the state is queued or played exactly as PlayQueued does, with
		/// no blend.
		/// </summary>
		public AnimationState CrossFadeQueued(string animation, float fadeLength, QueueMode queue)
		{
			return PlayQueued(animation, queue);
		}

		public void Stop()
		{
			m_queue.Clear();
			foreach (AnimationState s in m_states)
			{
				s.m_playing = false;
				s.time = 0f;
			}
		}

		public void Stop(string name)
		{
			AnimationState s = State(name, false);
			if (s != null)
			{
				s.m_playing = false;
				s.time = 0f;
			}
		}

		internal override void OnCloned(Component source)
		{
			foreach (AnimationState s in ((Animation)source).m_states)
			{
				AnimationState n = AddState(s.clip, s.name);
				n.wrapMode = s.wrapMode;
				n.speed = s.speed;
				n.layer = s.layer;
			}
		}

		public IEnumerator GetEnumerator()
		{
			return new List<AnimationState>(m_states).GetEnumerator();
		}

		void IEngineTick.Tick(float deltaTime)
		{
			if (!m_autoPlayed)
			{
				m_autoPlayed = true;
				if (playAutomatically && clip != null && !isPlaying)
					Play(clip.name);
			}
			foreach (AnimationState s in m_states.ToArray())
			{
				if (!s.m_playing)
					continue;
				s.time += deltaTime * s.speed;
				WrapMode mode = s.wrapMode;
				bool ended = s.speed >= 0f ? s.time >= s.length : s.time <= 0f;
				if (ended && (mode == WrapMode.Once || mode == WrapMode.Default))
				{
					s.m_playing = false;
					s.time = 0f;
				}
				else if (ended && mode == WrapMode.ClampForever)
					s.time = s.speed >= 0f ? s.length : 0f;
				else if (ended && s.length > 0f)
					s.time = Mathf.Repeat(s.time, s.length);
			}
			if (m_queue.Count > 0 && !isPlaying)
			{
				string next = m_queue[0];
				m_queue.RemoveAt(0);
				Play(next);
			}
		}
	}
}
