/*
 * A turret weapon that turns its base about local z and its cannon about local x toward the
 * target. Each frame's step is capped by a speed that depends on whether it is firing or
 * thrusting.
 */
using UnityEngine;
public class Turret : Weapon
{
	public float m_pitchMin = 0f;
	public float m_pitchMax = 90f;

	/// <summary>
	/// The turret's rotation speed along each axis.
	/// </summary>

	[Tooltip("The turret rotation speed along each axis.")]
	public float m_rotationSpeed = 60f;
	public float m_rotationSpeedFire = 0f;
	public float m_rotationSpeedThrust = 0f;

	public Transform m_cannon;

	float m_yaw;
	float m_pitch;
	float m_holdRotation;
	/// <summary>
	/// Any value assigned to nextShot also becomes a hold, counted down in seconds, during which
	/// the turret does not rotate.
	/// </summary>
	public override float nextShot { get { return base.nextShot; } set { base.nextShot = value; m_holdRotation = value; } }
	public override float turretSpeed { get { return m_rotationSpeed; } set { m_rotationSpeed = value; } }
	public override float turretSpeedFire { get { return m_rotationSpeedFire; } set { m_rotationSpeedFire = value; } }
	public override float turretSpeedThrust { get { return m_rotationSpeedThrust; } set { m_rotationSpeedThrust = value; } }

	public override void OnStart ()
	{
		base.OnStart();
		m_yaw = transform.localEulerAngles.z;
		m_pitch = m_cannon ? m_cannon.transform.localEulerAngles.x : 0.0f;
	}

	public override void OnUpdateAlive ()
	{
		base.OnUpdateAlive();

		if (m_holdRotation < 0.001f)
		{
			// Target rotation
			Transform cannon = m_cannon ? m_cannon.transform : null;

			Vector3 target = GetTargetPosition();
			Vector3 dir = transform.InverseTransformPoint(target);

			// Aims from the cannon pivot, or from one unit forward when there is no cannon.
			dir -= (cannon ? cannon.localPosition : Vector3.forward);
			dir.Normalize();

			// dir is in the turret's own rotated frame, so the atan2 term is an offset from the
			// current yaw. A target on local +x gives a goal of yaw minus 90.
			float goalAngle = m_yaw - Mathf.Atan2(dir.x, dir.y) * Mathf.Rad2Deg;
			// dir has unit length, so asin gives the elevation angle. A dir.z of 0.5 means 30
			// degrees, which is then clamped to the pitch limits.
			float goalPitch = Mathf.Clamp(Mathf.Asin(dir.z) * Mathf.Rad2Deg, m_pitchMin, m_pitchMax);

			// Current rotational speed
			float speed;

			if (m_rotationSpeedFire > 0.001f && isFiring)
			{
				speed = m_rotationSpeedFire;
			}
			else if (m_rotationSpeedThrust > 0.001f && m_unit.isThrusting)
			{
				speed = m_rotationSpeedThrust;
			}
			else
			{
				speed = m_rotationSpeed;
			}

			// Maximum rotation for the current frame
			speed *= Time.deltaTime;

			// Rotate toward the target angle
			if (m_yaw < goalAngle - speed)
			{
				// Moves at most speed times deltaTime per frame, so 60 degrees per second at 0.02
				// s is 1.2 degrees. It snaps to the goal once within one step.
				m_yaw += speed;
			}
			else if (m_yaw > goalAngle + speed)
			{
				m_yaw -= speed;
			}
			else
			{
				m_yaw = goalAngle;
			}

			// Rotate towards the target pitch
			if (m_pitch < goalPitch - speed)
			{
				m_pitch += speed;
			}
			else if (m_pitch > goalPitch + speed)
			{
				m_pitch -= speed;
			}
			else
			{
				m_pitch = goalPitch;
			}

			// Apply the changes
			transform.localRotation = Quaternion.Euler(0.0f, 0.0f, m_yaw);

			if (cannon) cannon.localRotation = Quaternion.Euler(m_pitch, 0.0f, 0.0f);
		}
		else
		{
			// Waiting to start rotating
			m_holdRotation -= Time.deltaTime;
		}
	}
}
