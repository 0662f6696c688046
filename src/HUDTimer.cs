/*
 * Counts down to m_endTime in unscaled seconds and shows hh:mm:ss; for example, 3725 seconds shows
 * as 01:02:05.
 */
using UnityEngine;

//==============================================================================
public class HUDTimer : MonoBehaviour {
	//==========================================================================
	public float	m_endTime;
	public TextMesh	m_text;

	int		m_timeLeft;

	//==========================================================================
	void		Update () {
		if(!m_text) {
			return;
		}
		int		secs = Mathf.RoundToInt(m_endTime - Time.unscaledTime);
		// Redraws only when the rounded second changes, and stops once the time has run out.
		if(secs >= 0 && secs != m_timeLeft) {
			int	sec	=  secs % 60;
			int	min	= (secs / 60) % 60;
			int	hr	=  secs / 3600;

			m_text.text	= string.Format("{0:00}:{1:00}:{2:00}", hr, min, sec);
			m_timeLeft	= secs;
		}
	}
}
