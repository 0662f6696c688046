/*
 * Single-line text entry with a blinking caret, plus a concrete string event type that Unity can
 * serialize. Update edits the value, and on Enter it passes the value to m_onEdited, clears it and
 * deactivates the object.
 */
using UnityEngine;
using UnityEngine.Events;

//==============================================================================
[System.Serializable]
public class StringEvent : UnityEvent<string> {
}

//==============================================================================
public class HUDTextInput : MonoBehaviour {
	//==========================================================================
	static HUDTextInput s_active = null;

	//==========================================================================
	public TextMesh		m_text;
	public StringEvent	m_onEdited;

	bool				m_blink;
	string				m_value = string.Empty;

	//==========================================================================
	void		OnEnable () {
		s_active = this;
	}

	void		Update () {
		bool	newValue	= false;
		string	input		= Input.inputString;
		if(input.Length > 0) {
			// Only the first character picks the action; when appending, the whole frame's input
			// string is added.
			char	ch = input[0];
			if(ch == 8) {
				if(m_value.Length > 0) {
					m_value	= m_value.Substring(0, m_value.Length - 1);
					newValue	= true;
				}
			} else if(ch == '\n' || ch == '\r') {
				if(m_onEdited != null) {
					m_onEdited.Invoke(m_value);
				}
				m_value = string.Empty;
				gameObject.SetActive(false);
			} else {
				m_value	+= input;
				newValue	= true;
			}
		}

		if(m_text) {
			// The caret shows about half of each second; text is rebuilt only when the value or
			// caret phase changes, so SetValue appears at the next phase change.
			bool	blink = Mathf.RoundToInt(Time.time * 10) % 10 < 5;
			if(newValue || m_blink != blink) {
				m_text.text	= m_value;
				if(blink) {
					m_text.text	+= "|";
				}
				m_blink	= blink;
			}
		}
	}

	public void		SetValue (string value) {
		m_value = value;
	}
}
