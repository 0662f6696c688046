/*
 * Spins each active fan about its local Z axis at m_spinSpeed degrees per second, set from
 * absolute time.
 */
using UnityEngine;

public class Fan : MonoBehaviour
{
	public Transform[] m_fans;
	public float m_spinSpeed = 360f;

	void Update()
	{
		for (int i = 0; i < m_fans.Length; ++i)
		{
			Transform t = m_fans[i];

			if (t && t.gameObject.activeInHierarchy)
				t.localRotation = Quaternion.Euler(0, 0, Time.time * m_spinSpeed);
		}
	}
}
