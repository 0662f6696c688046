/*
 * Flipbook animation that swaps a MeshFilter's mesh between frame meshes, and can pin the object
 * to a fixed rotation each frame.
 */
using UnityEngine;

//==============================================================================
public class HUDSprite : MonoBehaviour {
	//==========================================================================
	public int			m_frame;

	public MeshFilter	m_meshFilter;
	public Mesh[]		m_frames;

	public bool			m_updateTransform = true;
	public bool			m_play = true;
	public float		m_frameRate = 30;

	Vector3		m_rotation = Vector3.zero;

	//==========================================================================
	public bool		active {
		get { return gameObject.activeSelf; }
		set {
			if(value != gameObject.activeSelf) {
				gameObject.SetActive(value);
			}
		}
	}
	public int		frames {
		get { return m_frames.Length; }
	}

	public int		frame {
		get { return m_frame; }
		set {
			// Out-of-range or unchanged values are ignored; while m_play is on, Update overwrites
			// the chosen frame.
			if(value != m_frame && value > -1 && value < m_frames.Length) {
				m_frame = value;
				if(m_meshFilter) {
					m_meshFilter.mesh	= m_frames[m_frame];
				}
			}
		}
	}

	//==========================================================================
	void		Awake () {
		m_rotation = transform.rotation.eulerAngles;
	}

	void		Update () {
		int		length = m_play && m_meshFilter ? m_frames.Length : 0;
		if(length > 0) {
			// The frame follows absolute game time: at 30 fps with 10 frames, time 1.0 gives 30 %
			// 10, which is frame 0.
			m_meshFilter.mesh	= m_frames[Mathf.RoundToInt(Time.time * m_frameRate) % length];
		}
		if(m_updateTransform) {
			transform.rotation	= Quaternion.Euler(270, 180, 0);
		}
	}
}
