/*
 * Waits m_wait seconds after being enabled, then switches on all targets, one random target, or
 * none. After that it destroys or deactivates itself. Disabling it cancels the pending call.
 */
using UnityEngine;

public class TriggerSimple : MonoBehaviour
{
	public enum Mode { allTargets, oneAtRandom, none };
	public bool m_destroyAfter = false;
	public Mode m_triggerMode = Mode.allTargets;
	public float m_wait = 0f;
	public GameObject[] m_targets;

	void OnEnable () { Invoke("ActivateTarget", m_wait); }
	void OnDisable () { CancelInvoke(); }

	/// <summary>
	/// Send out all the messages to the targeted recipients in the proper order.
	/// </summary>

	void ActivateTarget ()
	{
		if (m_triggerMode == Mode.none)
		{
			// Do nothing
		}
		else if (m_triggerMode == Mode.allTargets)
		{
			for (int i = 0, imax = m_targets.Length; i < imax; ++i)
			{
				GameObject target = m_targets[i];
				if (target) target.SetActive(true);
			}
		}
		else if (m_targets.Length > 0)
		{
			GameObject target = m_targets[GameManager.RandomRange(0, m_targets.Length)];
			if (target) target.SetActive(true);
		}

		if (m_destroyAfter)
		{
			Destroy(gameObject);
		}
		else
		{
			// Deactivating instead of destroying lets a later re-enable start the timer again.
			gameObject.SetActive(false);
		}
	}
}
