/*
 * Fires projectiles for a unit. Fire only sets m_fire; the shot happens in OnUpdateAlive, which
 * runs while the unit is alive, counts down m_nextShot and launches projectiles from fire
 * positions taken in turn. It tracks rounds, magazines and reloads, and can bend shots toward the
 * aim point. Weapons link through m_next, and Fire and the *Any properties recurse down that
 * chain.
 */
using UnityEngine;

public class Weapon : MonoBehaviour 
{
	public enum Mode
	{
		primary, secondary
	}

	[Tooltip ("The initial wait on activation.")]
	public float m_warmup;
	[Tooltip ("How many magazines fire before a reload.")]
	public int m_magazines;
	[Tooltip ("The time (in seconds) to change magazines.")]
	public float m_cycleRate;
	[Tooltip ("The cone inside which autoaim operates.")]
	public float m_lockCone;
	public Mode m_mode;
	public BaseUnit m_unit;
	public BaseProjectile m_projectile;
	public Transform[] m_firePos;
	[Tooltip ("Link weapons with this.")]
	public Weapon m_next;
	public AudioClip m_reloadedSound;
	public bool m_fullAuto = true;
	public int m_rounds = 10;
	public float m_fireRate = 0.1f;
	public float m_reload = 1f;
	protected bool m_fire;
	protected int m_round;
	protected int m_magazine;
	float m_nextShot;
	float m_lastShot;
	float m_reloaded;

	public bool isFiringAny
	{
		get { return (isFiring && gameObject.activeInHierarchy) || (m_next ? m_next.isFiringAny : false); }
	}

	public bool isSecondaryReadyAny
	{
		get { return (m_mode == Mode.secondary && isReady && gameObject.activeInHierarchy) || (m_next ? m_next.isSecondaryReadyAny : false); }
	}

	public float actionTime
	{
		// Example: 10 rounds at 0.1, 3 magazines, cycle 0.5 and reload 1 give 3 + 1 + 1 = 5
		// seconds.
		get { return m_rounds * m_fireRate * Mathf.Max(1, m_magazines) + m_cycleRate * Mathf.Max(0, m_magazines - 1) + m_reload; }
	}

	public float range
	{
		get { return m_projectile ? m_projectile.range : 0f; }
	}

	public float speed
	{
		get { return m_projectile ? m_projectile.speed : 0f; }
	}

	public virtual float nextShot
	{
		get { return m_nextShot; }
		set { m_nextShot = value; }
	}

	public Transform fireTrans
	{
		get
		{
			int imax = m_firePos.Length;
			// Fire positions are taken in turn by round, so with 2 positions round 3 uses index 1.
			// With none, the weapon's own transform is used.
			return imax > 0 ? m_firePos[m_round % imax] : transform;
		}
	}

	public virtual float turretSpeed
	{
		get { return 0f; }
		set { }
	}

	public virtual float turretSpeedFire
	{
		get { return 0f; }
		set { }
	}

	public virtual float turretSpeedThrust
	{
		get { return 0f; }
		set { }
	}

	protected bool isFiring { get { return Time.time < m_lastShot + m_fireRate + 0.16f; } }	// 6 frames. Workaround: left-over shots from lockon??

	protected virtual bool isReady
	{
		get
		{
			// The weapon is ready once the countdown is below 1e-3.
			return m_nextShot < 1e-3f;
		}
	}

	void OnEnable ()
	{
		OnStart();
	}

	void Update ()
	{
		if (m_unit && m_unit.isAlive) OnUpdateAlive();
	}

	public virtual void OnStart ()
	{
		// Warmup delays the first shot, and the negative-infinity last shot keeps isFiring false
		// until then.
		m_nextShot = m_warmup;
		m_lastShot = float.NegativeInfinity;
	}

	public virtual void OnUpdateAlive ()
	{
		float t = Time.time;
		float dt = Time.deltaTime;

		// Wait for any action.
		if (m_nextShot > 1e-3f)
		{
			// Primary weapons, and any weapon currently firing, always count down. An idle
			// secondary counts down only while its unit isn't firing, and plays the reloaded sound
			// for the client unit when it becomes ready.
			if (m_fire || m_mode != Mode.secondary)
			{	// No-wait.
				m_nextShot -= dt;
			}
			else if (!m_unit.isFiring)	// Workaround for keeping primary as loaded.
			{	// Wait for reload.
				if ((m_nextShot -= dt) < 1e-3f && m_reloadedSound && m_unit.isClient)
					HUD.PlaySound(m_reloadedSound);
			}
		}

		// For those weapons that have a projectile.
		if (m_projectile)
		{
			// Evaluate shoot logic.
			if (m_fire && m_nextShot < 1e-3f)
			{
				var fireTrans = this.fireTrans;
				bool transOn = fireTrans ? fireTrans.gameObject.activeInHierarchy : false;
				if (transOn)
				{
					// Get the firing parameters.
					var startPos = fireTrans.position;
					var forward = fireTrans.forward;

					// Do lock-on with forward.
					if (m_lockCone > 1e-3f)	// m_lockCone is in degrees.
					{
						var lookDir = GetTargetPosition() - startPos;
						var targetDir = lookDir.normalized;
						// Bends the shot by at most half the cone, so a 20 degree cone allows 10
						// degrees.
						forward = Vector3.RotateTowards(forward, targetDir, m_lockCone * 0.5f * Mathf.Deg2Rad, 0f);
					}

					// Do the actual firing.
					var proj = Instantiate(m_projectile, startPos, Quaternion.LookRotation(forward)) as BaseProjectile;
					if (proj)
					{
						proj.Fired(m_unit, fireTrans);
						m_unit.PlaySound(proj.m_fireSound, Random.Range(0.7f, 1.3f));
					}

					// The last-shot time is set only when the fire position is active, but the
					// round advances either way.
					m_lastShot = t;
				}

				// Example: 10 rounds and 2 magazines wait cycleRate after shot 10, then after shot
				// 20 wait m_reload and stop firing. With m_magazines at 0, every magazine ends in
				// a full reload.
				if (++m_round >= m_rounds)
				{
					m_round = 0;
					if (++m_magazine >= m_magazines)
					{
						m_magazine = 0;
						m_nextShot = m_reload;
						m_fire = false;
					}
					else
					{
						m_nextShot = m_cycleRate;
					}
				}
				else
				{
					m_nextShot = m_fireRate;
					// Semi-automatic weapons fire one shot for each Fire call.
					if (!m_fullAuto) m_fire = false;
				}
			}
			else
			{	// It is assumed the crossbow does it's secondary reloading "by itself"..
				if (!m_fullAuto && !m_fire && m_lastShot + 0.1 < t)
				{
					// Semi-automatic regeneration starts 0.1s after the last shot. Example: 10
					// rounds with a reload of 2 give 5 rounds per second, so one round returns
					// every 0.2s.
					float reloadRate = m_reload > 1e-3f ? m_rounds / m_reload : 0f;	// m_reload grows reload-time.
					if (m_round > 0 && m_reload > 1e-3f)
					{	
						if ((m_reloaded += reloadRate * dt) > 0.999f)
						{
							m_round--;
							m_reloaded = 0f;
						}
					}
				}
			}
		}
		else
		{	// Weapon without projectile's fire disabled.
			m_fire = false;
		}
	}

	public virtual bool Fire (bool secondary = false) 
	{
		if (m_unit == null || m_unit.isDead)
			return false;

		bool anyFire = false;
		var isReady = this.isReady;
		// A secondary that is ready or already firing blocks the rest of the chain. The return
		// value is true if this weapon or any linked weapon accepted the fire.
		bool isWaitingForSecondary = m_mode == Mode.secondary && (isReady || m_fire) && gameObject.activeInHierarchy;
		if (m_next && !isWaitingForSecondary)	// Workaround for Flak Driver's Honcho. Do not let it's Backblast fire if it's waiting for Flak Driver's secondary.
			anyFire |= m_next.Fire(secondary);

		// For non / weapon less.
		if (!isReady || !gameObject.activeInHierarchy) 
			return anyFire;

		m_fire = true;
		return true;
	}

	public virtual Vector3 GetTargetPosition ()
	{
		// Without a unit, shots lock toward the world origin.
		return m_unit ? m_unit.aimPos : Vector3.zero;
	}
}
