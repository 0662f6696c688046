/*
 * Turns a section's mesh renderer off while its bounds lie outside the camera frustum. In the
 * editor it draws those bounds in yellow when the section is selected.
 */
using UnityEngine;

public class MapSection : MonoBehaviour
{
    public MeshRenderer m_mesh;

	void Awake () {
		if ( m_mesh == null )
		    m_mesh = GetComponentInChildren<MeshRenderer>();
	}

	void Update () {
		if ( m_mesh == null )
			return;

		bool visible = CamController.InFrustum(m_mesh.bounds);
		if ( m_mesh.enabled != visible )
		    m_mesh.enabled = visible;
	}

	void OnDrawGizmosSelected () {
        if (m_mesh)
        {
            Gizmos.color = new Color(1, 1, 0);
            Gizmos.DrawWireCube(m_mesh.bounds.center, m_mesh.bounds.size);
        }
    }
}
