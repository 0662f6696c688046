// Stand-in for Unity's engine (part MEDIA: audio), written from the game's calls. Nothing is heard; what plays is kept.
using System;

namespace UnityEngine
{
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float pitch = 1f;
		public float volume = 1f;
		public bool loop;
		public bool playOnAwake = true;
		public bool ignoreListenerVolume;

		[NonSerialized] bool m_playing;
		[NonSerialized] float m_start;		// unscaled time at which the clip's time 0 played
		[NonSerialized] float m_time;		// where Play starts the clip
		[NonSerialized] float m_oneShotEnd;	// unscaled time the last one-shot ends

		bool live { get { return enabled && gameObject.activeInHierarchy; } }

		// True while the clip plays (looping stays playing) or a one-shot has not ended; a disabled source stops.
		public bool isPlaying
		{
			get
			{
				if (!live)
					Stop();
				float now = Time.unscaledTime;
				if (m_playing && !loop && (clip == null || now - m_start >= clip.length))
				{
					m_playing = false;
					m_time = 0f;
				}
				return m_playing || now < m_oneShotEnd;
			}
		}

		public float time
		{
			get
			{
				if (!m_playing || clip == null || clip.length <= 0f)
					return m_time;
				float t = Time.unscaledTime - m_start;
				return loop ? t % clip.length : Math.Min(t, clip.length);
			}
			set
			{
				m_time = value;
				m_start = Time.unscaledTime - value;
			}
		}

		public void Play()
		{
			if (!live || clip == null)
				return;
			m_playing = true;
			m_start = Time.unscaledTime - m_time;
		}

		public void Stop()
		{
			m_playing = false;
			m_time = 0f;
			m_oneShotEnd = 0f;
		}

		public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
		{
			if (live && clip != null)
				m_oneShotEnd = Math.Max(m_oneShotEnd, Time.unscaledTime + clip.length);
		}
	}

	// Silent placeholder with a length.
	public class AudioClip : Object
	{
		public int samples { get; private set; }
		public int channels { get; private set; }
		public int frequency { get; private set; }
		public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }

		AudioClip() { }

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
		}
	}

	public static class AudioListener
	{
		public static float volume = 1f;
	}
}
