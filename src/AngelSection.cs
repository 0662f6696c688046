/*
 * Moves this object from the local pose it has on the first frame toward a target's local pose
 * over m_travelTime seconds. It then activates the target and the next object, hides itself and
 * shakes the camera.
 */
using UnityEngine;

public class AngelSection : MonoBehaviour
{
	public GameObject	m_target			= null;
	public GameObject	m_next				= null;
	public float		m_travelTime		= 1f;

	[Tooltip("Camera shake on attachment.")]
	public string		m_camShake			= "";

	float				m_lerp				= 0f;
	Vector3				m_fromPos			= Vector3.zero;
	Quaternion			m_fromRot			= Quaternion.identity;

	void Update ()
	{
		if (m_target == null) return;

		if (m_lerp < 0.001f)
		{
			m_fromPos	= transform.localPosition;
			m_fromRot	= transform.localRotation;
		}

		Transform trans		= m_target.transform;
		Quaternion rot		= trans.localRotation;
		Vector3 pos			= trans.localPosition;

		// Ease-out curve: progress is fast early and slows near the end. Because of the 0.9 and
		// 0.99 factors, the pose never quite matches before the switch.
		float lerp			= 1f - Mathf.Pow(1f - m_lerp, 1.6f);
		// For example, a travel time of 0.5 gives 2 progress units per second; a non-positive time
		// falls back to 1 second.
		float speed			= (m_travelTime > 0.001f) ? (1f / m_travelTime) : 1f;

		transform.localRotation	= Quaternion.Slerp(m_fromRot, rot, lerp * 0.9f);
		transform.localPosition	= Vector3.Lerp(m_fromPos, pos, lerp * 0.99f);

		if ((m_lerp += speed * Time.deltaTime) > 0.999f)
		{
			m_target.SetActive(true);
			if (m_next) m_next.SetActive(true);
			gameObject.SetActive(false);
			CamController.Shake(m_camShake);
		}
	}
}
