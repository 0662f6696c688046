/*
 * Activates the target once the player moves beyond m_range. It re-arms only after the player
 * comes back within m_rangeSafe. The object turns itself off when the player is missing or dead.
 */
using UnityEngine;

public class TriggerRange : MonoBehaviour
{
	public BaseUnit m_player;
	public float m_range = 1000f;
	public float m_rangeSafe = 500f;
	public GameObject m_target;
	bool m_triggered = false;

	void Update ()
	{
		if (m_player == null || m_player.isDead)
		{
			gameObject.SetActive(false);
		}
		else
		{
			// Compares squared distances, so no square root is needed.
			float dist = (transform.position - m_player.position).sqrMagnitude;

			if (m_triggered)
			{
				if (dist < m_rangeSafe * m_rangeSafe) m_triggered = false;
			}
			else if (dist > m_range * m_range)
			{
				if (m_target) m_target.SetActive(true);
				m_triggered = true;
			}
		}
	}
}
