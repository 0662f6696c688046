/*
 * Lets the player rebind a named input axis from a HUD button. Set stores the label and axis and
 * makes the HUDElement on this object a button whose click calls Listen. While listening, Update
 * waits for escape or joystick axis movement, and Bind commits the result to InputController and
 * relabels the button. Only one instance listens at a time, tracked statically.
 */
using UnityEngine;
using UnityEngine.Events;

//==============================================================================
public class HUDBind : MonoBehaviour {
	//==========================================================================
	static HUDBind s_active = null;
	public static bool	isListening {
		get { return s_active != null; }
	}

	//==========================================================================
	public bool			m_listening;
	public string		m_label = string.Empty;
	public string		m_axis = string.Empty;

	public HUDElement	m_parent;

	//==========================================================================
	void		Listen () {
		// Starting a new listen finishes any pending one by rebinding it to its current axis.
		if(s_active) {
			s_active.Bind(s_active.m_axis);
		}
		s_active		= this;
		this.m_listening	= true;

		if(m_parent) {
			m_parent.text 			= m_label.ToUpper() + ":[MOVE AXIS]";
			m_parent.blink			= true;
			m_parent.blinkInterval	= 3;
		}
	}
	void		Bind (string newAxis) {
		if(s_active == this) {
			s_active = null;
		}
		m_listening	= false;
		m_axis		= newAxis;

		if(m_parent) {
			m_parent.text	= m_label.ToUpper() + ":[" + m_axis.ToUpper() + "]";
			m_parent.blink	= false;
		}
		InputController.BindAxis(m_label, m_axis);
	}

	void		Update () {
		if(!m_listening) {
			return;
		}
		// Escape cancels by keeping the old axis; otherwise the first moving axis in this order
		// wins.
		if(Input.GetButtonDown("escape")) {
			Bind(m_axis);

		} else if(InputController.CheckAxis("joyAxisX")) {
			Bind("joyAxisX");

		} else if(InputController.CheckAxis("joyAxisY")) {
			Bind("joyAxisY");

		} else if(InputController.CheckAxis("joyAxis3")) {
			Bind("joyAxis3");

		} else if(InputController.CheckAxis("joyAxis4")) {
			Bind("joyAxis4");

		} else if(InputController.CheckAxis("joyAxis5")) {
			Bind("joyAxis5");
		}
	}

	public void		Set (string label, string currentAxis) {
		m_label	= label;
		m_axis	= currentAxis;
		// Wiring happens only on the first call that finds a HUDElement; later calls change the
		// fields but not the label or click handler.
		if(!m_parent && (m_parent = GetComponent<HUDElement>())) {
			m_parent.text 			= m_label.ToUpper() + ":[" + m_axis.ToUpper() + "]";
			m_parent.MakeButton(delegate() { Listen(); });
		}
	}
}
