/*
 * When a collider enters, and an Angel up its parent chain is the client's, switches one object on
 * and another off.
 */
using UnityEngine;

public class TriggerEnter : MonoBehaviour
{
	public GameObject m_onEnter;
	public GameObject m_deactivateOnEnter;

	void OnTriggerEnter (Collider other)
	{
		var ent = other.GetComponentInParent<Angel>();
		if (ent == null || !ent.isClient) return;

		if (m_onEnter)
			m_onEnter.SetActive(true);

		if (m_deactivateOnEnter)
			m_deactivateOnEnter.SetActive(false);
	}
}
