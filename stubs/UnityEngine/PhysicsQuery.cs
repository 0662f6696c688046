// Stand-in for Unity's engine (part PHYSICS): the physics step, ray and sphere casts, rays, planes and bounds, written from the game's calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct RaycastHit
	{
		public Collider collider { get; internal set; }
		public Rigidbody rigidbody { get; internal set; }
		public Vector3 point { get; internal set; }
		public Vector3 normal { get; internal set; }
		public float distance { get; internal set; }
	}

	public struct Ray
	{
		Vector3 m_origin, m_direction;
		public Ray(Vector3 origin, Vector3 direction) { m_origin = origin; m_direction = direction.normalized; }
		public Vector3 origin { get { return m_origin; } }
		public Vector3 direction { get { return m_direction; } }
		public Vector3 GetPoint(float distance) { return m_origin + m_direction * distance; }
	}

	public struct Plane
	{
		Vector3 m_normal;
		float m_distance;
		public Plane(Vector3 inNormal, Vector3 inPoint) { m_normal = inNormal.normalized; m_distance = -Vector3.Dot(m_normal, inPoint); }
		public Vector3 normal { get { return m_normal; } }
		public float distance { get { return m_distance; } }
		public float GetDistanceToPoint(Vector3 point) { return Vector3.Dot(m_normal, point) + m_distance; }

		// Distance along the ray to the plane; false when parallel or behind the origin.
		public bool Raycast(Ray ray, out float enter)
		{
			float vdot = Vector3.Dot(ray.direction, m_normal);
			float ndot = -Vector3.Dot(ray.origin, m_normal) - m_distance;
			if (Math.Abs(vdot) < 1e-7f) { enter = 0f; return false; }
			enter = ndot / vdot;
			return enter > 0f;
		}
	}

	public struct Bounds
	{
		public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }
		public Vector3 center { get; set; }
		public Vector3 size { get; set; }
		public Vector3 extents { get { return size * 0.5f; } set { size = value * 2f; } }
		public Vector3 min { get { return center - extents; } }
		public Vector3 max { get { return center + extents; } }
		public bool Intersects(Bounds b)
		{
			Vector3 a0 = min, a1 = max, b0 = b.min, b1 = b.max;
			return a0.x <= b1.x && a1.x >= b0.x && a0.y <= b1.y && a1.y >= b0.y && a0.z <= b1.z && a1.z >= b0.z;
		}
	}

	public static class Physics
	{
		public const int DefaultRaycastLayers = ~(1 << 2);
		const float Skin = 1e-3f; // a cast starting on (within this of) or inside a box does not hit it

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			return Cast(origin, direction, 0f, out hitInfo, maxDistance, layerMask);
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			return Cast(ray.origin, ray.direction, 0f, out hitInfo, maxDistance, layerMask);
		}

		public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			return Cast(origin, direction, Math.Max(radius, 0f), out hitInfo, maxDistance, layerMask);
		}

		// Nearest enabled collider on a masked layer along the ray; boxes are grown by the radius for sphere casts.
		static bool Cast(Vector3 origin, Vector3 direction, float radius, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = default;
			if (direction.sqrMagnitude < 1e-12f) return false;
			var dir = direction.normalized;
			float best = maxDistance;
			bool found = false;
			foreach (var col in Object.FindObjectsOfType<Collider>())
			{
				if (!col.enabled || (layerMask & (1 << col.gameObject.layer)) == 0) continue;
				col.Box(out var c, out var half, out var rot);
				var inv = Quaternion.Inverse(rot);
				Vector3 o = inv * (origin - c), d = inv * dir;
				var grown = half + new Vector3(radius, radius, radius);
				if (!Slab(o, d, grown, out float t, out Vector3 n) || t > best) continue;
				best = t;
				found = true;
				var local = o + d * t;
				if (radius > 0f) // contact on the box nearest the sphere's centre
					local = new Vector3(Clamp(local.x, half.x), Clamp(local.y, half.y), Clamp(local.z, half.z));
				hitInfo = new RaycastHit { collider = col, rigidbody = col.attachedRigidbody, point = c + rot * local, normal = rot * n, distance = t };
			}
			return found;
		}

		static float Clamp(float v, float h) { return v < -h ? -h : v > h ? h : v; }

		// Entry distance of a ray into a box centred at the origin; no hit when it starts inside or on it.
		static bool Slab(Vector3 o, Vector3 d, Vector3 h, out float tEnter, out Vector3 normal)
		{
			tEnter = float.NegativeInfinity;
			float tExit = float.PositiveInfinity;
			normal = Vector3.zero;
			for (int i = 0; i < 3; i++)
			{
				float oi = i == 0 ? o.x : i == 1 ? o.y : o.z, di = i == 0 ? d.x : i == 1 ? d.y : d.z, hi = i == 0 ? h.x : i == 1 ? h.y : h.z;
				if (Math.Abs(di) < 1e-9f)
				{
					if (oi < -hi || oi > hi) return false;
					continue;
				}
				float t1 = (-hi - oi) / di, t2 = (hi - oi) / di;
				float sign = -1f;
				if (t1 > t2) { (t1, t2) = (t2, t1); sign = 1f; }
				if (t1 > tEnter)
				{
					tEnter = t1;
					normal = new Vector3(i == 0 ? sign : 0f, i == 1 ? sign : 0f, i == 2 ? sign : 0f);
				}
				tExit = Math.Min(tExit, t2);
			}
			return tEnter <= tExit && tEnter > Skin;
		}

		internal static Vector3 Abs(Vector3 v) { return new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z)); }

		// Axis-aligned box around a rotated box.
		internal static Bounds Aabb(Vector3 center, Vector3 half, Quaternion rot)
		{
			var e = Abs(rot * new Vector3(half.x, 0f, 0f)) + Abs(rot * new Vector3(0f, half.y, 0f)) + Abs(rot * new Vector3(0f, 0f, half.z));
			return new Bounds(center, e * 2f);
		}

		// Overlapping pairs of the last step, by collider ids (lower first), with whether the pair is a trigger.
		static Dictionary<(long, long), bool> s_pairs = new Dictionary<(long, long), bool>();
		static long s_nextId;

		// One fixed step: moves every body, then sends enter messages for new overlaps and exits for parted triggers.
		internal static void Simulate(float dt)
		{
			foreach (var body in Object.FindObjectsOfType<Rigidbody>())
				body.Step(dt);

			var all = Object.FindObjectsOfType<Collider>();
			var cols = new List<Collider>();
			var bodies = new List<Rigidbody>();
			var boxes = new List<Bounds>();
			var live = new Dictionary<long, Collider>();
			foreach (var col in all)
			{
				if (!col.enabled) continue;
				if (col.m_id == 0) col.m_id = ++s_nextId;
				cols.Add(col);
				bodies.Add(col.attachedRigidbody);
				boxes.Add(col.bounds);
				live[col.m_id] = col;
			}

			var now = new Dictionary<(long, long), bool>();
			var sends = new List<Action>();
			for (int i = 0; i < cols.Count; i++)
				for (int j = i + 1; j < cols.Count; j++)
				{
					Rigidbody ra = bodies[i], rb = bodies[j];
					if ((ra == null && rb == null) || ReferenceEquals(ra, rb) || !boxes[i].Intersects(boxes[j])) continue;
					Collider a = cols[i], b = cols[j];
					bool trigger = a.isTrigger || b.isTrigger;
					var key = a.m_id < b.m_id ? (a.m_id, b.m_id) : (b.m_id, a.m_id);
					now[key] = trigger;
					if (s_pairs.ContainsKey(key)) continue;
					if (trigger)
					{
						sends.Add(() => Send(a, "OnTriggerEnter", b));
						sends.Add(() => Send(b, "OnTriggerEnter", a));
					}
					else
					{
						var ca = Hit(a, ra, boxes[i], b, rb, boxes[j]);
						var cb = Hit(b, rb, boxes[j], a, ra, boxes[i]);
						sends.Add(() => Send(a, "OnCollisionEnter", ca));
						sends.Add(() => Send(b, "OnCollisionEnter", cb));
					}
				}
			foreach (var old in s_pairs)
				if (old.Value && !now.ContainsKey(old.Key) && live.TryGetValue(old.Key.Item1, out var a) && live.TryGetValue(old.Key.Item2, out var b))
				{
					sends.Add(() => Send(a, "OnTriggerExit", b));
					sends.Add(() => Send(b, "OnTriggerExit", a));
				}
			s_pairs = now;
			foreach (var send in sends)
				send();
		}

		// The collision as the receiver sees it: the other collider, its body, and a contact whose normal points toward the receiver.
		static Collision Hit(Collider self, Rigidbody selfBody, Bounds selfBox, Collider other, Rigidbody otherBody, Bounds otherBox)
		{
			Vector3 lo = Max(selfBox.min, otherBox.min), hi = Min(selfBox.max, otherBox.max);
			Vector3 pen = hi - lo, dc = selfBox.center - otherBox.center;
			Vector3 n;
			if (pen.x <= pen.y && pen.x <= pen.z) n = new Vector3(dc.x < 0f ? -1f : 1f, 0f, 0f);
			else if (pen.y <= pen.z) n = new Vector3(0f, dc.y < 0f ? -1f : 1f, 0f);
			else n = new Vector3(0f, 0f, dc.z < 0f ? -1f : 1f);
			Vector3 vs = selfBody != null ? selfBody.velocity : Vector3.zero, vo = otherBody != null ? otherBody.velocity : Vector3.zero;
			return new Collision
			{
				collider = other, rigidbody = otherBody, relativeVelocity = vs - vo,
				contacts = new[] { new ContactPoint { point = (lo + hi) * 0.5f, normal = n } }
			};
		}

		static Vector3 Max(Vector3 a, Vector3 b) { return new Vector3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z)); }
		static Vector3 Min(Vector3 a, Vector3 b) { return new Vector3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z)); }

		// To the collider's GameObject and, when it differs, to its body's GameObject; skipped once destroyed.
		static void Send(Collider to, string message, object arg)
		{
			if (to == null) return;
			var go = to.gameObject;
			StandIn.Message(go, message, arg);
			var body = to.attachedRigidbody;
			if (body != null && body.gameObject != go && go != null)
				StandIn.Message(body.gameObject, message, arg);
		}
	}
}
