/*
 * Holds one body's tuning and parts for an Angel: an engine chain for thrust and turning, a
 * primary and alternate weapon, a critical part for repair state, and upgrade counters. OnEnable
 * registers the body with the parent Angel, which then calls OnUpdateAlive each frame, Fire and
 * ActivateBoost on input, OnScore on scoring and OnDeath. Fire sets m_firing, which OnUpdateAlive
 * reads and clears to heat the weapon and switch to the alternate one.
 */
using UnityEngine;

public class AngelBody : MonoBehaviour
{
	[Tooltip("How much thrust % when firing, 1.0 = 100%.")]
	public float 	m_thrustOnFire				= 1.0f;
	public float	m_mass						= 1.0f;
	public float	m_angularDrag				= 0.05f;
	public float	m_rollAngle					= 60f;
	public float	m_rollAngleOnBurn			= 60f;
	public bool		m_instantiate				= false;
	public int		m_ID						= 0;
	public float	m_drag						= 0f;
	[Tooltip("Extra drag on the Y axis. Roll is important.")]
	public float	m_lift						= 0f;
	public float	m_forceBurn					= 0f;
	public float 	m_invulnerableOnUpgrade 	= 1.0f;
	public float	m_ramSpeed					= 0f;
	public float	m_ramDamage					= 0f;
	public float	m_camForward				= 0f;

	public Angel				m_angel				= null;
	public Critical				m_critical			= null;
	public AngelEngine			m_engine			= null;
	public Weapon				m_weapon			= null;
	public Weapon				m_weaponAlt			= null;
	public int					m_upgraded			= 0;
	public int					m_scoreLeftToUpgrade			= 0;
	public int					m_scoreLeftToUpgradeNext		= 0;
	public GameObject			m_onUpgrade			= null;
	public Transform			m_transOverride		= null;
	public AudioClip			m_activateSound		= null;
	public AudioClip			m_boostSound		= null;
	public HUDSprite			m_repairSprite		= null;

	public bool					m_firing			= false;
	public bool					m_useAlt			= false;
	float						m_overheat			= 0f;
	float						m_activateUpgrade	= 0f;

	public int					m_hull				= 1;

	public float			thrustNominal
	{
		get { return m_engine ? m_engine.thrustNominal : 0f; }
	}

	public float			thrustOnBurn
	{
		get
		{
			if (m_engine == null) return 0f;
			float val = m_engine.thrustOnBurn;
			// While a weapon fires, burn thrust is scaled. For example, m_thrustOnFire 0.5 halves
			// it.
			if (isFiring) val *= m_thrustOnFire;
			return val;
		}
	}

	public float			rotation
	{
		get { return m_engine ? m_engine.rotation : 0f; }
	}

	public float			rotationOnBurn
	{
		get { return m_engine ? m_engine.rotationOnBurn : 0f; }
	}

	public bool isFiring
	{
		get
		{ var w = weapon; return w ? w.isFiringAny : false; }
	}

	public bool isRepairing
	{
		get { return m_critical ? m_critical.isRepairingAny : false; }
	}

	Weapon weapon
	{
		get { return m_useAlt ? m_weaponAlt : m_weapon; }
	}

	void OnEnable ()
	{
		var angel = GetComponentInParent<Angel>();
		if (angel) angel.BodyEnabled(this);
	}

	public bool ReplaceBody (AngelBody b)
	{
		// An ID of 0 or below always replaces; equal positive IDs refuse, so re-enabling the same
		// kind of body is rejected.
		return (m_ID < 1 || b == null || m_ID != b.m_ID);
	}

	public void OnUpdateAlive()
	{
		// If there is an active alternate weapon, we switch between fire modes
		// when overheated the alternative fire mode is active
		if (m_weaponAlt)
		{
			// About one second of firing heat switches to the alternate weapon, which stays active
			// while firing continues and until the heat drains back. Stopping before the switch
			// resets the heat to 0.
			if (m_firing)
			{
				if (!m_useAlt && (m_overheat += Time.deltaTime) > 0.999f)
				{
					m_useAlt = true;
				}
				m_firing = false;
			}
			else if (m_useAlt)
			{
				if ((m_overheat -= Time.deltaTime) < 0.001f)
				{
					m_useAlt = false;
					m_overheat = 0f;
				}
			}
			else m_overheat = 0;
		}

		// Are we in the upgrade mode?
		if (m_activateUpgrade > 0.001f)
		{
			// The upgrade countdown shows the seconds left, then activates m_onUpgrade and clears
			// the text.
			if ((m_activateUpgrade -= Time.deltaTime) < 0.001f)
			{
				if (m_onUpgrade) m_onUpgrade.SetActive(true);
				ClientControls.ShowText("", "");
			}
			else
			{
				ClientControls.ShowText(m_activateUpgrade.ToString("0.0"), "UPGRADING");
			}
		}

		if (m_critical)
		{
			bool newRepair = m_critical.isRepairingAny;

			// The sprite is written only when the repair state changes.
			if (m_repairSprite && m_repairSprite.active != newRepair)
			{
				m_repairSprite.active = newRepair;
			}
		}
	}

	// Show "upgrades in" messages periodically
	static int s_notifyUpgrade = 0;

	public void OnScore (int scored, int scoredRaw)
	{
		if (m_scoreLeftToUpgrade > 0)
		{
			if ((m_scoreLeftToUpgrade -= scoredRaw) > 0)
			{
				// The notice is shown when 5 or fewer points are left, after 5 raw points have
				// built up, or while text is already showing.
				if (m_scoreLeftToUpgrade <= 5 || ((s_notifyUpgrade += scoredRaw) >= 5 || ClientControls.textTimeLeft > 0.001f))
				{
					ClientControls.ShowText(m_scoreLeftToUpgrade.ToString("0"), "UPGRADE IN");
					s_notifyUpgrade = 0;
				}
			}
			else
			{
				// Reaching zero starts a one-second upgrade countdown. The invulnerability lasts 1
				// + m_invulnerableOnUpgrade seconds, so it covers the countdown. Further score is
				// ignored until the counters are refreshed.
				m_activateUpgrade = 1.0f;
				m_angel.invulnerable = 1f + m_invulnerableOnUpgrade;
			}
		}
	}

	public void OnDeath ()
	{
		if (m_repairSprite) m_repairSprite.active = false;
		ClientControls.ShowText("", "");
	}

	public bool Fire (bool secondary = false)
	{
		// m_firing is set even without a weapon, so overheating still runs.
		m_firing = true;
		var w = weapon;
		return w ? w.Fire(secondary) : false;
	}

	public void ActivateBoost (bool activate)
	{
		if (m_engine) m_engine.PlayBoost(activate);
		if (m_angel && activate) m_angel.PlaySound(m_boostSound, 1f);
	}
}
