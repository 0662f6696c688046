// Stand-in for Unity's engine (part PHYSICS): rigid bodies, colliders and collision data, written from the game's calls.
using System;

namespace UnityEngine
{
	public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }

	[Flags]
	public enum RigidbodyConstraints
	{
		None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8,
		FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64,
		FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
	}

	public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }

	public sealed class Rigidbody : Component
	{
		public float mass = 1f, drag = 0f, angularDrag = 0.05f;
		public bool useGravity = true, isKinematic;
		public RigidbodyConstraints constraints;
		public RigidbodyInterpolation interpolation; // kept only, nothing is drawn
		[NonSerialized] public Vector3 velocity, angularVelocity;
		// Pending per step: acceleration (scaled by dt) and instant velocity change, linear and angular.
		[NonSerialized] Vector3 m_acc, m_dv, m_angAcc, m_dw;
		[NonSerialized] bool m_moveRot;
		[NonSerialized] Quaternion m_nextRot;

		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) { Add(force, mode, ref m_acc, ref m_dv); }
		public void AddForce(float x, float y, float z, ForceMode mode = ForceMode.Force) { AddForce(new Vector3(x, y, z), mode); }
		public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force) { AddForce(transform.rotation * force, mode); }
		public void AddRelativeForce(float x, float y, float z, ForceMode mode = ForceMode.Force) { AddRelativeForce(new Vector3(x, y, z), mode); }
		public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) { Add(torque, mode, ref m_angAcc, ref m_dw); }
		public void AddTorque(float x, float y, float z, ForceMode mode = ForceMode.Force) { AddTorque(new Vector3(x, y, z), mode); }
		public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force) { AddTorque(transform.rotation * torque, mode); }
		public void AddRelativeTorque(float x, float y, float z, ForceMode mode = ForceMode.Force) { AddRelativeTorque(new Vector3(x, y, z), mode); }

		// Linear push plus the torque of the force about the body's position (mass stands in for inertia).
		public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
		{
			AddForce(force, mode);
			AddTorque(Vector3.Cross(position - transform.position, force), mode);
		}

		public void MoveRotation(Quaternion rot) { m_moveRot = true; m_nextRot = rot; }

		void Add(Vector3 v, ForceMode mode, ref Vector3 acc, ref Vector3 dv)
		{
			float m = mass > 1e-6f ? mass : 1e-6f;
			switch (mode)
			{
				case ForceMode.Force: acc += v / m; break;
				case ForceMode.Acceleration: acc += v; break;
				case ForceMode.Impulse: dv += v / m; break;
				default: dv += v; break;
			}
		}

		// One fixed step: forces, gravity, drag, constraints, then the transform moves.
		internal void Step(float dt)
		{
			var tr = transform;
			if (!isKinematic)
			{
				velocity += m_acc * dt + m_dv;
				// Angular velocity is not clamped here. Unity caps it at maxAngularVelocity.
				angularVelocity += m_angAcc * dt + m_dw;
				if (useGravity)
					velocity += new Vector3(0f, -9.81f, 0f) * dt;
				velocity *= 1f / (1f + Math.Max(drag, 0f) * dt);
				angularVelocity *= 1f / (1f + Math.Max(angularDrag, 0f) * dt);
				var c = constraints;
				velocity = new Vector3(Has(c, RigidbodyConstraints.FreezePositionX) ? 0f : velocity.x,
					Has(c, RigidbodyConstraints.FreezePositionY) ? 0f : velocity.y, Has(c, RigidbodyConstraints.FreezePositionZ) ? 0f : velocity.z);
				angularVelocity = new Vector3(Has(c, RigidbodyConstraints.FreezeRotationX) ? 0f : angularVelocity.x,
					Has(c, RigidbodyConstraints.FreezeRotationY) ? 0f : angularVelocity.y, Has(c, RigidbodyConstraints.FreezeRotationZ) ? 0f : angularVelocity.z);
				tr.position += velocity * dt;
			}
			m_acc = m_dv = m_angAcc = m_dw = Vector3.zero;
			var rot = m_moveRot ? m_nextRot : tr.rotation;
			if (!isKinematic && angularVelocity.sqrMagnitude > 0f)
				rot = Quaternion.Normalize(Spin(angularVelocity * dt) * rot);
			if (m_moveRot || !isKinematic)
				tr.rotation = rot;
			m_moveRot = false;
		}

		static bool Has(RigidbodyConstraints c, RigidbodyConstraints f) { return (c & f) != 0; }

		// Rotation by the vector's length in radians about its direction.
		static Quaternion Spin(Vector3 w)
		{
			float a = w.magnitude;
			if (a < 1e-9f) return Quaternion.identity;
			float s = MathF.Sin(a * 0.5f) / a;
			return new Quaternion(w.x * s, w.y * s, w.z * s, MathF.Cos(a * 0.5f));
		}
	}

	public class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;
		[NonSerialized] internal long m_id;

		public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }
		public Bounds bounds { get { Box(out var c, out var h, out var r); return Physics.Aabb(c, h, r); } }

		// World box: center, half size (lossy scale applied) and rotation.
		internal virtual void Box(out Vector3 center, out Vector3 half, out Quaternion rot)
		{
			center = transform.position; half = Vector3.zero; rot = transform.rotation;
		}
	}

	public class BoxCollider : Collider
	{
		Vector3 m_center, m_size = new Vector3(1f, 1f, 1f);
		bool m_fitted;

		public Vector3 center { get { Fit(); return m_center; } set { Fit(); m_center = value; } }
		public Vector3 size { get { Fit(); return m_size; } set { Fit(); m_size = value; } }

		// On first use, a new box takes the size of the GameObject's renderer (as Unity does on AddComponent).
		void Fit()
		{
			if (m_fitted || gameObject == null) return;
			m_fitted = true;
			var r = GetComponent<Renderer>();
			if (r == null) return;
			var b = r.bounds;
			var tr = transform;
			var inv = Quaternion.Inverse(tr.rotation);
			Vector3 s = b.size, ls = Physics.Abs(tr.lossyScale);
			m_center = tr.InverseTransformPoint(b.center);
			var local = Physics.Abs(inv * new Vector3(s.x, 0f, 0f)) + Physics.Abs(inv * new Vector3(0f, s.y, 0f)) + Physics.Abs(inv * new Vector3(0f, 0f, s.z));
			m_size = new Vector3(Div(local.x, ls.x), Div(local.y, ls.y), Div(local.z, ls.z));
		}

		static float Div(float a, float b) { return b > 1e-6f ? a / b : a; }

		internal override void Box(out Vector3 c, out Vector3 half, out Quaternion rot)
		{
			var tr = transform;
			rot = tr.rotation;
			c = tr.TransformPoint(center);
			half = Physics.Abs(Vector3.Scale(size, tr.lossyScale)) * 0.5f;
		}
	}

	public struct ContactPoint
	{
		public Vector3 point { get; internal set; }
		public Vector3 normal { get; internal set; }
	}

	public class Collision
	{
		public Collider collider { get; internal set; }
		public Rigidbody rigidbody { get; internal set; }
		public GameObject gameObject { get { return collider != null ? collider.gameObject : null; } }
		public Transform transform { get { return collider != null ? collider.transform : null; } }
		public Vector3 relativeVelocity { get; internal set; }
		public ContactPoint[] contacts { get; internal set; }
	}
}
