/*
 * Points toward this object when it is off screen: outside the camera frustum the mesh is placed
 * m_distFromClient units from the client unit along the direction to the target and blinks, and
 * inside it the mesh is hidden.
 */
using UnityEngine;

//==============================================================================
public class HUD3DTarget : MonoBehaviour {
	//==========================================================================
	public MeshRenderer	m_mesh;
	public float		m_distFromClient = 50;

	//==========================================================================
	void		Update () {
		BaseUnit	client = BaseUnit.client;
		if(!client || !m_mesh) {
			this.gameObject.SetActive(false);
			return;
		}

		Vector3	hit = transform.position;
		if(CamController.InFrustum(hit)) {
			m_mesh.enabled = false;

		} else {
			Vector3	clientPos = client.position;
			Vector3	dir = (hit - clientPos).normalized;

			Transform	tr0 = m_mesh.transform;
			tr0.position = clientPos + dir * m_distFromClient;
			tr0.rotation = Quaternion.LookRotation(dir) * Quaternion.Euler(90, 0, 0);

			// Rounding time*5 flips parity every 0.2 seconds.
			m_mesh.enabled = (Mathf.RoundToInt(Time.time * 5) % 2 != 0);
		}
	}
}
