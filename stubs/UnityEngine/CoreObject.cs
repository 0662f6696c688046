// Stand-in for Unity's engine (part CORE): Object, GameObject, Component, Behaviour, MonoBehaviour, written from the game's calls.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		internal bool m_destroyed;
		internal bool m_pendingDestroy;
		string m_name = "";

		public string name {
			get { return this is Component c && c.m_gameObject != null ? c.m_gameObject.name : m_name; }
			set { if (this is Component c && c.m_gameObject != null) c.m_gameObject.name = value; else m_name = value; }
		}

		internal static bool IsNull(Object o) => ReferenceEquals(o, null) || o.m_destroyed;
		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			return an || bn ? an && bn : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => !IsNull(o);
		public override bool Equals(object other)
		{
			if (other == null) return m_destroyed;
			return other is Object o && this == o;
		}
		public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
		public override string ToString() => name + " (" + GetType().FullName + ")";

		public static void Destroy(Object obj) => StandIn.QueueDestroy(obj);
		public static void Destroy(Object obj, float t)
		{
			if (t <= 0f) StandIn.QueueDestroy(obj);
			else StandIn.After(t, null, () => StandIn.QueueDestroy(obj));
		}
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			// The root is always the one marked, even when a child is passed; Unity warns and does
			// not apply DontDestroyOnLoad to a child object.
			if (go != null) go.transform.root.gameObject.m_dontDestroyOnLoad = true;
		}
		/// <summary>Components (or GameObjects) of type T on active GameObjects, in hierarchy order; interfaces allowed.</summary>
		public static T[] FindObjectsOfType<T>()
		{
			var list = new List<T>();
			foreach (var root in StandIn.s_roots.ToArray()) Collect(root, list);
			return list.ToArray();
		}
		static void Collect<T>(GameObject go, List<T> list)
		{
			if (!go.m_active || go.m_destroyed || go.m_dying) return;
			if (go is T g) list.Add(g);
			foreach (var c in go.m_components) if (c is T t && !c.m_destroyed) list.Add(t);
			foreach (var ch in go.transform.m_children.ToArray()) Collect(ch.gameObject, list);
		}

		public static Object Instantiate(Object original) => StandIn.Clone(original, false, default, default);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => StandIn.Clone(original, true, position, rotation);
		public static T Instantiate<T>(T original) where T : Object => (T)StandIn.Clone(original, false, default, default);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)StandIn.Clone(original, true, position, rotation);
		internal Object ShallowClone() { var o = (Object)MemberwiseClone(); o.m_destroyed = o.m_pendingDestroy = false; return o; }
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component>();
		internal readonly Transform m_transform;
		internal bool m_active = true, m_dying, m_dontDestroyOnLoad;

		/// <summary>
		/// Any string is taken as a tag in this stub; Unity throws when the tag is not defined in
		/// the tag manager.
		/// </summary>
		public string tag = "Untagged";
		public int layer;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, true) { }
		internal GameObject(string name, bool register)
		{
			this.name = name;
			m_transform = new Transform();
			m_transform.m_gameObject = this;
			m_components.Add(m_transform);
			if (register) StandIn.s_roots.Add(this);
		}

		public Transform transform => m_transform;
		public GameObject gameObject => this;
		public bool activeSelf => m_active;
		public bool activeInHierarchy {
			get {
				for (var t = m_transform; t != null; t = t.m_parent) {
					var g = t.m_gameObject;
					if (!g.m_active || g.m_destroyed || g.m_dying) return false;
				}
				return true;
			}
		}
		public void SetActive(bool value)
		{
			if (m_active == value || m_destroyed) return;
			bool was = activeInHierarchy;
			m_active = value;
			bool now = activeInHierarchy;
			if (!was && now) StandIn.Activate(this);
			else if (was && !now) StandIn.Deactivate(this);
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type type)
		{
			if (type == typeof(Transform) || m_destroyed) return null;
			if (type.IsDefined(typeof(DisallowMultipleComponent), true) && GetComponent(type) != null) {
				Debug.LogWarning("Can't add component '" + type.Name + "' to " + name + " because such a component is already added");
				return null;
			}
			var c = (Component)Activator.CreateInstance(type, true);
			c.m_gameObject = this;
			m_components.Add(c);
			if (c is MonoBehaviour mb && activeInHierarchy) StandIn.Wake(mb);
			return c;
		}

		public Component GetComponent(Type type)
		{
			foreach (var c in m_components) if (!c.m_destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}
		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
		public T[] GetComponents<T>()
		{
			var l = new List<T>();
			foreach (var c in m_components) if (!c.m_destroyed && c is T t) l.Add(t);
			return l.ToArray();
		}
		public T GetComponentInParent<T>()
		{
			for (var t = m_transform; t != null; t = t.m_parent) {
				var c = t.m_gameObject.GetComponent(typeof(T));
				if (c != null) return (T)(object)c;
			}
			return default;
		}
		public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
		public T GetComponentInChildren<T>(bool includeInactive)
		{
			var c = GetComponent(typeof(T));
			if (c != null) return (T)(object)c;
			foreach (var ch in m_transform.m_children) {
				if (!includeInactive && !ch.m_gameObject.activeInHierarchy) continue;
				var r = ch.m_gameObject.GetComponentInChildren<T>(includeInactive);
				if (r != null) return r;
			}
			return default;
		}
		public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			var l = new List<T>();
			CollectChildren(this, l, includeInactive, true);
			return l.ToArray();
		}
		static void CollectChildren<T>(GameObject g, List<T> l, bool inactive, bool self)
		{
			if (!self && !inactive && !g.activeInHierarchy) return;
			foreach (var c in g.m_components) if (!c.m_destroyed && c is T t) l.Add(t);
			foreach (var ch in g.m_transform.m_children) CollectChildren(ch.m_gameObject, l, inactive, false);
		}
	}

	public class Component : Object
	{
		internal GameObject m_gameObject;
		public GameObject gameObject => m_gameObject;
		public Transform transform => m_gameObject?.m_transform;
		public string tag { get { return m_gameObject.tag; } set { m_gameObject.tag = value; } }
		public Component GetComponent(Type type) => m_gameObject.GetComponent(type);
		public T GetComponent<T>() => m_gameObject.GetComponent<T>();
		public T[] GetComponents<T>() => m_gameObject.GetComponents<T>();
		public T GetComponentInParent<T>() => m_gameObject.GetComponentInParent<T>();
		public T GetComponentInChildren<T>() => m_gameObject.GetComponentInChildren<T>(false);
		public T GetComponentInChildren<T>(bool includeInactive) => m_gameObject.GetComponentInChildren<T>(includeInactive);
		public T[] GetComponentsInChildren<T>() => m_gameObject.GetComponentsInChildren<T>(false);
		public T[] GetComponentsInChildren<T>(bool includeInactive) => m_gameObject.GetComponentsInChildren<T>(includeInactive);
	}

	public class Behaviour : Component
	{
		internal bool m_enabled = true;
		public bool enabled {
			get { return m_enabled; }
			set {
				if (m_enabled == value) return;
				m_enabled = value;
				if (this is MonoBehaviour mb && mb.m_awoken && !m_destroyed && m_gameObject.activeInHierarchy) {
					if (value && !mb.m_live) { mb.m_live = true; StandIn.Call(mb, "OnEnable"); }
					else if (!value && mb.m_live) { mb.m_live = false; StandIn.Call(mb, "OnDisable"); }
				}
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool m_awoken, m_started, m_live;

		public void Invoke(string methodName, float time) => StandIn.AddInvoke(this, methodName, time);
		public void CancelInvoke() => StandIn.s_timers.RemoveAll(t => t.owner == (object)this && t.name != null);
		public void CancelInvoke(string methodName) => StandIn.s_timers.RemoveAll(t => t.owner == (object)this && t.name == methodName);
		public bool IsInvoking(string methodName) => !m_destroyed && StandIn.s_timers.Exists(t => t.owner == (object)this && t.name == methodName);
		public Coroutine StartCoroutine(IEnumerator routine) => StandIn.StartCoroutine(this, routine);
	}

	/// <summary>Handle of a running coroutine.</summary>
	public sealed class Coroutine
	{
		internal Coroutine() { }
	}
}
