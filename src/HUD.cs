/*
 * Shows a stack of HUD text lines that slide in one after another, through static calls forwarded
 * to the most recently enabled HUD. With no HUD enabled, these calls return null or do nothing.
 * PrintText clones a prefab under the text root, places it below the previous line and delays its
 * slide-in by the running delay, and NewLine adds gaps. ClearText resets offset, delay, freeze and
 * fade and destroys the lines; Clear and an expired Fade both call it.
 */
using UnityEngine;
using UnityEngine.Events;

//==============================================================================
public class HUD : MonoBehaviour {
	//==========================================================================
	static HUD s_active = null;
	public static bool	isActive {
		get { return HUDElement.isActive; }
	}
	public static bool	canPlay {
		// Gameplay input is allowed only while no HUDElement button exists and the HUD, if any, is
		// not frozen; ClearText lifts the freeze.
		get { return !HUDElement.isButtonActive && (!s_active ? true : !s_active.m_freeze); }
	}

	//==========================================================================
	public Transform	m_textRoot;
	public bool			m_stayOnCenter = true;

	public HUDElement	m_text;
	public HUDElement	m_textBig;
	public HUDElement	m_textPlayer;
	public HUDElement	m_textTitle;
	public TextMesh		m_textWorld;

	public float		m_newLineDelay;
	public float		m_newLineOffset = 1;
	public float		m_slide = 100;

	public AudioSource	m_audio;
	public AudioClip	m_defaultSound;

	bool			m_freeze = false;

	int				m_colorIndex;
	float			m_offset;
	float			m_nextDelay;
	float			m_fade;

	//==========================================================================
	void		OnEnable () { s_active = this; }

	void		LateUpdate () {
		if(m_stayOnCenter && GameManager.isActive) {
			transform.position = CamController.centerOnPlane;
		}
		// Fade countdown, decremented inside the test: Fade(2) clears about two seconds later, and
		// a value at or below 0.001 never clears.
		if(m_fade > 0.001f && (m_fade -= Time.deltaTime) < 0.001f) {
			ClearText();
		}
	}

	//==========================================================================
	void		ClearText () {
		if(!m_textRoot) {
			return;
		}
		m_freeze = false;
		m_offset = 0;
		m_nextDelay = 0.1f;
		m_fade = 0;

		transform.position = CamController.centerOnPlane;
		// Destroy is deferred to the end of the frame, so child indices stay valid during this
		// loop.
		for(int x0 = 0, x1 = m_textRoot.childCount; x0 < x1; x0++) {
			Destroy(m_textRoot.GetChild(x0).gameObject);
		}
	}

	HUDElement	PrintText (HUDElement prefab, string text) {
		if(!m_textRoot) {
			return null;
		}
		Vector3	pos = m_textRoot.position;
		pos.z += m_offset;

		HUDElement	ele = Instantiate(prefab, pos, prefab.transform.rotation) as HUDElement;
		if(!ele) {
			return null;
		}

		ele.text = text;

		Transform	tr0 = ele.transform;
		tr0.SetParent(m_textRoot, true);

		Vector3	v0 = tr0.localPosition;
		// Starts the line m_slide units aside; HUDElement.Update eases local x back to 0.
		v0.x += m_slide;
		tr0.localPosition = v0;

		ele.gameObject.SetActive(true);
		// A negative transition is a wait, so with transition times of 1 the second line after a
		// clear waits 1.1 seconds.
		ele.m_transition -= m_nextDelay;

		Vector3	v1 = m_textRoot.localPosition;
		// Recentres the block: after two lines of height 2 the offset is -4, so the third print
		// moves the root to z 2.
		v1.z = m_offset * -0.5f;
		m_textRoot.localPosition = v1;

		m_offset	-= ele.height;
		m_nextDelay	+= ele.m_transitionTime;

		return ele;
	}

	//==========================================================================
	public static void		Clear () {
		if(s_active) {
			s_active.ClearText();
		}
	}
	public static void		Fade (float wait) {
		if(s_active) {
			s_active.m_fade = wait;
		}
	}
	public static void		Freeze () {
		if(s_active) {
			s_active.m_freeze = true;
		}
	}

	public static void			NewLine (int count = 1) {
		if(!s_active) {
			return;
		}
		// Skipped while the offset is still about zero, as right after a clear, so a block never
		// opens with a gap; the delay is added once whatever the count.
		if(s_active.m_offset * s_active.m_offset < 0.001f) {
			return;
		}
		s_active.m_offset -= count * s_active.m_newLineOffset;
		s_active.m_nextDelay += s_active.m_newLineDelay;
	}

	public static HUDElement	Print (string text) {
		return s_active ? s_active.PrintText(s_active.m_text, text) : null;
	}
	public static HUDElement	PrintBig (string text) {
		return s_active ? s_active.PrintText(s_active.m_textBig, text) : null;
	}
	public static HUDElement	PrintPlayer (string text) {
		return s_active ? s_active.PrintText(s_active.m_textPlayer, text) : null;
	}
	public static HUDElement	PrintTitle (string text) {
		return s_active ? s_active.PrintText(s_active.m_textTitle, text) : null;
	}
	public static TextMesh		PrintWorld (string text, Vector3 pos, float duration) {
		TextMesh src = s_active ? s_active.m_textWorld : null;
		if(!src) {
			return null;
		}
		TextMesh dst = Instantiate(src, pos, src.transform.rotation) as TextMesh;
		if(!dst) {
			return null;
		}
		dst.text = text;
		dst.gameObject.SetActive(true);
		// A duration of about zero or less keeps the world text alive.
		if(duration > 0.001f) {
			Destroy(dst.gameObject, duration);
		}
		return dst;
	}

	public static void	PlaySound (AudioClip clip = null) {
		AudioSource snd = s_active ? s_active.m_audio : null;
		if(snd) {
			// A null clip falls back to the default sound.
			snd.PlayOneShot(clip ? clip : s_active.m_defaultSound);
		}
	}
	public static void	StopSounds () {
		AudioSource snd = s_active ? s_active.m_audio : null;
		if(snd) {
			snd.Stop();
		}
	}
}
