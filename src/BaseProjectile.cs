/*
 * Base for projectiles. Update sends each frame to a subclass hook according to state: after
 * impact, while m_expire is still ahead, or at expiry, which destroys the projectile by default.
 * Fired records the shooter and picks a mesh by upgrade level. Impact applies upgrade-scaled force
 * and damage, shows the impact object and removes the projectile after one second.
 */
using UnityEngine;

public class BaseProjectile : MonoBehaviour
{
	public bool m_friendlyDamage = false;
	public float m_damage = 1f;
	public float m_force = 100f;
	public float m_damageUpgrade = 0f;
	public float m_forceUpgrade = 0f;
	public AudioClip m_fireSound = null;

	public GameObject m_mesh = null;
	public GameObject[] m_meshes;
	public GameObject m_impact = null;

	protected bool m_destroyed = false;
	/// <summary>
	/// m_expire is compared with Time.time, so it holds an absolute time; while it is not in the
	/// future, Update treats the projectile as expired.
	/// </summary>
	protected float m_expire = 0;
	protected BaseUnit m_shooter = null;

	virtual public float range	{ get { return 0f; } }
	virtual public float speed	{ get { return 0f; } }
	
	protected int upgraded
	{
		get { return m_shooter ? m_shooter.upgraded : 0; }
	}

	void Update ()
	{
		if (m_destroyed) OnUpdateDestroyed();
		else if (m_expire > Time.time) OnUpdateActive();
		else OnExpiration();
	}

	protected bool ApplyDamage (IDamageable hit)
	{
		BaseUnit unit = (hit == null) ? null : hit.GetAsUnit();

		if (unit == m_shooter) return false; // Can't shoot yourself
		if (m_friendlyDamage) return true; // If friendly fire is enabled then the projectile can damage anything
		// Damageables that are not units can always be hit; units can be hit only when their
		// faction differs from the shooter's.
		return unit == null || unit.m_factionID != m_shooter.m_factionID;
	}

	protected void Impact (Rigidbody body, Vector3 point, Vector3 normal, IDamageable hit)
	{
		int upgraded = this.upgraded;
		if (body && m_force > 0.001f)
			body.AddForceAtPosition(normal * -(m_force + upgraded * m_forceUpgrade), point, ForceMode.Impulse);
		if (hit != null)
			hit.OnDamage(m_shooter, m_damage + upgraded * m_damageUpgrade, 0);

		var trans		= transform;
		// The object is re-aimed along the hit normal so the impact object faces out of the
		// surface.
		trans.rotation	= Quaternion.LookRotation(normal);
		trans.position	= point;
		
		if (m_mesh) m_mesh.SetActive(false);
		if (m_impact) m_impact.SetActive(true);
		Destroy(gameObject, 1f);
		// The flag routes the remaining second before destruction to OnUpdateDestroyed.
		m_destroyed = true;		
	}

	public virtual void Fired (BaseUnit shooter, Transform from)
	{
		if (m_shooter = shooter)
		{
			int upgraded	= m_shooter.upgraded;
			int meshes		= m_meshes.Length;

			if (meshes > 0 && upgraded > 0)
			{
				// The mesh index is clamped to the last entry. For example, 3 meshes at upgrade 5
				// use index 2; upgrade 0 keeps the default mesh.
				var mesh	= m_meshes[Mathf.Min(upgraded, meshes - 1)];
				
				if (mesh != m_mesh)
				{
					if (m_mesh) m_mesh.SetActive(false);
					if (m_mesh = mesh) m_mesh.SetActive(true);
				}
			}
		}
	}

	public virtual void OnUpdateActive()			{}
	public virtual void OnUpdateDestroyed()			{}
	public virtual void OnExpiration()				{ Destroy(gameObject); }
}
