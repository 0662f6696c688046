/*
 * A damageable projectile that steers toward the shooter's locked target by adding velocity
 * changes. It stops steering once m_thrustDuration has passed. It explodes on contact with a valid
 * unit. It can be shot down: once damage drops its health below 0.001 it expires and reports the
 * kill.
 */
using UnityEngine;

public class Mine : BaseProjectile, IDamageable
{
	public float m_targetPrediction;
	public int m_score = 1;
	public float m_health = 1f;
	public float m_lifetime = 10f;
	public float m_thrust = 10f;
	public float m_thrustDuration = 10f;
	public float m_velocityDamp = 0.6f;

	public Rigidbody m_body;
	/// Detonate only with target?
	[TooltipAttribute("Detonate only with target?")]
	public bool m_onlyTargetHit = true;
	float m_thrustStop;
	float m_detonation;
	IDamageable m_target;

	/// <summary>
	/// Thrust minus its damped share, times the thrust time. The defaults give (10 - 0.6*10) * 10 =
	/// 40.
	/// </summary>
	public override float range { get { return (m_thrust - m_velocityDamp*m_thrust) * m_thrustDuration; } }

    void Start ()
	{
		m_thrustStop = Time.time + m_thrustDuration;
		m_expire = Time.time + m_lifetime;
	}

	void FixedUpdate () {
		if ( m_destroyed )
			return;
		Transform tr = transform;

		// Thrust towards target
		if ( m_target!=null && !m_target.Equals(null) && m_thrustStop > Time.time ) {
			Vector3 targetPos = m_target.GetCenter();
			Vector3 pos = tr.position;
			Vector3 curDir = m_body.velocity;
			float curSpeed = curDir.magnitude;
			if ( curSpeed > 0.001f )
				curDir /= curSpeed;
			if ( m_targetPrediction > 0.001 && curSpeed > 0.001f )
				targetPos += m_target.GetVelocity() * (Mathf.Min(4f,(pos-targetPos).magnitude / curSpeed) * m_targetPrediction);
			Vector3 aimDir = targetPos - pos;
			// Subtracting part of the current heading makes the push lean against the drift, so
			// the mine turns toward the target sooner.
			Vector3 veloDir = ((aimDir.normalized - (curDir*m_velocityDamp)).normalized) * m_thrust * Time.deltaTime;
			m_body.AddForce(veloDir,ForceMode.VelocityChange);
		}

		Angel.EvalTarget(this);
    }

    void OnCollisionEnter ( Collision collision ) {
		if ( m_destroyed )
			return;
		IDamageable hit = collision.collider.GetComponentInParent<IDamageable>();
		BaseUnit hitUnit = hit == null ? null : hit.GetAsUnit();
		// With friendly damage, any unit but the shooter counts; otherwise only other factions do.
		// Non-unit hits never count.
		bool validHit = m_friendlyDamage ? (hitUnit && hitUnit != m_shooter) : (hitUnit && hitUnit.m_factionID != m_shooter.m_factionID);
		if ( validHit ) {
			ContactPoint cont = collision.contacts[0];
			Impact(collision.rigidbody,cont.point,cont.normal,hit);
		}
	}
	public override void Fired ( BaseUnit shooter, Transform from ) {
		base.Fired(shooter, from);
		m_expire = Time.time + m_lifetime;
		m_shooter = shooter;
		m_target = shooter.targetLock;
		if ( shooter )
			m_body.velocity = shooter.velocity;
	}
	public override void OnExpiration () {
        if (m_mesh)
            m_mesh.SetActive(false);
		if ( m_impact )
			m_impact.SetActive(true);
        Destroy(gameObject,1f);
		m_destroyed = true;
	}

	// IDamageable
	public bool IsDead () { return m_shooter ? m_shooter.isDead : false; }
	public int GetFactionID () { return m_shooter ? m_shooter.m_factionID : -1; }
	public int GetScore () { return m_score; }
	public GameObject GetGameObject () { return gameObject; }
	public BaseUnit GetAsUnit () { return null; }
	public Vector3 GetCenter () { return transform.position; }
	public Vector3 GetVelocity () { return m_body.velocity; }
	public bool OnDamage ( BaseUnit shooter, float damage, int damageType ) {
		if ( !m_destroyed ) {
			// With health 1, two hits of 0.5 destroy the mine. Any hit before destruction returns
			// true.
			if ( (m_health -= damage) < 0.001f ) {
				OnExpiration();
				GameManager.OnDestroy(null,shooter,"MINE");
			}
			return true;
		}
		return false;
	}
}
