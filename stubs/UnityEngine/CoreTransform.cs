// Stand-in for Unity's engine (part CORE): Transform, written from the game's calls.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Transform keeps its parent, children, local position, rotation and scale; the world values
	/// are rebuilt from the parent chain.
	/// </summary>
	public class Transform : Component
	{
		internal Transform m_parent;
		internal readonly List<Transform> m_children = new List<Transform>();
		internal Vector3 m_localPosition;
		internal Quaternion m_localRotation = Quaternion.identity;
		internal Vector3 m_localScale = Vector3.one;

		internal Transform() { }

		public Transform parent { get { return m_parent; } set { SetParent(value, true); } }
		public Transform root { get { var t = this; while (t.m_parent != null) t = t.m_parent; return t; } }
		public int childCount => m_children.Count;
		public Transform GetChild(int index) => m_children[index];
		public void SetParent(Transform p) => SetParent(p, true);
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (IsNull(p)) p = null;
			if (p == m_parent) return;
			for (var t = p; t != null; t = t.m_parent)
				if (t == this) { Debug.LogError("Cannot make " + name + " a child of itself"); return; }
			var go = m_gameObject;
			bool was = go.activeInHierarchy;
			Vector3 wp = position, ws = lossyScale;
			Quaternion wr = rotation;
			if (m_parent != null) m_parent.m_children.Remove(this); else StandIn.s_roots.Remove(go);
			m_parent = p;
			if (p != null) p.m_children.Add(this); else StandIn.s_roots.Add(go);
			if (worldPositionStays) {
				position = wp; rotation = wr;
				m_localScale = p == null ? ws : Div(ws, p.lossyScale);
			}
			bool now = go.activeInHierarchy;
			if (!was && now) StandIn.Activate(go);
			else if (was && !now) StandIn.Deactivate(go);
		}

		static Vector3 Div(Vector3 v, Vector3 s) => new Vector3(s.x == 0f ? 0f : v.x / s.x, s.y == 0f ? 0f : v.y / s.y, s.z == 0f ? 0f : v.z / s.z);

		public Vector3 localPosition { get { return m_localPosition; } set { m_localPosition = value; } }
		public Quaternion localRotation { get { return m_localRotation; } set { m_localRotation = Quaternion.Normalize(value); } }
		public Vector3 localEulerAngles { get { return m_localRotation.eulerAngles; } set { m_localRotation = Quaternion.Euler(value); } }
		public Vector3 position {
			get { return m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition); }
			set { m_localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
		}
		public Quaternion rotation {
			get { var r = m_localRotation; for (var t = m_parent; t != null; t = t.m_parent) r = t.m_localRotation * r; return r; }
			set { m_localRotation = Quaternion.Normalize(m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value); }
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		/// <summary>
		/// Scales multiply component-wise, ignoring parent rotations. Unity derives lossyScale from
		/// the world matrix, so rotated, non-uniformly scaled parents give other values.
		/// </summary>
		public Vector3 lossyScale { get { var s = m_localScale; for (var t = m_parent; t != null; t = t.m_parent) s = Vector3.Scale(t.m_localScale, s); return s; } }
		public Vector3 forward => rotation * Vector3.forward;
		public Vector3 right => rotation * Vector3.right;
		public Vector3 up => rotation * Vector3.up;

		public Vector3 TransformPoint(Vector3 p)
		{
			for (var t = this; t != null; t = t.m_parent) p = t.m_localPosition + t.m_localRotation * Vector3.Scale(t.m_localScale, p);
			return p;
		}
		public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			if (m_parent != null) p = m_parent.InverseTransformPoint(p);
			return Div(Quaternion.Inverse(m_localRotation) * (p - m_localPosition), m_localScale);
		}
		public Vector3 InverseTransformPoint(float x, float y, float z) => InverseTransformPoint(new Vector3(x, y, z));
		public Vector3 TransformDirection(Vector3 d) => rotation * d;
		public Vector3 TransformDirection(float x, float y, float z) => rotation * new Vector3(x, y, z);
		public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
		public Vector3 InverseTransformDirection(float x, float y, float z) => Quaternion.Inverse(rotation) * new Vector3(x, y, z);
		public Vector3 TransformVector(Vector3 v)
		{
			for (var t = this; t != null; t = t.m_parent) v = t.m_localRotation * Vector3.Scale(t.m_localScale, v);
			return v;
		}
		public Vector3 TransformVector(float x, float y, float z) => TransformVector(new Vector3(x, y, z));
		public Vector3 InverseTransformVector(Vector3 v)
		{
			if (m_parent != null) v = m_parent.InverseTransformVector(v);
			return Div(Quaternion.Inverse(m_localRotation) * v, m_localScale);
		}
		public Vector3 InverseTransformVector(float x, float y, float z) => InverseTransformVector(new Vector3(x, y, z));
	}
}
