/*
 * Launches units in repeating waves. When enabled, StartLaunch fires the animator trigger after
 * m_startAfter seconds, as long as the owner is alive. Launch hides each dummy and spawns its
 * prefab at the dummy's pose, and Refill shows the dummies again and schedules the next
 * StartLaunch after m_launchRate.
 */
using UnityEngine;

public class Elevator : MonoBehaviour
{
	[System.Serializable]
	public class Unit
	{
		public GameObject m_dummy;
		public BaseUnit m_prefab;
	}

	public Animator m_anim;
	public BaseUnit m_owner;
	public Unit[] m_units;

	public float m_startAfter = 1f;	 // how long to wait for until animations start
	public float m_launchRate = 10f; // how often the animation should be started

	public string m_animTrigger = string.Empty;

	void OnEnable()
	{
		// Cancelling first keeps a repeated enable from queueing two launches.
		CancelInvoke("StartLaunch");
		Invoke("StartLaunch", m_startAfter);
	}

	void StartLaunch()
	{
		if (m_anim && m_anim.gameObject.activeInHierarchy && m_owner && m_owner.isAlive)
		{
			m_anim.SetTrigger(m_animTrigger);
		}
	}

	public void Launch()
	{
		BaseUnit cl = ClientControls.clientUnit;

		for (int i = 0, imax = m_units.Length; i < imax; ++i)
		{
			Unit unit = m_units[i];
			if (unit.m_dummy == null) continue;

			unit.m_dummy.SetActive(false);

			Transform trans = unit.m_dummy.transform;
			BaseUnit u = Object.Instantiate(unit.m_prefab, trans.position, trans.rotation) as BaseUnit;

			if (u)
			{
				u.gameObject.SetActive(true);

				// Each spawned unit is given the client unit as its target; if that target is set,
				// the client switches to the new unit when it has no target or a lower-scored one.
				if (u.m_target = cl)
				{
					if (cl.m_target == null || cl.m_target.m_score < u.m_score)
						cl.m_target = u;
				}
			}
		}
	}

	public void Refill()
	{
		for (int i = 0, imax = m_units.Length; i < imax; ++i)
		{
			Unit unit = m_units[i];
			if (unit.m_dummy) unit.m_dummy.SetActive(true);
		}
		Invoke("StartLaunch", m_launchRate);
	}
}
