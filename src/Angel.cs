/*
 * Drives a steerable unit whose thrust, turning, weapons and tuning all come from an attached
 * AngelBody; each body-derived property falls back to zero or null while no body is attached.
 * OnInput stores steering, aim, throttle and fire flags. OnUpdateAlive then spends them once per
 * frame on firing, boost changes, camera placement, zoom and shake, and clears the fire flag at
 * the end. OnBodyUpdateAlive uses throttle and steer to rotate the rigidbody and add velocity
 * changes. The static EvalTarget and GetBestTarget pair collects the best-scoring enemy over a
 * round of EvalTarget calls, and each GetBestTarget ends that round.
 */
using UnityEngine;

public class Angel : BaseUnit
{
	[Tooltip("How strongly force the body to zero the Y position.")]
	public float		m_levelSpring = 10.0f;
	public GameObject 	m_onDeath;
	public Transform	m_camTarget;
	public float		m_viewSize		= 100.0f;
	public float		m_viewSizeMax	= 100.0f;
	public float		m_viewSizeFocus	= 100.0f;
	public string		m_camShakeOnBurn = string.Empty;
	public string		m_camShakeOnFire = string.Empty;

	private bool		m_zoomed = false;
	/// <summary>
	/// Throttle state: 1 means nominal thrust and 2 means burning. It starts at 0, and this class
	/// sets it back to 1 at the lowest once thrust input has arrived.
	/// </summary>
	private int			m_throttle = 0;
	private int			m_throttleLast = 0;
	private bool 		m_fire = false;
	private bool		m_fireLast = false;
	private bool		m_trigger = false;
	private float		m_angVel = 0f;
	private float		m_steer = 0f;
	private float 		m_fireDelay = 0f;
	/// <summary>
	/// Absolute Time.time at which invulnerability ends, so no per-frame countdown is needed.
	/// </summary>
	private float		m_invulnerableTime = 0f;
	private Vector3		m_aimPosLocal = Vector3.zero;
	private Vector3		m_aimDirLocal = Vector3.zero;
	/// <summary>
	/// Velocity saved at the last physics step that applied throttle forces; ram damage reads it
	/// instead of the current velocity.
	/// </summary>
	private Vector3		m_lastVelocity = Vector3.zero;
	private IDamageable	m_targetLock = null;
	private AngelBody	m_currentBody = null;

	override public bool	isInvulnerable	{ get { return m_invulnerableTime > Time.time; }}
	override public int		upgraded 		{ get { return m_currentBody ? m_currentBody.m_upgraded : 0; }}
	override public Vector3	forward			{ get { var t = m_currentBody ? m_currentBody.m_transOverride : null; return t ? t.forward : transform.forward; }}
	override public bool	isThrusting		{ get { return m_throttle > 1; }}
	override public bool	isFiring		{ get { return m_currentBody ? m_currentBody.isFiring : false; }}
	override public Vector3 aimPos			{ get { return transform.TransformPoint(m_aimPosLocal); }}
	override public Vector3 aimDir			{ get { return transform.TransformDirection(m_aimDirLocal); }}
	override public Weapon	weapon			{ get { return m_currentBody ? m_currentBody.m_weapon : null; }}
	override public IDamageable critical	{ get { return m_currentBody ? m_currentBody.m_critical : null; }}

	override public IDamageable targetLock
	{
		get { return m_targetLock; }
		set { m_targetLock = value; }
	}

	public bool		isRepairing	{ get { return m_currentBody ? m_currentBody.isRepairing : false; }}

	public float invulnerable
	{
		get { return m_invulnerableTime - Time.time; }
		// The setter only extends invulnerability, never shortens it. With 0.5 s left, setting 1
		// gives now+1, while setting 0.2 keeps now+0.5. The getter goes negative once the time has
		// expired.
		set
		{
			float now = Time.time;
			m_invulnerableTime = now + Mathf.Max(value, m_invulnerableTime - now);
		}
	}

	private float lift
	{
		get { return m_currentBody ? m_currentBody.m_lift : 0f; }
	}
	
	private float rollAngle
	{
		get { return m_currentBody ? m_currentBody.m_rollAngle : 0f; }
	}

	private float rollAngleOnBurn
	{
		get { return m_currentBody ? m_currentBody.m_rollAngleOnBurn : 0f; }
	}

	private float thrustNominal
	{
		get { return m_currentBody ? m_currentBody.thrustNominal : 0f; }
	}

	private float thrustOnBurn
	{
		get { return m_currentBody ? m_currentBody.thrustOnBurn : 0f; }
	}

	private float rotationSpeed
	{
		get { return m_currentBody ? m_currentBody.rotation : 0f; }
	}

	private float rotationSpeedOnBurn
	{
		get { return m_currentBody ? m_currentBody.rotationOnBurn : 0f; }
	}

	void OnCollisionEnter (Collision collision)
	{
		float ramSpeed = m_currentBody ? (m_currentBody.m_ramSpeed) : 0f;
		// Ramming is off for bodies without a ram speed, which also guards the division below.
		if (ramSpeed < 0.001f) return;
		ContactPoint contact = collision.contacts[0];
		var normal = contact.normal;
		var velocity = m_lastVelocity;
		// vdot is the closing speed along the contact normal. Damage scales linearly above the
		// threshold: with ramSpeed 5 and vdot 10, the target takes 2× m_ramDamage.
		var vdot = -Vector3.Dot(normal, velocity);
		if (vdot > ramSpeed)
		{
			var id = collision.collider.GetComponentInParent<IDamageable>();
			if (id != null && id.GetFactionID() != m_factionID)
				id.OnDamage(this, m_currentBody.m_ramDamage * (vdot / ramSpeed), 1);
		}
	}

	/// <summary>
	/// These statics are shared by every Angel and collect the best target between GetBestTarget
	/// calls.
	/// </summary>
	static float s_maxDistSq = 0;
	static float s_bestScore = 0;
	static IDamageable s_best = null;
	static IDamageable s_bestLast = null;

	public static IDamageable bestCritical
	{
		get { return s_bestLast; }
	}

	public static void EvalTarget (IDamageable target)
	{
		BaseUnit client = BaseUnit.client;
		// Skips targets in the client's own faction and dead targets. Nothing is scored while
		// there is no client unit.
		if (client == null || target == null || client.m_factionID == target.GetFactionID()) return;
		if (target.IsDead()) return;

		if (InputController.mouseActive)
		{
			// In mouse mode the score is the squared-distance margin to the cursor on the
			// horizontal plane, so the target nearest the cursor wins.
			Vector3 v = target.GetCenter() - InputController.cursorPos;
			v.y = 0f;
			float dist = v.sqrMagnitude;
			if (dist < s_maxDistSq)
			{
				float score = s_maxDistSq - dist;
				if (score > s_bestScore)
				{
					s_bestScore = s_maxDistSq - dist;
					s_best = target;
				}
			}
		}
		else
		{
			Vector3 v = target.GetCenter() - client.position;
			v.y = 0f;
			float dist = v.sqrMagnitude;
			if (dist < s_maxDistSq)
			{
				// The vector is normalised only when its length is non-zero, so a target at the
				// client's position keeps a zero facing term.
				if (dist > 0.001f) v /= Mathf.Sqrt(dist);
				float dot = Vector3.Dot(v, client.aimDir);
				// The facing term is 0 until the dot product exceeds 0.9 and reaches 1 at 1.0; the
				// nearness term adds up to 1. For example, dot 0.95 at a quarter of the maximum
				// squared distance scores 0.5 + 0.75 = 1.25.
				float score = Mathf.Clamp01((dot - 0.9f) * 10) + (1f - (dist / s_maxDistSq));
				if (score > s_bestScore)
				{
					s_bestScore = score;
					s_best = target;
				}
			}
		}
	}

	/// <summary>
	/// Returns the winner of the round that is ending and sets the range for the next round.
	/// s_maxDistSq starts at 0, so no target can qualify before the first call.
	/// </summary>
	public static IDamageable GetBestTarget (float maxDist)
	{
		var best = s_best;
		s_maxDistSq = maxDist * maxDist;
		s_bestScore = 0f;
		// The winner stays readable through bestCritical until the next round ends.
		s_bestLast = s_best;
		s_best = null;
		return best;
	}

	override public void OnInput (Vector3 aimAt, Vector3 moveAt, bool thrust, bool fire)
	{
		// A near-zero vector means that input is absent.
		bool hasAimAt = aimAt.sqrMagnitude > 0.001f;
		bool hasMoveAt = moveAt.sqrMagnitude > 0.001f;

		Vector3 localMoveAt;

		// Without a current body the move falls back to the aim, as with no override.
		if (m_currentBody && m_currentBody.m_transOverride)
			localMoveAt = transform.InverseTransformDirection(moveAt);
		else localMoveAt = hasMoveAt ? transform.InverseTransformDirection(moveAt) : (hasAimAt ? transform.InverseTransformVector(aimAt - position) : Vector3.zero);

		float magnitude = localMoveAt.magnitude;

		if (magnitude > 0.001f)
		{
			localMoveAt /= magnitude;
			// Atan2 divided by π maps the heading error to -1..1 half-turns. Beyond 45° (|angle| >
			// 0.25, so angle² > 0.0625) the steer goes fully to one side; below that it is
			// proportional. For example, 30° gives 0.167, which angularDrag 4 turns into a steer
			// of 0.67.
			float angle = Mathf.Atan2(localMoveAt.x, localMoveAt.z) / Mathf.PI;
			m_steer = Mathf.Clamp(angle * angle > 0.0625f ? Mathf.Sign(angle) : (angle * angularDrag), -1f, 1f);
		}
		else m_steer = 0f;

		if (hasAimAt)
		{
			m_aimPosLocal = transform.InverseTransformPoint(aimAt);
			m_aimDirLocal = m_aimPosLocal.normalized;
		}
		else if (hasMoveAt)
		{
			// With only a move direction, the aim point is placed 100 units along it.
			m_aimPosLocal = transform.InverseTransformDirection(moveAt) * 100f;
			m_aimDirLocal = m_aimPosLocal.normalized;
		}
		else
		{
			m_aimPosLocal = new Vector3(0f, 0f, 100f);
			m_aimDirLocal = Vector3.forward;
		}

		if (thrust)
		{
			// Burning is only selected when the body's engines give burn thrust; otherwise thrust
			// input means nominal thrust.
			if (m_currentBody && m_currentBody.thrustOnBurn > 0.001f) m_throttle = 2;
			else m_throttle = 1;
		}
		else if (m_throttle > 0) m_throttle = 1;

		// The fire flag only latches here. OnUpdateAlive clears it each frame, so fire input must
		// arrive every frame for continuous fire.
		if (fire) m_trigger = m_fire = true;
	}

	override public void OnUpdateAlive ()
	{
		base.OnUpdateAlive();

		if (m_currentBody)
		{
			m_currentBody.OnUpdateAlive();

			// Additional burning when forced
			if (m_throttle > 0 && m_currentBody.m_forceBurn > 0.001f)
			{
				m_throttle = 2;
				m_currentBody.m_forceBurn -= Time.deltaTime;
			}

			// Periodic counter on firing to give it a "it's firing" notion instead of continuous spray
			if (m_fireDelay > 0.001f)
			{
				if (!m_fire)
				{
					if (m_currentBody.Fire(true)) m_fireDelay = 0f;
					m_trigger = false;
				}
				m_fireDelay -= Time.deltaTime;
			}

			// Continuous fire while the body is available
			if (m_fire && m_trigger && m_fireDelay < 0.001f)
				m_currentBody.Fire(false);

			// Boosting
			if (m_throttle > 1 && m_throttleLast < 2)
			{
				m_currentBody.ActivateBoost(true);
			}
			else if (m_throttle < 2 && m_throttleLast >= 2)
			{
				m_currentBody.ActivateBoost(false);
			}

			// Focus the camera on the angel
			if (m_camTarget)
			{
				float camFwd	= m_currentBody.m_camForward;
				Vector3 vel		= velocity;
				vel.y = 0f;
				Vector3 anchor	= position;
				Vector3 pos		= InputController.cursorPos - anchor;
				
				pos.y = 0f;

				float dist = pos.magnitude;
				if (dist > 0.001f)
				{
					pos /= dist;
					// The cursor offset is clamped to 1.25× camForward. For example, camForward 20
					// with the cursor 40 away gives 25. A quarter of the horizontal velocity is
					// then added as lead.
					dist = Mathf.Min(dist, camFwd * 1.25f);
				}

				Vector3 posAim	= anchor + pos * dist + vel * 0.25f;
				// The forward look point moves out to 1.6× camForward while thrusting.
				Vector3 posFwd	= transform.TransformPoint(0f, 0f, (isThrusting ? 1.6f : 1.0f) * camFwd) + vel * 0.25f;

				// Camera mode 0 follows the forward point and 1 follows the cursor point; any
				// other value sits 60% of the way toward the cursor point.
				switch (InputController.camTarget)
				{
					case 0: m_camTarget.transform.position = posFwd; break;
					case 1: m_camTarget.transform.position = posAim; break;
					default: m_camTarget.transform.position = Vector3.Lerp(posFwd, posAim, 0.6f); break;
				}
			}

			bool newThrust	= isThrusting;
			bool newFiring	= isFiring;

			// Zoom priority: explicit max zoom, then the focus view while invulnerable or
			// repairing, then max while firing, else the normal view size.
			if (InputController.zoom == 1)
			{
				CamController.Zoom(m_viewSizeMax);
			}
			else  if (isInvulnerable || isRepairing) // Zoomed in to show possible damage
			{
				CamController.Zoom(m_viewSizeFocus);
			}
			else if (isFiring)
			{
				CamController.Zoom(m_viewSizeMax);
			}
			else
			{
				CamController.Zoom(m_viewSize);
			}

			// Camera shake
			if (newThrust)
			{
				CamController.Shake(m_camShakeOnBurn);
			}
			else if (newFiring)
			{
				CamController.Shake(m_camShakeOnFire);
			}
		}
		
		// These flags are updated even without a body, so a body attached later does not see a
		// stale fire flag or stale throttle transition.
		m_fireLast = m_fire;
		m_fire = false;
		m_throttleLast = m_throttle;
	}

	override public void OnBodyUpdateAlive()
	{
		base.OnBodyUpdateAlive();

		// No turning or forces are applied until thrust input has raised the throttle at least
		// once.
		if (m_throttle < 1) return;

		float rotation		= (m_throttle > 1) ? rotationSpeedOnBurn : rotationSpeed;
		Vector3 vel			= velocity;
		Transform trans		= transform;
		m_lastVelocity		= vel;

		var fwd = trans.forward;
		fwd.y = 0f;
		fwd.Normalize();
		// The target orientation keeps the current yaw with zero pitch and banks against the
		// steer. For example, steer 1 with a 60° roll angle gives -60° on Z. There is no bank when
		// the rotation speed is zero.
		var angles = Quaternion.Euler(0f, Mathf.Atan2(fwd.x, fwd.z) * Mathf.Rad2Deg,
			(rotation > 0.001f) ? (m_steer * -((m_throttle > 1) ? rollAngleOnBurn : rollAngle)) : 0f);
		// The rotation eases toward that level, banked pose at a rate of angularDrag per second.
		var rot = Quaternion.Slerp(trans.rotation, angles, m_body.angularDrag * Time.deltaTime);

		// Steer builds angular velocity (degrees per second) that decays by angularDrag each step.
		// It is applied as a world-Y yaw in front of the levelled rotation.
		m_angVel += m_steer * rotation * Time.deltaTime;

		if (m_angVel * m_angVel > 0.001f)
		{
			rot = Quaternion.Euler(0f, m_angVel * Time.deltaTime, 0f) * rot;
		}

		m_angVel -= m_angVel * m_body.angularDrag * Time.deltaTime;

		m_body.MoveRotation(rot);

		Vector3 finalForce				= Vector3.zero;
		float lift						= this.lift;
		// Lift pushes against the velocity component along the local up axis, which turns banked
		// motion into turning.
		if (lift > 0.001f)	finalForce	+= trans.up * ((Quaternion.Inverse(trans.rotation) * vel).y * -lift * Time.deltaTime);
		float thrustPower				= (m_throttle > 1) ? thrustOnBurn : thrustNominal;
		if (thrustPower > 0.001f)			finalForce	+= trans.forward * (thrustPower * Time.deltaTime);

		if (m_levelSpring > 0.001f)
		{
			float y	 = trans.position.y;
			// The level spring replaces any vertical component from lift and thrust with a damped
			// pull to y = 0. For example, y 2, vertical speed 0, spring 10 and dt 0.02 give -0.4.
			finalForce.y = -y * m_levelSpring * Time.deltaTime - vel.y * m_levelSpring * Time.deltaTime;
		}

		if (finalForce.sqrMagnitude > 0.001f)
			m_body.AddForce(finalForce, ForceMode.VelocityChange);
	}

	override public void OnWreck (int points, BaseUnit shooter, int damageType)
	{
		base.OnWreck(points, shooter, damageType);
		// A unit that survives being wrecked gets at least one second of invulnerability.
		if (isAlive) invulnerable = 1f;
	}

	override public void OnDeath(BaseUnit killer)
	{
		base.OnDeath(killer);

		if (m_body)
		{
			// The wreck falls under gravity and tumbles, with torque taken from its sideways and
			// forward speed at death.
			m_body.useGravity	= true;
			m_body.drag			= 0f;
			m_body.angularDrag	= 0.05f;
			var localVel		= transform.InverseTransformVector(velocity);
			m_body.AddRelativeTorque(0f, localVel.x * -0.01f, localVel.z * 0.01f, ForceMode.VelocityChange);
		}

		if (m_currentBody) m_currentBody.OnDeath();
		if (m_onDeath) m_onDeath.SetActive(true);
	}

	override public void OnScore (int scored, int scoredRaw)
	{
		if (m_currentBody) m_currentBody.OnScore(scored, scoredRaw);
	}

	/// <summary>
	/// Called from AngelBody.OnEnable. A body with the same positive ID is refused and hidden.
	/// Otherwise the old body is destroyed if it was a clone or hidden if it is another object. The
	/// new body, or a clone of it when m_instantiate is set, is parented and its physics tuning
	/// copied. A null argument detaches the current body.
	/// </summary>
	public void BodyEnabled (AngelBody body)
	{
		if (body && !body.ReplaceBody(m_currentBody))
		{
			body.gameObject.SetActive(false);
			return;
		}

		if (m_currentBody)
		{
			if (m_currentBody.m_instantiate)
			{
				Destroy(m_currentBody.gameObject);
			}
			else if (m_currentBody != body)
			{
				m_currentBody.gameObject.SetActive(false);
			}
		}

		if (m_currentBody = ((body && body.m_instantiate) ? Instantiate(body, position, rotation) as AngelBody : body))
		{
			m_currentBody.transform.SetParent(transform, true);
			m_currentBody.m_angel = this;
			m_hull = m_currentBody.m_hull;

			if (m_body)
			{
				m_body.mass			= m_currentBody.m_mass > 0.001f ? m_currentBody.m_mass : 1f;
				m_body.drag			= m_currentBody.m_drag;
				m_body.angularDrag	= m_currentBody.m_angularDrag;
			}

			PlaySound(m_currentBody.m_activateSound, 1f);
		}

		if (body)
		{
			if (body.m_instantiate)
			{
				// After cloning, the template is hidden so only the clone stays active.
				body.gameObject.SetActive(false);
			}

			int scoreRequiredForUpgrade = body.m_scoreLeftToUpgrade + body.m_scoreLeftToUpgradeNext;

			// The upgrade counters shift on the body passed in, which is the template when
			// cloning. The branch runs when m_scoreLeftToUpgradeNext is positive. For example,
			// 10/20 becomes 20/30 and m_upgraded rises by one.
			if (scoreRequiredForUpgrade > body.m_scoreLeftToUpgrade)
			{
				body.m_upgraded++;
				body.m_scoreLeftToUpgrade = body.m_scoreLeftToUpgradeNext;
				body.m_scoreLeftToUpgradeNext = scoreRequiredForUpgrade;
			}
		}
	}
}
