/*
 * Holds body physics settings and a death object. When enabled, it reports itself to any AIAngel
 * up its parent chain.
 */
using UnityEngine;

public class UnitBody : MonoBehaviour
{
	public float m_mass = 1f;
	public float m_drag = 0;
	public float m_angularDrag = 0.05f;
	public GameObject m_onDeath;

	void OnEnable ()
	{
		var ai = GetComponentInParent<AIAngel>();
		if (ai) ai.BodyEnabled(this);
	}

	public void OnDeath () { if (m_onDeath) m_onDeath.SetActive(true); }
}
