using UnityEngine;

// Used for city demolisher or gunboat unit.
public class AIAngel : BaseUnit
{
    // Just for data entry purposes
    private enum Action
    {
        takeoff = 0,    // Takes off with full thrust stright forward.
        /// <summary>
        /// The values are not contiguous (1 is skipped), so the actions count does not equal the
        /// highest value plus one.
        /// </summary>
        reach = 2,      // Travel until it is fine to aim at the enemy.
        aim = 3,        // Get the crosshair into the critical, shot after.
        firing = 4,     // Forget the critical, fire weapons.
        escape = 5,     // Moved away from the target and look for another enemy.
        actions = 6     // How many actions there are.
    };

    public float m_thrust = 60f;

    public float m_thrustAft = 100f;

    public float m_rotation = 180f;

    public float m_rotationAft = 360f;

    public float m_roll = 60f;

    public float m_rollAft = 30f;

    [Tooltip("How strongly force the body to zero the Y position.")]
    public float m_levelSpring = 1f;

    [Tooltip("Extra drag on the Y axis. Roll is important.")]
    public float m_lift = 0f;

    [Tooltip("The range at which engage the target.")]
    public float m_engageRange = 100f;

    [Tooltip("The angle at which engage the target.")]
    public float m_engageCone = 60f;

    [Tooltip("How long aim before firing.")]
    public float m_aimTime = 1f;

    [Tooltip("How long aft away from the target.")]
    public float m_escapeTime = 1f;

    [Tooltip("How long thrust straight at takeoff.")]
    public float m_takeoffTime = 1f;

    public float m_targetPrediction = 0.25f;

    public bool m_takeoffFullSpeed = false;

    public Critical m_critical;

    public Weapon m_weapon;

    public ParticleSystem[] m_boostEffect;

    public override bool isShredded
    {
        get { return m_critical ? m_critical.isDestroyedAll : false; }
    }

    public override bool isRammed
    {
        get { return m_lastDamageType == 1; }
    }

    public override bool hasFired
    {
        get { return m_hasFired; }
    }

    public override Vector3 aimPos
    {
        get
        {
            if (m_target)
            {
                if (m_action == Action.aim || m_action == Action.firing)
                {
                    return m_target.criticalPos +
                        m_target.velocity * m_targetPrediction;
                }
            }

            return base.aimPos;
        }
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

    private void OnTriggerEnter(Collider other)
    {
        if (m_avoid)
        {
            return;
        }   
        // Only the first trigger entered is tracked; later ones are ignored until the current one
        // is cleared.
        m_avoid = other.transform;
    }

    private void OnTriggerExit(Collider other)
    {
        // Caused by destroying and recreating scenery.
        if (m_avoid && m_avoid == other.transform)
        {
            m_avoid = null;
        }
    }

    public override void OnStart()
    {
        base.OnStart();

        m_action = Action.takeoff;
        // Takeoff lasts m_takeoffTime; no decision is made before then, because OnUpdateAlive
        // returns early until m_nextAction.
        m_nextAction = Time.time + m_takeoffTime;

        if (m_takeoffFullSpeed && m_body)
        {
            m_body.AddRelativeForce(0f, 0f, m_thrustAft, ForceMode.Acceleration);
        }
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
            if (m_action == Action.aim)
            {
                // Aim always moves to firing next. If the weapon does not fire, the unit waits one
                // second in firing and then escapes.
                m_action = Action.firing;
                if (m_weapon && m_weapon.Fire(false))
                {
                    m_hasFired = true;
                    m_nextAction = Time.time + m_weapon.actionTime;
                }
                else
                {
                    m_nextAction = Time.time + 1f;
                }
            }
            else if (m_action == Action.firing)
            {
                // Firing always gives way to escape once the weapon's action time has passed.
                m_action = Action.escape;
                m_nextAction = Time.time + m_escapeTime;
            }
            else
            {
                Transform t = transform;
                Vector3 dir = m_target.position - t.position;
                float dist = dir.magnitude;
                // The guard avoids dividing by zero when the unit sits on the target. In that case
                // dir stays near zero, the dot product fails the cone test, and the unit goes to
                // reach.
                if (dist > 0.001f)
                {
                    dir /= dist;
                }

                // The target is engaged when it is within range and inside half the cone. For
                // example, a 60-degree cone passes a dot product above cos(30°) ≈ 0.866.
                if (dist < m_engageRange &&
                    Vector3.Dot(t.forward, dir) >
                        Mathf.Cos(
                            m_engageCone * 0.5f * Mathf.Deg2Rad))
                {
                    m_action = Action.aim;
                    m_nextAction = Time.time + m_aimTime;
                }
                else
                {
                    m_action = Action.reach;
                    m_nextAction = Time.time + 0.25f;
                }
            }
        }
        else
        {
            // With no living target, the state becomes reach and the target is dropped. A target
            // assigned later is engaged only after the range and cone check.
            m_action = Action.reach;
            m_nextAction = Time.time + 0.25f;
            m_target = null;
        }
    }

    public override void OnBodyUpdateAlive()
    {
        base.OnBodyUpdateAlive();

        Vector3 vel = velocity;
        Transform t = transform;
        bool start = m_action == Action.takeoff;
        bool fullSpeed = m_action == Action.takeoff ||
            m_action == Action.reach || m_action == Action.escape;

        float turn = 0f;
        if (m_target && !start)
        {
            bool aiming = m_action == Action.aim || m_action == Action.firing;
            Vector3 destination = m_target.position;
            if (aiming)
            {
                destination += m_target.velocity * m_targetPrediction;
            }
            else if (m_action == Action.escape)
            {
                // The destination is the point reflected through this unit from where the target
                // will be one second ahead, so the unit flies directly away from it.
                destination = position + position -
                    (m_target.position + m_target.velocity * 1f);
            }
            else
            {
                // The target is led by its velocity, and a tenth of the unit's own velocity is
                // taken off to cut overshoot while closing in.
                destination += m_target.velocity * m_targetPrediction -
                    velocity * 0.1f;
            }
            
            Vector3 local =
                transform.InverseTransformPoint(destination);
            local.y = 0f;
            local.Normalize();
            // Turning is bang-bang at full rate until the target is within about 2.6 degrees of
            // straight ahead (z ≥ 0.999). A target dead behind (x ≈ 0) turns left.
            if (local.z < 0.999f)
            {
                turn = local.x > 0.001f ? 1f : -1f;
            }
        }

        Vector3 forward = t.forward;
        forward.y = 0f;
        forward.Normalize();

        // The unit keeps its current yaw and banks into the turn. Zero pitch and a roll set by the
        // turn direction and the speed state make up the target orientation.
        Quaternion orient = Quaternion.Euler(0f,
                Mathf.Atan2(forward.x, forward.z) * Mathf.Rad2Deg,
                -turn * (fullSpeed ? m_rollAft : m_roll));
        // The slerp factor is angularDrag·dt. With angularDrag above 1/dt, it clamps at the full
        // target rotation.
        Quaternion r = Quaternion.Slerp(t.rotation, orient,
            m_body.angularDrag * Time.deltaTime);

        if (turn * turn > 0.001f)
        {
            // Yaw builds up as angular velocity, in degrees per second, and decays each frame by
            // angularDrag.
            m_angVel += turn * (fullSpeed ? m_rotationAft : m_rotation) * Time.deltaTime;
        }

        // While upside down, the rotation snaps back to level and any yaw is dropped for this
        // frame.
        if (t.up.y < -0.001f)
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

        // Pitch correction force.
        if (m_lift > 0.001f)
        {
            // This opposes the local vertical velocity, taking off lift energy along the unit's up
            // axis.
            force += t.up * ((Quaternion.Inverse(t.rotation) * vel).y *
                -m_lift * Time.deltaTime);
        }

        Vector3 dir = t.forward;
        if (m_avoid)
        {
            if (!start && m_avoid.gameObject.activeInHierarchy)
            {
                Vector3 dif = position - m_avoid.position;
                dif.y = 0f;
                float dist = dif.magnitude;
                // Obstacles more than 300 units away on the horizontal plane are forgotten.
                if (dist > 300f)
                {
                    m_avoid = null;
                }
                else if (dist > 0.001f)
                {
                    // The thrust direction is blended half and half with the horizontal direction
                    // away from the obstacle, then renormalized.
                    dir += dif / dist;
                    dir.Normalize();

                    Debug.DrawLine(position, m_avoid.position, Color.red);
                }
            }
            else
            {
                m_avoid = null;
            }
        }
        force += dir * (fullSpeed ? m_thrustAft : m_thrust) * Time.deltaTime;

        // Level-off force on takeoff for better precission.
        if (!start && m_levelSpring > 0.001f)
        {
            float dif = t.position.y;
            // This is a damped spring toward y = 0. It replaces rather than adds to the vertical
            // force, so thrust and lift have no effect on y here.
            force.y = -dif * m_levelSpring * Time.deltaTime -
                vel.y * m_levelSpring * Time.deltaTime;
        }

        if (force.sqrMagnitude > 0.001f)
        {
            m_body.AddForce(force, ForceMode.Acceleration);
        }

        // The boost effects start and stop only when the full-speed state changes, not every
        // frame.
        if (fullSpeed && !m_lastAft)
        {
            for (int i = 0, count = m_boostEffect.Length; i < count; ++i)
            {
                ParticleSystem ps = m_boostEffect[i];
                if (ps && ps.gameObject.activeInHierarchy)
                {
                    ps.Play(true);
                }
            }
        }
        else if (!fullSpeed && m_lastAft)
        {
            for (int i = 0, count = m_boostEffect.Length; i < count; ++i)
            {
                ParticleSystem ps = m_boostEffect[i];
                if (ps && ps.gameObject.activeInHierarchy)
                {
                    ps.Stop(true);
                }
            }
        }

        m_lastAft = fullSpeed;
    }

    public override void OnWreck(
        int points, BaseUnit shooter, int damageType)
    {
        // This is stored before the base call so isRammed reads the damage type of the hit that
        // wrecked the unit.
        m_lastDamageType = damageType;

        base.OnWreck(points, shooter, damageType);
    }

    public override void OnDeath(BaseUnit killer)
    {
        base.OnDeath(killer);

        if (m_currentBody)
        {
            m_currentBody.OnDeath();
        }

        if (m_body)
        {
            m_body.useGravity = true;
            m_body.constraints = RigidbodyConstraints.None;

            // Drag is reset only when no body is set; otherwise the body's drag from BodyEnabled
            // stays.
            if (m_currentBody == null)
            {
                m_body.drag = 0f;
                m_body.angularDrag = 0.05f;
            }

            Vector3 torque = Random.onUnitSphere;
            Vector3 local = transform.InverseTransformVector(velocity);

            // The tumble mixes random torque with terms taken from the local velocity, so a
            // sideways or forward drift adds a matching spin.
            m_body.AddRelativeTorque(
                torque.x * 0.5f,
                torque.y * 0.1f + local.x * -0.05f,
                torque.z * 0.5f + local.z * 0.05f, ForceMode.Acceleration);
        }
    }

    // Unit body triggered event, set up body mass and drag.
    public void BodyEnabled(UnitBody body)
    {
        // Enabling the current body again does nothing. Switching hides the previous body's
        // object.
        if (body == m_currentBody)
        {
            return;
        }

        if (m_currentBody)
        {
            m_currentBody.gameObject.SetActive(false);
        }

        m_currentBody = body;
        if (m_currentBody && m_body)
        {
            // Mass falls back to 1 when the body's mass is zero or less, since the rigidbody needs
            // a positive mass.
            m_body.mass = m_currentBody.m_mass > 0.001f ? m_currentBody.m_mass : 1f;
            m_body.drag = m_currentBody.m_drag;
            m_body.angularDrag = m_currentBody.m_angularDrag;
        }
    }

    private float m_angVel = 0f;

    private bool m_lastAft = false;

    private bool m_hasFired = false;

    private int m_lastDamageType = 0;

    private Action m_action = Action.takeoff;

    private float m_nextAction = 0f;

    private UnitBody m_currentBody = null;

    private Transform m_avoid = null;
}
