/*
 * Plays named sounds through a unit. The last SoundManager enabled becomes the shared instance.
 * Play finds the first Sound with a matching label, then passes a random clip and a random pitch
 * from that entry's range to the emitter.
 */
using UnityEngine;
using System;

public class SoundManager : MonoBehaviour
{
	private static SoundManager s_me = null;

	[Serializable]
	public class Sound
	{
		public string label = string.Empty;
		public AudioClip[] variants;

		public float m_pitchMin = 1f;
		public float m_pitchMax = 1f;
	}

	public Sound[] m_sounds;

	void OnEnable () { s_me = this; }

	static public void Play (string label, BaseUnit emitter)
	{
		if (s_me && emitter && label.Length > 0)
		{
			for (int i = 0, imax = s_me.m_sounds.Length; i < imax; ++i)
			{
				Sound sound = s_me.m_sounds[i];

				if (sound.label != label) continue;

				int variants = sound.variants.Length;

				if (variants > 0)
				{
					emitter.PlaySound(sound.variants[UnityEngine.Random.Range(0, variants)], UnityEngine.Random.Range(sound.m_pitchMin, sound.m_pitchMax));
				}
				// Stops at the first matching label even when that entry has no clips, so any
				// later entries with the same label are never used.
				break;
			}
		}
	}
}
