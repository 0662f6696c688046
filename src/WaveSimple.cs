/*
 * Spawns its wings once, one per second, and prints a summary or logs the wave. After the last
 * wing it moves on to the target after m_wait when waiting for time, or on a clear when waiting
 * for clears.
 */
using UnityEngine;

public class WaveSimple : Wave
{
	public Wing[] m_wings;
	public bool m_printMessage = true;
	int m_spawnIndex;

	void SpawnNext ()
	{
		var unit = player;
		if (unit == null || unit.isDead) 
			return;

		var wing = m_spawnIndex < m_wings.Length ? m_wings[m_spawnIndex++] : null;
		if (wing == null) return;

		wing.gameObject.SetActive(true);

		if (m_spawnIndex < m_wings.Length)
		{
			Invoke("SpawnNext", 1f);
		}
		else if (waitForTime) Invoke ("OnTargetCustom", m_wait);
	}

	public override void OnEnableCustom ()
	{
		m_spawnIndex = 0;
		Invoke("SpawnNext", 1f);

		if (m_printMessage)
		{
			GameManager.CountWave();

			for (int i = 0, imax = m_wings.Length; i < imax; ++i)
			{
				GameManager.CountWave(m_wings[i]);
			}

			GameManager.PrintWave();
		}
		else Debug.Log(string.Concat(name, " WAVE @ ", GameManager.time));
	}

	public override void OnClearCustom ()
	{
		// Clears during spawning are ignored, so the base class only advances after every wing is
		// out.
		if (IsInvoking("SpawnNext")) return;
		base.OnClearCustom();
	}
}
