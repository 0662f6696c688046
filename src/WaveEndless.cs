/*
 * Runs an endless wave driven by a score budget. Kills feed m_score through OnScoreCustom, and
 * each wave adds waveID times m_scoreIncrease. SpawnWave spends up to m_maxWaveScore of that
 * budget walking the Wing chain from m_nextWing, then prints the unit labels to the HUD. SpawnWing
 * activates one queued wing per second. Once the queue empties, the next wave comes after m_wait
 * when the wave waits for time, or one second after a clear.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class WaveEndless : Wave
{
	[System.Serializable]
	public class WaveCount
	{
		public string label = string.Empty;
		public int count = 0;
	}

	public int m_score;
	public bool m_inheritScore = true;
	public int m_scoreIncrease = 1;
	int m_scoreSpawned = 0;
	public int m_maxWaveScore = 100;
	public float m_comboMultiplier = 1f;
	public string m_label = string.Empty;
	public Wing m_nextWing;
	public WaveCount[] m_count;
	Queue<Wing> m_spawnQueue = new Queue<Wing>();

	public override int score
	{
		get { return m_score; }
		// A handed-over score is taken only when m_inheritScore is set; otherwise the serialized
		// value is kept.
		set { if (m_inheritScore) m_score = value; }
	}

	void ResetCount ()
	{
		for (int i = 0, imax = m_count.Length; i < imax; ++i)
			m_count[i].count = 0;
	}

	/// <summary>
	/// Only the first entry with a matching label is incremented, and labels with no entry are
	/// ignored.
	/// </summary>
	void Count (string label)
	{
		for (int i = 0, imax = m_count.Length; i < imax; ++i)
		{
			var count = m_count[i];
			if (count.label == label)
			{
				count.count++;
				return;
			}
		}
	}

	void SpawnWave ()
	{
		var unit = player;
		if (unit == null || unit.isDead) 
			return;
		ResetCount();
		int scoreSpawned = 0;
		int wingsSpawned = 0;
		// Example: m_score 150 and max 100 give scoreLeft 100, so wings of 40, 50 and 30 queue 40
		// and 50, and the 30 wing stays as m_nextWing. The first wing is always taken even when it
		// costs more than the budget, which can push m_score below zero.
		int scoreLeft = Mathf.Min(m_score, m_maxWaveScore);

		// Walks the chain of wings through Wing.m_next; a wing with score below 1 stops it, and the
		// wing not paid for is the first of the next wave.
		while (m_nextWing)
		{
			int score = m_nextWing.score;
			if (score < 1) break;
			if (wingsSpawned > 0 && score > scoreLeft) break;

			m_spawnQueue.Enqueue(m_nextWing);
			m_scoreSpawned += score;
			scoreSpawned += score;
			scoreLeft -= score;
			m_score -= score;

			for (int i = 0, imax = m_nextWing.units; i < imax; ++i)
				Count(m_nextWing.GetUnitLabel(i));

			wingsSpawned++;
			m_nextWing = m_nextWing.m_next;
		}

		// waveID is static and pre-incremented, so on the third wave an increase of 1 adds 3.
		m_score += ++waveID * m_scoreIncrease;

		int count = 0;
		string countString = string.Empty;
		HUD.Clear ();
		HUD.Print("NEW WAVE");
		for (int i = 0, imax = m_count.Length; i < imax; ++i)
		{
			var waveCount = m_count[i];
			var label = waveCount.label;
			int labelCount = waveCount.count;
			if (labelCount < 1)
				continue;

			// Plurals are made by appending "S" to the label.
			HUD.PrintBig(string.Format(labelCount > 1 ? "{0} {1}S" : "{0} {1}", labelCount, label));

			count++;
			countString += string.Format(labelCount > 1 ? "{0} {1}S," : "{0} {1},", labelCount, label);
		}
		// The HUD fades after one second for each printed label, and never sooner than one second.
		HUD.Fade (Mathf.Max (1f, count * 1f));

		// With nothing queued, the wave deactivates itself and the endless run stops.
		if (m_spawnQueue.Count > 0) Invoke ("SpawnWing", 1f);
		else gameObject.SetActive(false);

		if (scoreSpawned > 0)
			Debug.Log(string.Concat(name, " @ ", GameManager.time, " (", countString, ")=", scoreSpawned));
	}

	void SpawnWing ()
	{
		var unit = player;
		if (unit == null || unit.isDead) 
			return;

		var wing = m_spawnQueue.Count > 0 ? m_spawnQueue.Dequeue() : null;
		if (wing) wing.gameObject.SetActive(true);

		// The next wave is scheduled here only when waiting for time; otherwise OnClearCustom
		// starts it.
		if (m_spawnQueue.Count > 0) Invoke("SpawnWing", 1f);
		else if (waitForTime) Invoke("SpawnWave", m_wait);
	}

	public override void OnEnableCustom ()
	{
		Invoke("SpawnWave", 1f);
	}

	public override void OnClearCustom ()
	{
		// Clears are ignored while queued wings are still waiting to spawn.
		if (m_spawnQueue.Count > 0) return;

		CancelInvoke("SpawnWave");
		Invoke("SpawnWave", 1f);
	}

	public override void OnScoreCustom (int scored, int scoredRaw)
	{
		// Example: scored 150, raw 100 and multiplier 0.5 give a combo of 25, so m_score grows by
		// 125.
		int combo = Mathf.RoundToInt((scored - scoredRaw) * m_comboMultiplier);
		m_score += scoredRaw + combo;
	}
}
