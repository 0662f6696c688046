/*
 * Moves a projectile straight along its forward axis at a fixed speed and hit-tests the stretch
 * covered since the last frame with a ray or a sphere, so it cannot skip thin colliders between
 * frames. Its lifetime is its range divided by its speed.
 */
using UnityEngine;

public class Bullet : BaseProjectile
{
    [Tooltip("values > 0.0f for sphere casting.")]
    public float m_radius;
    public bool m_ignoreAccuracy;
    public float m_speed = 1000.0f;
    public float m_range = 1000.0f;
    public float m_kick;
    public float m_speedUpgrade;

    Vector3 m_lastRayPos = Vector3.zero;

    #region BASEPROJECTILE
    public override float range { get { return m_range; } }
    public override float speed { get { return m_speed; } }

    public override void Fired(BaseUnit shooter, Transform from)
    {
        base.Fired(shooter, from);

        if (m_speedUpgrade > 0.001f  && m_shooter)
            m_speed += m_shooter.upgraded * m_speedUpgrade;

        // The lifetime covers the range at the final speed: range 1000 at speed 1000 lasts 1
        // second. An upgrade level of 2 with m_speedUpgrade 100 raises the speed to 1200 and cuts
        // the lifetime to about 0.83 seconds.
        m_expire = Time.time + m_range / m_speed;
        m_shooter = shooter;

        m_lastRayPos = transform.position;

        if (m_shooter)
        {
            if (m_kick > 0.001f)
                m_shooter.AddForce(transform.forward * -m_kick, ForceMode.Impulse, transform.position);
            if (m_shooter.isClient && !m_ignoreAccuracy)
                GameManager.shotsFired += 1;
        }
    }

    public override void OnUpdateActive()
    {
        var xForm = transform;

        var currPos = xForm.position;
        // The cast runs from last frame's position to the current one, so it covers the move made
        // on the previous update.
        var ray = currPos - m_lastRayPos;
        var dist = ray.magnitude;
        if (dist > 0.001f)
        {
            ray /= dist;
            RaycastHit result;
            var hit = m_radius > 0.001f
                ? Physics.SphereCast(m_lastRayPos, m_radius, ray, out result, dist, GameManager.bulletsLayerMask)
                : Physics.Raycast(m_lastRayPos, ray, out result, dist, GameManager.bulletsLayerMask);
            if (hit)
            {
                var unit = result.collider.GetComponentInParent<IDamageable>();
                // Only a hit that ApplyDamage accepts stops the bullet, and it then returns
                // without moving. Any other hit is ignored and the bullet keeps flying.
                if (ApplyDamage(unit))
                {
                    Impact(result.rigidbody, result.point, result.normal, unit);
                    if (m_shooter && m_shooter.isClient && !m_ignoreAccuracy)
                        GameManager.shotsImpacted += 1;
                    return;
                }
            }
        }

        m_lastRayPos = currPos;
        xForm.position += xForm.forward * (m_speed * Time.deltaTime);
    }
    #endregion
}
