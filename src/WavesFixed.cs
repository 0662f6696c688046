/*
 * Runs a fixed list of waves, where each entry of m_waveScore is the budget for one wave. Each
 * wave fills its budget with randomly picked wings, weighted by probability, that still fit, and
 * spawns them one per second. After the last wave it moves on to the target, after m_wait or on a
 * clear.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class WavesFixed : Wave
{
	[System.Serializable]
	public class WaveWing
	{
		public Wing wing;
		public int probability = 1;
		public string label = string.Empty;
	}

	public int[] m_waveScore;
	public WaveWing[] m_wings;
	Queue<Wing> m_spawnQueue = new Queue<Wing>();
	int m_waveIndex;
	int m_scoreLeft;
	/// <summary>
	/// One list is shared by every instance and refilled on each pick.
	/// </summary>
	static List<Wing> s_probability = new List<Wing>();

	/// <summary>
	/// Each eligible wing is added probability times. With A at 1 and B at 3, B fills three of the
	/// four slots.
	/// </summary>
	Wing GetWing (int scoreLeft)
	{
		s_probability.Clear();
		for (int i = 0, imax = m_wings.Length; i < imax; ++i)
		{
			var wing = m_wings[i];
			if (wing.wing && wing.wing.score <= scoreLeft)
			{
				for (int c = 0; c < wing.probability; ++c)
					s_probability.Add(wing.wing);
			}
		}

		return s_probability.Count > 0 ? s_probability[GameManager.RandomRange(0, s_probability.Count)] : null;
	}

	void SpawnWave ()
	{
		var unit = player;
		if (unit == null || unit.isDead) 
			return;

		GameManager.CountWave();

		// Unspent budget carries over, so a leftover of 2 plus an entry of 10 gives 12. The loop
		// ends when no wing fits what is left.
		m_scoreLeft += m_waveScore[m_waveIndex++];
		while (m_scoreLeft > 0)
		{
			var wing = GetWing(m_scoreLeft);
			if (wing == null) break;

			m_spawnQueue.Enqueue(wing);
			GameManager.CountWave(wing);

			m_scoreLeft -= wing.score;
		}

		GameManager.PrintWave();
		SpawnNext();
	}

	void SpawnNext ()
	{
		var unit = player;
		if (unit == null || unit.isDead) 
			return;

		var wing = m_spawnQueue.Count > 0 ? m_spawnQueue.Dequeue() : null;
		if (wing) wing.gameObject.SetActive(true);

		// Order: the next wing, then the next wave, then the target once every wave has run.
		if (m_spawnQueue.Count > 0) Invoke("SpawnNext", 1f);
		else if (m_waveIndex < m_waveScore.Length) Invoke("SpawnWave", m_wait);
		else if (waitForTime) Invoke ("OnTargetCustom", m_wait);
	}

	public override void OnEnableCustom ()
	{
		m_waveIndex = 0;
		Invoke("SpawnWave", 1f);
	}

	public override void OnClearCustom ()
	{
		if (IsInvoking("SpawnNext")) return;

		if (m_waveIndex < m_waveScore.Length)
		{
			CancelInvoke("SpawnWave");
			Invoke("SpawnWave", 1f);
		}
		else
		{
			base.OnClearCustom();
		}
	}
}
