/*
 * A projectile that moves along its forward axis each frame. Each frame it first casts a ray or
 * sphere over its last step to find hits. It then eases its speed and turn rate from the start to
 * the final values along m_accel over its lifetime. It homes on the shooter's locked target, can
 * itself be destroyed by damage, and hides itself on expiry before being destroyed 1 s later.
 */
using UnityEngine;

public class Missile : BaseProjectile, IDamageable
{	
	public float m_speed = 10f;
	public float m_speedFinal = 100f;
	public float m_speedUpgrade;
	public float m_rotation = 90f;
	public float m_rotationFinal = 90f;
	public AnimationCurve m_accel;
	public float m_targetPrediction;
	[TooltipAttribute("values > 0.0f for sphere casting.")]
	public float m_radius;
	public float m_health = 1f;
	public int m_score = 1;
	public float m_lifetime = 1f;

	public Rigidbody m_body;

	Vector3 m_lastRayPos = Vector3.zero;
	Vector3 m_vel = Vector3.zero;
	IDamageable m_target;

	/// <summary>
	/// Average of the start and final speeds times the lifetime. The defaults give 55.
	/// </summary>
	public override float range { get { return (m_speed+m_speedFinal)*0.5f*m_lifetime; } }

    public override void OnUpdateActive ()
	{
		float dt = Time.deltaTime;
		Transform tr = transform;
		Vector3 pos = tr.position;

		// raycast
		Vector3 move_ray = pos - m_lastRayPos;
		float len = move_ray.magnitude;
		if ( len > 0.001f ) {
			move_ray /= len;
			RaycastHit hit;
			bool raycast = m_radius > 0.001f ? Physics.SphereCast(m_lastRayPos,m_radius,move_ray,out hit,len,GameManager.bulletsLayerMask) : Physics.Raycast(m_lastRayPos,move_ray,out hit,len,GameManager.bulletsLayerMask);
			if ( raycast && hit.rigidbody != m_body ) {
				IDamageable hit_damageable = hit.collider.GetComponentInParent<IDamageable>();
				if ( ApplyDamage(hit_damageable) ) {
					Impact(hit.rigidbody,hit.point,hit.normal,hit_damageable);
					return;
				}
			}
		}

		// Runs from 0 at launch to 1 at expiry. With a 1 s lifetime and 0.25 s left, the curve is
		// sampled at 0.75.
		float lifeSpent = m_lifetime > 0.001f ? Mathf.Clamp01(1f - (m_expire-Time.time)/m_lifetime) : 0f;
		float accel = m_accel.Evaluate(lifeSpent);
		float speed = Mathf.Lerp(m_speed,m_speedFinal,accel);
		m_lastRayPos = pos;
		tr.position = pos + tr.forward * (speed*dt);
		
		// Target prediction
		if ( m_target!=null && !m_target.Equals(null) ) {
			Vector3 targetPos = m_target.GetCenter();
			if ( m_targetPrediction > 0.001 && speed > 0.001f )
				targetPos += m_target.GetVelocity() * (pos-targetPos).magnitude / speed * m_targetPrediction;
			Vector3 aimDir = (targetPos - pos).normalized;
			Quaternion aim = Quaternion.RotateTowards(tr.rotation,Quaternion.LookRotation(aimDir),Mathf.Lerp(m_rotation,m_rotationFinal,accel)*dt);
			tr.rotation = aim;
		}

		// Angel targeting
		if ( m_body )
			Angel.EvalTarget(this);
    }

	public override void Fired ( BaseUnit shooter, Transform from ) {
		base.Fired(shooter, from);
		m_expire = Time.time + m_lifetime;
		m_target = m_shooter ? m_shooter.targetLock : null;
		m_lastRayPos = transform.position;
		if ( m_speedUpgrade > 0.001f && m_shooter ) {
			// With upgraded 2 and m_speedUpgrade 5, the start speed rises by 10.
			m_speed += m_shooter.upgraded * m_speedUpgrade;
		}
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
	/// <summary>
	/// Uses the average speed rather than the current one.
	/// </summary>
	public Vector3 GetVelocity () { return transform.TransformVector(0f,0f,(m_speed+m_speedFinal)*0.5f); }
	public bool OnDamage ( BaseUnit shooter, float damage, int damageType ) {
		if ( !m_destroyed ) {
			if ( (m_health -= damage) < 0.001f ) {
				OnExpiration();
				GameManager.OnDestroy(null,shooter,"MISSILE");
			}
			return true;
		}
		return false;
	}	
}
