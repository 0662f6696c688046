/*
 * A HUD text line that slides in after an optional wait, can blink, and can act as a menu button.
 * It animates itself in Update using unscaled time, so it still moves while the game is paused.
 * MakeButton adds buttons to a static list. SelectPrev, SelectNext and cursor hits move one shared
 * selection, and ClickSelected fires the selected button. s_last tracks the latest enabled element
 * for HUD.isActive.
 */
using UnityEngine;
using UnityEngine.Events;

//==============================================================================
public class HUDElement : MonoBehaviour, ICursorCollider {
	//==========================================================================
	static float	s_nextActivationDelay = 0;
	public static float	nextActivationDelay {
		get { return s_nextActivationDelay; }
		set { s_nextActivationDelay = value; }
	}

	static HUDElement s_last		= null;
	public static bool	isActive {
		get { return s_last != null; }
	}

	static HUDElement		s_firstButton	= null;
	static HUDElement		s_lastButton	= null;
	static HUDElement		s_selected		= null;
	/// <summary>
	/// Buttons form a static doubly linked list in creation order; a disabled end hands its place
	/// to its neighbour, so the list is empty once its last button is disabled.
	/// </summary>
	public static bool		isButtonActive {
		get { return s_firstButton != null; }
	}

	//==========================================================================
	public TextMesh		m_text;
	public TextMesh		m_textB;
	public TextMesh		m_textC;
	public MeshRenderer	m_textMesh;
	public MeshRenderer	m_textBMesh;
	public MeshRenderer	m_textCMesh;
	public MeshRenderer	m_marker;
	public MeshRenderer	m_plate;

	public AudioClip	m_activateSound;

	public float		m_customHeight;
	public float		m_transition;
	public float		m_transitionTime = 1;

	bool		m_blink;
	bool		m_blinking;
	int			m_blinkInterval = 8;
	float		m_blinkTime;

	HUDElement				m_prevButton;
	HUDElement				m_nextButton;
	UnityEvent				m_onClick;
	Color					m_textColor;

	public bool			blink {
		get { return m_blinking; }
		set {
			// Turning blinking off forces the text visible, and turning it on restarts the blink
			// clock; m_blink then holds the visible phase.
			if(!value && m_blinking) {
				m_textMesh.enabled	= true;
			}
			if((m_blinking = m_blink = value)) {
				m_blinkTime			= Time.unscaledTime;
				m_textMesh.enabled	= true;
			}
		}
	}
	public int			blinkInterval {
		get { return m_blinkInterval; }
		set { m_blinkInterval = Mathf.Clamp(value, 1, 10); }
	}
	public float		height {
		// A custom height wins when set; otherwise the text mesh's full world depth along z, or 0
		// without a mesh.
		get { return m_customHeight > 0.001f ? m_customHeight : m_textMesh ? m_textMesh.bounds.extents.z * 2 : 0; }
	}

	public string		text {
		get { return m_text ? m_text.text : string.Empty; }
		set { if(m_text) { m_text.text = value; } }
	}
	public string		textB {
		get { return m_textB ? m_textB.text : string.Empty; }
		set { if(m_textB) { m_textB.text = value; } if(m_textBMesh) { m_textBMesh.enabled = true; } }
	}
	public string		textC {
		get { return m_textC ? m_textC.text : string.Empty; }
		set { if(m_textC) { m_textC.text = value; } if(m_textCMesh) { m_textCMesh.enabled = true; } }
	}

	public Color		textColor {
		get { return m_text ? m_text.color : Color.white; }
		set { if(m_text) { m_text.color = value; } if(m_textB) { m_textB.color = value; } if(m_textC) { m_textC.color = value; } }
	}

	//==========================================================================
	void		OnEnable () {
		if(m_text) {
			// The enabled color is the full-brightness one shown when selected; Deselect dims it
			// to 76%.
			m_textColor = m_text.color;
		}
		s_last = this;
	}
	void		OnDisable () {
		if(s_last == this) {
			s_last = null;
		}
		if(s_firstButton == this) {
			s_firstButton = m_nextButton;
		}
		if(s_lastButton == this) {
			s_lastButton = m_prevButton;
		}
		if(s_selected == this) {
			s_selected = null;
		}
	}

	void		Update () {
		if(m_blinking) {
			// Counts 0.1-second ticks: interval 8 shows ticks 0-4 and hides 5-7, giving 0.5s on
			// and 0.3s off, while intervals 1 and 2 never hide.
			bool	blink = Mathf.RoundToInt((Time.unscaledTime - m_blinkTime) * 10) % m_blinkInterval < m_blinkInterval / 2 + 1;
			if(blink != m_blink) {
				if(m_textMesh) {
					m_textMesh.enabled	= blink;
				}
				m_blink					= blink;
			}
		}

		// The wait counts up in unscaled seconds; at zero the activate sound plays and the slide
		// begins next frame.
		if(m_transition < -0.001f) {
			if((m_transition += Time.unscaledDeltaTime) > -0.001f) {
				m_transition = 0;
				if(m_activateSound) {
					HUD.PlaySound(m_activateSound);
				}
			}
			return;
		}
		if(m_transition > 0.999f) {
			return;
		}

		Vector3	pos = transform.localPosition;

		// Progress runs 0 to 1 over m_transitionTime seconds, or over 1 second when that is about
		// zero.
		float	speed = m_transitionTime > 0.001f ? 1.0f / m_transitionTime : 1;
		if((m_transition += Time.unscaledDeltaTime * speed) > 0.999f) {
			pos.x = 0;
			transform.localPosition = pos;
			if(m_onClick != null) {
				// Added once, when the slide ends, so a button can be hit by the cursor only after
				// it has settled.
				gameObject.AddComponent<BoxCollider>();
			}

		} else {
			// Lerps from the current x with factor t squared, so the line starts slowly and speeds
			// into place.
			pos.x = Mathf.Lerp(pos.x, 0, Mathf.Pow(m_transition, 2));
			transform.localPosition = pos;
		}
	}

	void		Select () {
		if(!gameObject.activeInHierarchy || s_selected == this) {
			return;
		}
		if(s_selected) {
			s_selected.Deselect();
		}
		if(m_marker) {
			m_marker.enabled	= true;
		}
		if(m_text) {
			m_text.color		= m_textColor;
		}
		HUD.PlaySound();
		s_selected				= this;
	}
	void		Deselect () {
		if(m_marker) {
			m_marker.enabled	= false;
		}
		if(m_text) {
			m_text.color		= m_textColor * 0.76f;
		}
	}

	void		Click () {
		// Clicks are ignored until the slide has finished.
		if(m_onClick == null || m_transition < 0.999f) {
			return;
		}
		m_onClick.Invoke();
	}

	public void		SetTextMaterial (Material mat) {
		if(m_textMesh) {
			m_textMesh.material = mat;
		}
		if(m_textBMesh) {
			m_textBMesh.material = mat;
		}
		if(m_textCMesh) {
			m_textCMesh.material = mat;
		}
		if(m_marker) {
			m_marker.material = mat;
		}
	}
	public void		SetPlateMaterial (Material mat) {
		if(m_plate) {
			m_plate.material = mat;
		}
	}

	public void		MakeButton (UnityAction onClickAction) {
		if(s_lastButton) {
			s_lastButton.m_nextButton	= this;
			m_prevButton				= s_lastButton;
		}
		s_lastButton = this;
		// The first button is selected unless the mouse is in use; every other button starts
		// dimmed.
		if(s_firstButton == null) {
			s_firstButton = this;
			if(!InputController.mouseActive) {
				Select();
			}
		}
		if(this != s_selected) {
			Deselect();
		}
		if(onClickAction != null) {
			// The event is created for the first listener; later calls add more listeners to it.
			if(m_onClick != null || (m_onClick = new UnityEvent()) != null) {
				m_onClick.AddListener(onClickAction);
			}
		}
	}

	public bool		OnCursorHit (bool onEnter) {
		if(onEnter) {
			Select();
		} else if(this == s_selected) {
			Deselect();
			s_selected = null;
		}
		return true;
	}

	public static void	ClickSelected () {
		if(s_selected) {
			s_selected.Click();
		}
	}
	/// <summary>
	/// With a selection, moves to the neighbour and stops at the list ends; with none, both
	/// directions start at the first button.
	/// </summary>
	public static void	SelectPrev () {
		if(s_selected) {
			if(s_selected.m_prevButton) {
				s_selected.m_prevButton.Select();
			}
		} else if(s_firstButton) {
			s_firstButton.Select();
		}
	}
	public static void	SelectNext () {
		if(s_selected) {
			if(s_selected.m_nextButton) {
				s_selected.m_nextButton.Select();
			}
		} else if(s_firstButton) {
			s_firstButton.Select();
		}
	}
}
