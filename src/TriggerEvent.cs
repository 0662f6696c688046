using UnityEngine;
using UnityEngine.Events;

public class TriggerEvent : MonoBehaviour
{
	public bool m_destroyAfter = false;
	public float m_wait = 0f;
	public UnityEvent m_event;

	/// <summary>
	/// Each enable schedules one firing after m_wait seconds. Disabling cancels it, so a re-enable
	/// restarts the delay.
	/// </summary>
	void OnEnable () { Invoke("ActivateTarget", m_wait); }
	void OnDisable () { CancelInvoke(); }

	/// <summary>
	/// Send out all the messages to the targeted recipients in the proper order.
	/// </summary>

	void ActivateTarget ()
	{
		// Only listeners set up in the inspector count here. Listeners added at runtime do not
		// fire when none are persistent.
		if (m_event != null && m_event.GetPersistentEventCount() > 0)
		{
			m_event.Invoke();
		}

		if (m_destroyAfter)
		{
			Destroy(gameObject);
		}
		else
		{
			gameObject.SetActive(false);
		}
	}
}
