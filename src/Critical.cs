/*
 * Handles one damageable section of a unit. OnDamage takes health off, restarts a regen timer and
 * flashes the mesh, or, at zero health, wrecks the section, deactivates it and reports hull loss
 * to the owning BaseUnit. Sections are linked through m_next, so a hit on an inactive section
 * passes down the chain, and the Any/All properties gather results along it. Update counts the
 * timer down, restores the health captured in OnEnable, and runs a small blink state machine that
 * swaps mesh materials.
 */
using UnityEngine;

public class Critical : MonoBehaviour, IDamageable
{
	public float m_health = 1f;

	[Tooltip("how many hull points the unit will lose on destruction.")]
	public int m_hullPoints = 1;

	[Tooltip("the mesh will flash when the hull goes below this value.")]
	public int m_criticalLimit = 10;

	/// <summary>
	/// A shield section only takes damage within 0.1 s of its unit firing.
	/// </summary>
	public enum RegenMode { disabled = -1, normal, onTriggerHold, shield }
	public RegenMode m_regenMode;

	public BaseUnit m_unit;
	public GameObject m_wreck;

	public AudioClip m_deathSound;
	public AudioClip m_warningSound;

	public string m_camShake = string.Empty;
	public string m_wreckSound = string.Empty;

	public MeshRenderer[] m_mesh;
	public Material m_material;
	public Material m_materialHit;
	public Critical m_next;

	bool m_repairing; // if the Critical is repairing now
	/// <summary>
	/// Blink state: 0 is idle, 1 shows the hit material until m_restoreMaterial, and 2 waits until
	/// m_clientBlink to flash again.
	/// </summary>
	int m_blinking;

	private float m_healthMax;
	private float m_regen;

	private float m_restoreMaterial;

	private float m_clientBlink;

	private float m_fireTime;
	private Collider m_collider;

	/// <summary>
	/// This is static, so every Critical shares it, and a new warning waits until the previous clip
	/// has finished.
	/// </summary>
	private static float s_nextWarningSound = 0f;

	public bool isDamaged { get { return m_health > 0.001f && m_regen > 0.001f; } }


	public bool isCritical
	{
		get
		{
			// Health is rounded first: with a limit of 10, 9.4 rounds to 9 and counts as critical,
			// while 9.6 rounds to 10 and does not.
			return Mathf.Round(m_health) < m_criticalLimit;
		}
	}

	public bool isDestroyedAll
	{
		get
		{
			// This is true only when this section and every linked section after it are at zero
			// health.
			return m_health < 0.001f && (m_next ? m_next.isDestroyedAll : true);
		}
	}

	public bool isRepairingAny
	{
		get
		{
			if (gameObject.activeInHierarchy && m_repairing) return true;
			return m_next ? m_next.isRepairingAny : false;
		}
	}

	public float regenLeftAny
	{
		get
		{
			if (gameObject.activeInHierarchy)
			{
				return Mathf.Max(m_regen, m_next ? m_next.regenLeftAny : 0f);
			}

			if (m_next) return m_next.regenLeftAny;
			return 0f;
		}
	}

	void OnEnable()
	{
		// Whatever health the section has when it is enabled becomes the value that regeneration
		// restores.
		m_healthMax = m_health;

		if (m_collider == null)
			m_collider = GetComponent<Collider>();
	}

	void Update()
	{
		if (m_regenMode == RegenMode.shield)
		{
			if (m_unit && m_unit.isFiring)
				m_fireTime = Time.time;
		}

		m_repairing = false;

		if (m_regen > 0.001f)
		{
			if (m_regenMode != RegenMode.onTriggerHold)
			{
				m_repairing = true;
				m_regen -= Time.deltaTime;
			}
			else
			{
				// In onTriggerHold mode the countdown pauses while the owning unit fires; with no
				// unit, it always runs.
				if (m_unit == null || !m_unit.isFiring)
				{
					m_repairing = true;
					m_regen -= Time.deltaTime;
				}
			}
			if (m_regen < 0.001f)
			{
				// Repair happens all at once: health jumps back to full when the timer runs out.
				m_health = m_healthMax;
			}
		}

		if (m_blinking == 2 && m_clientBlink < Time.time)
			Blink();

		if (m_blinking == 1 && m_restoreMaterial < Time.time)
		{
			SetMeshMaterial(m_material);

			// Flashing repeats every 0.25 s while the section is critical and still regenerating,
			// and stops once it is repaired.
			if (isCritical && m_regen > 0.001f)
			{
				m_blinking = 2;
				m_clientBlink = Time.time + 0.25f;
			}
			else
			{
				m_blinking = 0;
			}
		}

		Angel.EvalTarget(this); // might get targeted after awhile
	}

	void Blink()
	{
		if (m_mesh == null || m_material == null || m_materialHit == null) return;
		if (m_blinking != 1)
			SetMeshMaterial(m_materialHit);
		m_blinking = 1;
		m_restoreMaterial = Time.time + 0.066f;
	}

	void SetMeshMaterial(Material mat)
	{
		for (int i = 0, imax = m_mesh.Length; i < imax; ++i)
		{
			MeshRenderer rend = m_mesh[i];
			if (rend) rend.material = mat;
		}
	}

	public bool IsDead()
	{
		return m_unit ? m_unit.isDead : false;
	}

	public int GetFactionID()
	{
		return m_unit ? m_unit.m_factionID : -1;
	}

	public int GetScore()
	{
		return m_unit ? m_unit.m_score : -1;
	}

	public GameObject GetGameObject()
	{
		return gameObject;
	}

	public BaseUnit GetAsUnit()
	{
		return m_unit;
	}

	public Vector3 GetCenter()
	{
		return m_collider ? m_collider.bounds.center : transform.position;
	}

	public Vector3 GetVelocity()
	{
		return m_unit ? m_unit.velocity : Vector3.zero;
	}

	public bool OnDamage(BaseUnit shooter, float damage, int damageType)
	{
		if (!gameObject.activeInHierarchy)
		{
			// A destroyed, inactive section passes the hit to the next one, and returns false when
			// there is none.
			return m_next ? m_next.OnDamage(shooter, damage, damageType) : false;
		}

		if (m_unit && m_unit.isInvulnerable) return false;

		if (m_regenMode == RegenMode.shield)
		{
			if (m_fireTime + 0.1f < Time.time)
				return false;
		}

		// A fatal hit still returns true, like any other hit that lands.
		if ((m_health -= damage) < 0.001f)
		{
			if (m_unit)
			{
				m_unit.OnWreck(m_hullPoints, shooter, damageType);
				SoundManager.Play(m_wreckSound, m_unit);
			}

			gameObject.SetActive(false);

			if (m_wreck) m_wreck.SetActive(true);

			CamController.Shake(m_camShake);
		}
		else
		{
			// Each non-fatal hit restarts the timer: 1 s for onTriggerHold and 5 s for normal.
			if (m_regenMode == RegenMode.onTriggerHold)
			{
				m_regen = 1f;
			}
			else if (m_regenMode == RegenMode.normal)
			{
				m_regen = 5f;
			}
			else
			{
				// whatever it is, never regen
				m_regen = float.PositiveInfinity;
			}

			if (m_unit)
			{
				// tell our unit we got damaged so that it can update timing for shield generation, if needed	
				m_unit.OnDamage(shooter);
			}

			bool isClient = BaseUnit.IsClient(m_unit);
			bool isClientAttacker = (shooter != null) ? shooter.isClient : false;

			// The mesh flashes only when the client is the target or the attacker, or is an ally
			// of the target.
			if (isClientAttacker || isClient || BaseUnit.IsClientAlly(m_unit))
			{
				Blink();
			}

			if (isClient && isCritical && m_warningSound && s_nextWarningSound < Time.time)
			{
				HUD.PlaySound(m_warningSound);
				s_nextWarningSound = Time.time + m_warningSound.length;
			}
		}
		return true;
	}
}
