/*
 * Fires an instant-hit beam: all hit testing happens once in Fired. After that, each frame only
 * stretches the LineRenderer from its muzzle along its forward axis for the measured distance.
 */
using UnityEngine;

public class BulletBeam : BaseProjectile
{
    [Tooltip("values > 0.0f for sphere casting.")]
    public float m_radius;
    public float m_life = 1.0f;
    public float m_range = 1000.0f;
    public string m_shakeOnImpact = string.Empty;
    public LineRenderer m_beam;

    float m_rayDist;

    #region BASEPROJECTILE
    public override float range { get { return m_range; } }

    public override void Fired(BaseUnit shooter, Transform from)
    {
        base.Fired(shooter, from);

        m_expire = Time.time + 1.0f;

        if (from)
        {
            var rayDir = transform.forward;
            var currPos = transform.position;

            if (m_beam)
            {
                // Parenting the beam to the firing transform, while keeping its world pose, makes
                // it follow the muzzle until it is destroyed after m_life seconds.
                m_beam.transform.SetParent(from, true);
                Destroy(m_beam.gameObject, m_life);
            }

            if (shooter && shooter.isClient)
                GameManager.shotsFired += 1;

            // The drawn length starts at 6 units and grows by the hit distance, so a hit 40 units
            // away draws a 46-unit beam. A miss adds the full range.
            m_rayDist = 6.0f;
            var impacted = false;

            while (true)
            {
                RaycastHit hit;
                var result = m_radius > 0.001f
                    ? Physics.SphereCast(currPos, m_radius, rayDir, out hit, m_range, GameManager.bulletsLayerMask)
                    : Physics.Raycast(currPos, rayDir, out hit, m_range, GameManager.bulletsLayerMask);
                if (result)
                {
                    var unit = hit.collider.GetComponentInParent<IDamageable>();
                    if (ApplyDamage(unit))
                    {
                        Impact(hit.rigidbody, hit.point, hit.normal, unit);
                        impacted = true;

                        if (shooter && shooter.isClient)
                            GameManager.shotsImpacted += 1;

                        if (m_shakeOnImpact.Length > 0)
                            CamController.Shake(m_shakeOnImpact);
                    }
                    else
                    {
                        // A hit on the shooter's own collider is stepped over by casting again
                        // from the hit point, so the beam can leave the shooter's hull.
                        var unitAsUnit = unit == null ? null : unit.GetAsUnit();
                        if (unitAsUnit == shooter)
                        {
                            currPos = hit.point;
                            continue;
                        }
                    }
                    m_rayDist += hit.distance;
                }
                else
                {
                    m_rayDist += m_range;
                }
                break;
            }

            if (!impacted)
            {
                // Without a damaging hit, the projectile is flagged destroyed at once and removed
                // after 1 second.
                Destroy(gameObject, 1.0f);
                m_destroyed = true;
            }
        }
    }

    public override void OnUpdateDestroyed()
    {
        if (m_beam == null || !m_beam.enabled)
            return;

        var xForm = m_beam.transform;
        var rayDir = xForm.forward;
        var currPos = xForm.position;
        // Recomputed every frame from the beam's own transform, so the line follows its parent
        // while its length stays fixed.
        var hitPos = currPos + rayDir * m_rayDist;

        m_beam.SetPosition(0, currPos);
        m_beam.SetPosition(1, hitPos);
    }
    #endregion
}
