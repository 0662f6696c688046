/*
 * Repeats the same set of wings until GameManager.score reaches m_scoreLimit, then moves on to the
 * target. Each wave prints its wing summary, spawns one wing per second and schedules the next
 * wave after m_wait.
 */
using UnityEngine;

public class WaveRank : Wave
{
	public int m_score;
	public int m_scoreLimit = 10;
	public float m_comboMultiplier = 1f;
	public Wing[] m_wings;
	int m_spawnIndex;

	void SpawnWave ()
	{
		var unit = player;
		if (unit == null || unit.isDead) 
			return;

		// Reaching the limit ends the wave here instead of spawning again.
		if (GameManager.score >= m_scoreLimit)
		{
			OnTargetCustom();
			return;
		}

		GameManager.CountWave();

		for (int i = 0, imax = m_wings.Length; i < imax; ++i)
		{
			GameManager.CountWave(m_wings[i]);
		}

		GameManager.PrintWave();

		m_spawnIndex = 0;
		SpawnNext();
	}

	void SpawnNext ()
	{
		var unit = player;
		if (unit == null || unit.isDead) 
			return;

		var wing = m_spawnIndex < m_wings.Length ? m_wings[m_spawnIndex++] : null;
		if (wing == null) return;

		wing.gameObject.SetActive(true);

		if (m_spawnIndex < m_wings.Length) Invoke("SpawnNext", 1f);
		else Invoke ("SpawnWave", m_wait);
	}

	public override void OnEnableCustom ()
	{
		Invoke("SpawnWave", 1f);
	}

	public override void OnClearCustom ()
	{
		// A clear that comes while wings are still spawning changes nothing. Otherwise the next
		// wave starts one second later, or the wave moves on to the target once the limit is
		// reached.
		if (IsInvoking("SpawnNext")) return;

		if (GameManager.score < m_scoreLimit)
		{
			CancelInvoke("SpawnWave");
			Invoke("SpawnWave", 1f);
		}
		else
		{
			OnTargetCustom();
		}
	}

	public override void OnScoreCustom (int scored, int scoredRaw)
	{
		m_score += scored;
	}
}
