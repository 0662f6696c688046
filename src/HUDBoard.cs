/*
 * Builds a numbered score list by writing each entry into the template row's text meshes and then
 * cloning the m_player template under m_root. Each clone is placed m_playerOffset further along z.
 */
using UnityEngine;

//==============================================================================
public class HUDBoard : MonoBehaviour {
	//==========================================================================
	public Transform	m_root;
	public GameObject	m_player;
	public TextMesh		m_playerName;
	public TextMesh		m_playerScore;
	public Color		m_color;
	public Color		m_colorHighlight;
	public float		m_playerOffset = 1;

	int					m_playerIndex;
	float				m_offset;

	//==========================================================================
	public void		Clear () {
		if(!m_root) {
			return;
		}
		// Numbering starts at 1 only after Clear; before the first Clear the index is 0.
		m_playerIndex = 1;
		m_offset = 0;
		for(int x0 = 0, x1 = m_root.childCount; x0 < x1; x0++) {
			Destroy(m_root.GetChild(x0).gameObject);
		}
	}

	public void		AddPlayer (string playerName, string playerScore, bool isClient) {
		if(!m_root) {
			return;
		}
		if(m_playerName) {
			m_playerName.text	= string.Format("{0}. {1}", m_playerIndex, playerName);
			m_playerName.color	= isClient ? m_colorHighlight : m_color;
		}
		if(m_playerScore) {
			m_playerScore.text	= playerScore;
			m_playerScore.color	= isClient ? m_colorHighlight : m_color;
		}

		Vector3	pos = m_root.position;
		pos.z += m_offset;

		// Index and offset advance only when the clone exists, so a failed clone reuses the same
		// number and slot.
		GameObject	obj = Instantiate(m_player, pos, m_player.transform.rotation) as GameObject;
		if(obj) {
			obj.transform.SetParent(m_root, true);
			obj.SetActive(true);

			++m_playerIndex;
			m_offset += m_playerOffset;
		}
	}
}
