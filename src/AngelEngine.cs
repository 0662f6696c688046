/*
 * Engines form a chain through m_next. Each stat property adds this engine's value, or 0 when its
 * object is inactive, to the rest of the chain, so an inactive engine still passes on its
 * successors. For example, burn values of 100 and 50 with the second engine inactive give 100.
 * PlayBoost also runs down the chain.
 */
using UnityEngine;

public class AngelEngine : MonoBehaviour
{
	[Tooltip("How much thrust when not throttling.")]
	public float 			m_thrustNominal		= 0.0f;
	public float 			m_thrustOnBurn		= 100.0f;
	public float 			m_rotation			= 180.0f;
	public float			m_rotationOnBurn	= 60.0f;

	public BaseUnit			m_unit				= null;
	public AngelEngine		m_next				= null;
	public ParticleSystem[]	m_boostEffect;

	public float thrustNominal
	{
		get
		{
			float val		= gameObject.activeInHierarchy ? m_thrustNominal : 0f;
			if (m_next) val	+= m_next.thrustNominal;
			return val;
		}
	}

	public float thrustOnBurn
	{
		get
		{
			float val		= gameObject.activeInHierarchy ? m_thrustOnBurn : 0f;
			if (m_next) val	+= m_next.thrustOnBurn;
			return val;
		}
	}

	public float rotation
	{
		get
		{
			float val		= gameObject.activeInHierarchy ? m_rotation : 0f;
			if (m_next) val	+= m_next.rotation;
			return val;
		}
	}

	public float rotationOnBurn
	{
		get
		{
			float val		= gameObject.activeInHierarchy ? m_rotationOnBurn : 0f;
			if (m_next) val	+= m_next.rotationOnBurn;
			return val;
		}
	}

	/// <summary>
	/// An engine enabled while the unit is thrusting starts its boost effects at once.
	/// </summary>
	void OnEnable () { if (m_unit && m_unit.isThrusting) PlayBoost(true); }

	public void PlayBoost (bool play)
	{
		if (m_next) m_next.PlayBoost(play);

		if (gameObject.activeInHierarchy)
		{
			for (int i = 0, imax = m_boostEffect.Length; i < imax; ++i)
			{
				ParticleSystem ps = m_boostEffect[i];
				if (ps && ps.gameObject.activeInHierarchy)
				{
					if (play) ps.Play(true);
					else ps.Stop(true);
				}
			}
		}
	}
}
