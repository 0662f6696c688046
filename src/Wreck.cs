/*
 * A wreck part that stands as a damage target for its unit and passes a fraction of each hit on to
 * the listed criticals. When m_mass is set, it detaches after m_detachDelay into its own
 * rigidbody, carrying the unit's motion, and is destroyed after 10 seconds unless m_stay is set.
 * Interface queries go to m_unit, falling back to false, -1 or zero.
 */
using UnityEngine;

public class Wreck : MonoBehaviour, IDamageable
{
	[Tooltip ("true to keep the (detached) wreck around for the game session.")]
	public bool m_stay;
	[Tooltip ("if > 0 the wreck will detach from its parent with its own rigidbody.")]
	public float m_mass;
	public float m_drag = 0.1f;
	public float m_angularDrag = 0.05f;
	public float m_detachDelay;
	[Tooltip ("How much of wreck damage forward to the criticals below, each.")]
	public float m_forwardDamage = 0.1f;		// Tweak: wreck forward damage. How much of wreck damage is forwared to the criticals below, each.
	public BaseUnit m_unit;
	public Critical[] m_forwardDamageTo;

	void OnEnable ()
	{
		// Only a mass above 1e-3 detaches the wreck.
		if (m_mass > 1e-3f)
			Invoke("Detach", m_detachDelay);
	}

	void OnDisable ()
	{
		// Disabling before the delay stops the detach.
		CancelInvoke("Detach");
	}

	void Detach ()
	{
		// Motion comes from the unit's body, or else from the nearest rigidbody in the parent
		// chain, looked up before unparenting.
		var sourceBody = m_unit ? m_unit.m_body : gameObject.GetComponentInParent<Rigidbody>();

		// Keeping the world pose stops the wreck from jumping when it is unparented.
		transform.SetParent(null, true);

		var body = gameObject.AddComponent<Rigidbody>();
		if (body)
		{
			body.mass = m_mass;
			body.drag = m_drag;
			body.angularDrag = m_angularDrag;
			body.useGravity = true;
			body.interpolation = RigidbodyInterpolation.Interpolate;
			if (sourceBody)
			{
				body.velocity = sourceBody.velocity;
				body.angularVelocity = sourceBody.angularVelocity;
			}
			// Adds a random spin of magnitude 0.6 on top of the inherited motion.
			body.AddRelativeTorque(Random.onUnitSphere * 0.6f, ForceMode.VelocityChange);
		}

		if (!m_stay) Destroy(gameObject, 10f);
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
		return transform.position;
	}

	public Vector3 GetVelocity()
	{
		return m_unit ? m_unit.velocity : Vector3.zero;
	}

	public bool OnDamage(BaseUnit shooter, float damage, int damageType)
	{
		// Forward damage.
		bool hit = false;
		// Example: 50 damage with a forward of 0.1 and two criticals gives each 5. With no
		// criticals listed, this returns false.
		for (int i = 0, imax = m_forwardDamageTo.Length; i < imax; ++i)
		{
			var target = m_forwardDamageTo[i];
			if (target)
			{
				hit |= target.OnDamage(shooter, damage * m_forwardDamage, damageType);
			}
		}
		

		return hit;
	}
}
