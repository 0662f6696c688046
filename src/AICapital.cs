using UnityEngine;

// Used for carrier or gunboat unit.
public class AICapital : BaseUnit
{
    // Just for data entry purposes
    private enum Action
    {
        idle,       // Waits and fires weapons when in range.
        reach,      // Travel until target is withing range.
        actions     // How many actions there are.
    };

    public float m_thrust = 10f;

    public float m_rotation = 15f;

    public float m_roll = 0f;

    [Tooltip("How strongly force the body to zero the Y position.")]
    public float m_levelSpring = 1f;

    [Tooltip("The range at which engage the target.")]
    public float m_engageRange = 100f;

    public Critical m_critical;

    public Weapon m_weapon;

    public Transform m_camTarget;

    public override Vector3 aimPos
    {
        // The gun aims at the target's critical point without lead, unlike the fighter's
        // prediction.
        get { return m_target ? m_target.criticalPos : base.aimPos; }
    }

    public override IDamageable critical
    {
        get { return m_critical; }
    }

    public override IDamageable targetLock
    {
        get
        {
            // This assumes m_target is set; with no target, reading this throws.
            return m_target.critical;
        }
        set { }
    }

    public override void OnUpdateAlive()
    {
        base.OnUpdateAlive();

        if (m_nextAction > Time.time)
        {
            return;
        }

        if (m_target && m_target.isAlive)
        {
            float sqrDist = (m_target.position - position).sqrMagnitude;
            // Within range, the ship stops thrusting and fires. If the weapon fails, it retries
            // after one second.
            if (sqrDist < m_engageRange * m_engageRange)
            {
                m_action = Action.idle;
                if (m_weapon && m_weapon.Fire(false))
                {
                    m_nextAction = Time.time + m_weapon.actionTime;
                }
                else
                {
                    m_nextAction = Time.time + 1f;
                }
            }
            else
            {
                m_action = Action.reach;
                m_nextAction = Time.time + 0.25f;
            }
        }
        else
        {
            m_action = Action.idle;
            m_nextAction = Time.time + 0.25f;
        }
    }

    public override void OnBodyUpdateAlive()
    {
        base.OnBodyUpdateAlive();

        Vector3 vel = velocity;
        Transform t = transform;

        float turn = 0f;
        if (m_target)
        {
            Vector3 local = transform.InverseTransformPoint(m_target.position);
            local.y = 0f;
            local.Normalize();
            // The ship turns toward the target's current position at a fixed rate while the target
            // is more than about 2.6 degrees off its nose.
            if (local.z < 0.999f)
            {
                turn = local.x > 0.001f ? 1f : -1f;
            }
        }

        Vector3 forward = t.forward;
        forward.y = 0f;
        forward.Normalize();

        Quaternion orient = Quaternion.Euler(0f,
                Mathf.Atan2(forward.x, forward.z) * Mathf.Rad2Deg,
                -turn * m_roll);
        Quaternion r = Quaternion.Slerp(t.rotation, orient,
            m_body.angularDrag * Time.deltaTime);


        if (turn * turn > 0.001f)
        {
            m_angVel += turn * m_rotation * Time.deltaTime;
        }

        // The ship resets to level only when nearly inverted (up.y < -0.9). This is a looser
        // threshold than the fighter's.
        if (t.up.y < -0.9f)
        {
            // Avoid loop when planing elastic collisions.
            r = Quaternion.identity;
        }
        else if (m_angVel * m_angVel > 0.001f)
        {
            r = Quaternion.Euler(0f, m_angVel *
                Time.deltaTime, 0f) * r;
        }

        m_angVel -= m_angVel * m_body.angularDrag * Time.deltaTime;

        m_body.MoveRotation(r);


        Vector3 force = Vector3.zero;

        // Thrust is applied only in reach, so in idle the ship drifts and slows under its drag.
        if (m_action == Action.reach)
        {
            force += t.forward * m_thrust * Time.deltaTime;
        }

        // Level-off force on takeoff for better precission.
        if (m_levelSpring > 0.001f)
        {
            float dif = t.position.y;
            // This is a damped spring pulling height to zero, and it overrides any vertical thrust
            // component.
            force.y = -dif * m_levelSpring * Time.deltaTime -
                vel.y * m_levelSpring * Time.deltaTime;
        }

        if (force.sqrMagnitude > 0.001f)
        {
            m_body.AddForce(force, ForceMode.Acceleration);
        }
    }

    public override void OnDeath(BaseUnit killer)
    {
        base.OnDeath(killer);

        if (m_body)
        {
            m_body.useGravity = true;
            m_body.constraints = RigidbodyConstraints.None;
            m_body.drag = 0.25f;
            m_body.angularDrag = 0.16f;

            Vector3 torque = transform.InverseTransformVector(
                Random.onUnitSphere);
            // The absolute value makes the pitch torque about local x always positive, so the
            // wreck always noses over the same way.
            m_body.AddRelativeTorque(
                Mathf.Abs(torque.x) * 0.6f,
                torque.y * 0.16f,
                torque.z,
                ForceMode.Acceleration);
        }

        if (m_camTarget && killer)
        {
            // The camera target is placed a quarter of the way from the ship toward its killer.
            m_camTarget.position =
                Vector3.Lerp(position, killer.position, 0.25f);
        }
    }

    private float m_angVel = 0f;

    private Action m_action = Action.idle;

    private float m_nextAction = 0f;
}
