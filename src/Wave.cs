/*
 * Base class for a wave of enemies that tracks one active wave in a static field and lets other
 * code reach it through the static Clear and Score calls. Enabling any wave hands the old wave's
 * score to the new one, cancels the old wave's pending invokes and deactivates it, then calls the
 * virtual OnEnableCustom. FireTarget decides whether the wave moves on to m_target after a timer,
 * after the field is cleared, or either way.
 */
using UnityEngine;

public class Wave : MonoBehaviour
{
	public enum FireTarget
	{
		waitForTime,
		waitForClear,
		waitForBoth,
	}

	public FireTarget m_fireTarget;
	public float m_wait = 15f;
	public GameObject m_target;
	static Wave s_active;	// Ugly as fuck...

	public virtual int score { get { return 0; } set { } }

	public virtual float timeLeft { get { return 0; } }

	/// <summary>
	/// True for both waitForTime and waitForBoth, so a waitForBoth wave takes both the timer path
	/// and the clear path.
	/// </summary>
	public bool waitForTime { get { return m_fireTarget == FireTarget.waitForTime || m_fireTarget == FireTarget.waitForBoth; } }

	public bool waitForClear { get { return m_fireTarget == FireTarget.waitForClear || m_fireTarget == FireTarget.waitForBoth; } }

	public bool waitForBoth { get { return m_fireTarget == FireTarget.waitForBoth; } }

	public BaseUnit player { get { return ClientControls.clientUnit; } }

	public static Wave active { get { return s_active; } }	// Ugly as fuck...

	static int s_waveID = 0;
	public static int waveID { get { return s_waveID; } set { s_waveID = value; } }

	public static float activeTimeLeft
	{
		get { return s_active ? s_active.timeLeft : 0f; }	// Ugly as fuck...
	}

	void OnEnable ()
	{
		// The score is copied before the old wave is deactivated. The setter is virtual, so each
		// subclass decides whether it keeps the handed-over value.
		if (s_active)
		{
			score = s_active.score;		// Ugly as fuck...
			s_active.CancelInvoke();	// Ugly as fuck...
			s_active.gameObject.SetActive(false);	// Ugly as fuck...
		}

		s_active = this;
		OnEnableCustom();
	}

	// Ugly as fuck...
	public virtual void OnEnableCustom () {}
	/// <summary>
	/// Any pending timed call of this method is cancelled first. Turning the target off and then on
	/// forces its OnEnable to run even when it is already active, and that OnEnable makes it the
	/// active wave when the target is a Wave.
	/// </summary>
	public virtual void OnTargetCustom ()
	{
		CancelInvoke("OnTargetCustom");
		var unit = player;
		if (unit == null || unit.isDead) return;

		if (m_target)
		{
			if (m_target.activeSelf) m_target.SetActive(false);
			m_target.SetActive(true);
		}
	}

	/// <summary>
	/// A clear moves on to the target only when the wave waits for clears.
	/// </summary>
	public virtual void OnClearCustom ()
	{
		if (waitForClear) OnTargetCustom();
	}

	public virtual void OnScoreCustom (int scored, int scoredRaw) {}

	public static void Clear ()
	{
		if (s_active) s_active.OnClearCustom();
	}

	public static void Score (int scored, int scoredRaw)
	{
		if (s_active) s_active.OnScoreCustom(scored, scoredRaw);
	}
}
