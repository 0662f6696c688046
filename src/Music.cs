/*
 * Plays one looping track only while a game is running and the client unit is alive. The volume is
 * a static 0–10 setting shared by all instances and stored in PlayerPrefs. CycleVolume applies it
 * to the last enabled instance.
 */
using UnityEngine;

public class Music : MonoBehaviour
{
	public AudioClip m_track;
	
	static Music s_active;
	static int s_volume = 10;
	AudioSource m_audio;

	void OnEnable () {
		// The volume is read from PlayerPrefs only while no instance has been active, so later
		// enables keep the in-memory value.
		if ( s_active == null )
			s_volume = PlayerPrefs.GetInt("music2",6);
		if ( m_audio == null ) {
			m_audio = gameObject.AddComponent<AudioSource>();
			m_audio.playOnAwake = false;
			m_audio.loop = true;
			m_audio.ignoreListenerVolume = true;
		    m_audio.clip = m_track;
		}
		if ( m_audio ) {
			m_audio.volume = s_volume*0.1f;
			m_audio.enabled = s_volume > 0 ? true : false;
			m_audio.Stop();
		}
		s_active = this;
	}

	void Update () {
		if ( m_audio == null )
			return;
		if ( m_audio.enabled ) {
			bool playing = m_audio.isPlaying;
			if ( playing && m_audio.volume < 0.001f ) {
				m_audio.Stop();
				m_audio.enabled = false;
				return;
			}
			BaseUnit client = BaseUnit.client;
			bool active = GameManager.isActive && client && client.isAlive;
			if ( active && !playing ) {
				// Playback resumes at game time wrapped to the clip length. Time 130 with a 60 s
				// clip starts at 10 s.
				m_audio.time = Mathf.Repeat(GameManager.time, m_audio.clip.length);
				m_audio.Play();
			}
			else if ( ! active && playing )
				m_audio.Stop();
		}
		if ( Input.GetKeyDown(KeyCode.M) )
			m_audio.enabled = ! m_audio.enabled;
	}

	public static string GetVolume ()
	{
		return s_volume > 0 ? string.Format("MUSIC:{0}%",s_volume*10) : "MUSIC:OFF";
	}
	public static void CycleVolume () {
		// Wraps from 10 back to 0, which turns music off.
		s_volume = (s_volume+1)%11;
		PlayerPrefs.SetInt("music2",s_volume);
		AudioSource audio = s_active ? s_active.m_audio : null;
		if ( audio ) {
			audio.enabled = s_volume > 0 ? true : false;
			audio.volume = s_volume*0.1f;
		}
	}
}
