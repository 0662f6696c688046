// Stand-in for Unity's engine (part CORE): the frame driver StandIn, Time and Application, written from the game's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>Drives the stand-in engine: scenes, frames, messages, timers, coroutines, destroys.</summary>
	public static class StandIn
	{
		internal sealed class Timer { public object owner; public string name; public Action action; public double due; public long seq; }
		internal sealed class Co { public MonoBehaviour owner; public Stack<IEnumerator> stack = new Stack<IEnumerator>(); public bool done; }

		internal static readonly List<GameObject> s_roots = new List<GameObject>();
		internal static readonly List<Timer> s_timers = new List<Timer>();
		static readonly List<Co> s_coroutines = new List<Co>();
		static readonly List<Object> s_destroyQueue = new List<Object>();
		static readonly List<Action> s_scenes = new List<Action>();
		static long s_seq;
		internal static int s_pendingLevel = -1, s_loadedLevel;

		/// <summary>Set by Application.Quit after the OnApplicationQuit messages.</summary>
		public static bool quit;

		/// <summary>Registers a scene builder; level index = registration order.</summary>
		public static void RegisterScene(Action build) => s_scenes.Add(build);
		internal static int sceneCount => s_scenes.Count;

		/// <summary>Destroys everything, clears scenes, timers and coroutines, and sets the clocks back to 0.</summary>
		public static void Reset()
		{
			foreach (var go in s_roots.ToArray()) DestroyNow(go);
			ProcessDestroys();
			s_roots.Clear(); s_timers.Clear(); s_coroutines.Clear(); s_destroyQueue.Clear(); s_scenes.Clear();
			s_pendingLevel = -1; s_loadedLevel = 0; quit = false;
			Time.Reset();
			PlayerPrefs.s_loadedFrom = null;
			Input.Reset();
		}

		/// <summary>Steps one frame of `unscaledDelta` real seconds.</summary>
		public static void Frame(float unscaledDelta)
		{
			Input.NextFrame();
			Time.s_unscaledDeltaTime = unscaledDelta;
			Time.s_unscaledTime += unscaledDelta;
			double scaled = unscaledDelta * (double)Time.timeScale;
			double target = Time.s_time + scaled;
			Time.s_time = target;
			Time.s_deltaTime = scaled;

			foreach (var mb in Live()) if (!mb.m_started && mb.m_live && !mb.m_destroyed) { mb.m_started = true; Call(mb, "Start"); }

			double fdt = Time.fixedDeltaTime;
			if (fdt > 0) {
				// Every fixed step that has fallen due runs, however long the frame; Unity caps
				// this catch-up through Time.maximumDeltaTime.
				while (Time.s_fixedTime + fdt <= target + 1e-7) {
					Time.s_fixedTime += fdt;
					Time.s_time = Time.s_fixedTime;
					Time.s_deltaTime = fdt;
					foreach (var mb in Live()) if (mb.m_started && mb.m_live && !mb.m_destroyed) Call(mb, "FixedUpdate");
					Physics.Simulate((float)fdt);
				}
			}
			Time.s_time = target;
			Time.s_deltaTime = scaled;

			foreach (var mb in Live()) {
				if (!mb.m_live || mb.m_destroyed) continue;
				if (!mb.m_started) { mb.m_started = true; Call(mb, "Start"); if (!mb.m_live || mb.m_destroyed) continue; }
				Call(mb, "Update");
			}
			RunTimers();
			RunCoroutines();
			foreach (var mb in Live()) if (mb.m_started && mb.m_live && !mb.m_destroyed) Call(mb, "LateUpdate");
			ProcessDestroys();
			if (s_pendingLevel >= 0) LoadLevelNow();
		}

		/// <summary>Calls instance method `name` (any access; one parameter of arg's type, or none when arg is null) on every MonoBehaviour on go.</summary>
		internal static void Message(GameObject go, string name, object arg)
		{
			if (Object.IsNull(go)) return;
			foreach (var c in go.m_components.ToArray()) {
				if (!(c is MonoBehaviour mb) || mb.m_destroyed) continue;
				MethodInfo mi = arg == null ? Find(mb.GetType(), name) : FindOne(mb.GetType(), name, arg.GetType());
				if (mi != null) Run(mb, mi, arg == null ? null : new[] { arg });
			}
		}

		/// <summary>Runs action after `seconds` of scaled time (checked after Update), skipped if owner is destroyed.</summary>
		internal static void After(float seconds, Object owner, Action action)
			=> s_timers.Add(new Timer { owner = owner, action = action, due = Time.s_time + seconds, seq = s_seq++ });

		internal static void AddInvoke(MonoBehaviour mb, string name, float t)
		{
			if (mb.m_destroyed) return;
			s_timers.Add(new Timer { owner = mb, name = name, due = Time.s_time + t, seq = s_seq++ });
		}

		static void RunTimers()
		{
			var due = s_timers.FindAll(t => t.due <= Time.s_time + 1e-7);
			due.Sort((a, b) => a.due != b.due ? a.due.CompareTo(b.due) : a.seq.CompareTo(b.seq));
			foreach (var t in due) {
				if (!s_timers.Remove(t)) continue;
				if (t.owner is Object o && o.m_destroyed) continue;
				if (t.name == null) {
					try { t.action(); } catch (Exception e) { LogException(e); }
				} else {
					var mb = (MonoBehaviour)t.owner;
					var mi = Find(mb.GetType(), t.name);
					if (mi == null) Debug.LogError("Trying to Invoke method: " + mb.GetType().Name + "." + t.name + " couldn't be called.");
					else Run(mb, mi, null);
				}
			}
		}

		internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine)
		{
			if (routine == null) return null;
			if (mb.m_destroyed || !mb.m_gameObject.activeInHierarchy) {
				Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
				return null;
			}
			var co = new Co { owner = mb };
			co.stack.Push(routine);
			Step(co);
			if (!co.done) s_coroutines.Add(co);
			return new Coroutine();
		}
		static void Step(Co co)
		{
			while (true) {
				var top = co.stack.Peek();
				bool more;
				try { more = top.MoveNext(); } catch (Exception e) { LogException(e); co.done = true; return; }
				if (co.done) return;
				if (!more) { co.stack.Pop(); if (co.stack.Count == 0) { co.done = true; return; } continue; }
				// A yielded Coroutine is not an IEnumerator, so yield return StartCoroutine(x)
				// resumes next frame here, whereas Unity waits until x finishes.
				if (top.Current is IEnumerator nested) { co.stack.Push(nested); continue; }
				return;
			}
		}
		static void RunCoroutines()
		{
			foreach (var co in s_coroutines.ToArray()) {
				if (co.done || co.owner.m_destroyed || !co.owner.m_gameObject.activeInHierarchy) co.done = true;
				else Step(co);
			}
			s_coroutines.RemoveAll(c => c.done);
		}
		internal static void StopCoroutines(Predicate<Co> which)
		{
			foreach (var co in s_coroutines) if (which(co)) co.done = true;
			s_coroutines.RemoveAll(c => c.done);
		}

		// --- messages ---
		static readonly Dictionary<(Type, string), MethodInfo> s_methods = new Dictionary<(Type, string), MethodInfo>();
		const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		/// <summary>The parameterless instance method `name` of t or its bases below MonoBehaviour.</summary>
		internal static MethodInfo Find(Type t, string name)
		{
			if (s_methods.TryGetValue((t, name), out var mi)) return mi;
			for (var ty = t; mi == null && ty != null && ty != typeof(MonoBehaviour); ty = ty.BaseType)
				mi = ty.GetMethod(name, Declared, null, Type.EmptyTypes, null);
			return s_methods[(t, name)] = mi;
		}
		static readonly Dictionary<(Type, string, Type), MethodInfo> s_methods1 = new Dictionary<(Type, string, Type), MethodInfo>();
		static MethodInfo FindOne(Type t, string name, Type argType)
		{
			if (s_methods1.TryGetValue((t, name, argType), out var found)) return found;
			return s_methods1[(t, name, argType)] = FindOneUncached(t, name, argType);
		}
		static MethodInfo FindOneUncached(Type t, string name, Type argType)
		{
			for (var ty = t; ty != null && ty != typeof(MonoBehaviour); ty = ty.BaseType)
				foreach (var mi in ty.GetMethods(Declared)) {
					if (mi.Name != name) continue;
					var ps = mi.GetParameters();
					if (ps.Length == 1 && ps[0].ParameterType.IsAssignableFrom(argType)) return mi;
				}
			return null;
		}
		internal static void Call(MonoBehaviour mb, string name)
		{
			var mi = Find(mb.GetType(), name);
			if (mi != null) Run(mb, mi, null);
		}
		static void Run(MonoBehaviour mb, MethodInfo mi, object[] args)
		{
			try { mi.Invoke(mb, args); }
			catch (TargetInvocationException e) { LogException(e.InnerException ?? e); }
		}
		/// <summary>Exceptions in messages are logged (stderr) and the frame goes on, as in Unity.</summary>
		static void LogException(Exception e) => Console.Error.WriteLine(e.ToString());

		/// <summary>Live (active and enabled) MonoBehaviours in hierarchy order.</summary>
		static List<MonoBehaviour> Live()
		{
			var list = new List<MonoBehaviour>();
			foreach (var go in s_roots.ToArray()) CollectLive(go, list);
			return list;
		}
		static void CollectLive(GameObject go, List<MonoBehaviour> list)
		{
			if (!go.m_active || go.m_destroyed || go.m_dying) return;
			foreach (var c in go.m_components) if (c is MonoBehaviour mb && mb.m_live) list.Add(mb);
			foreach (var ch in go.m_transform.m_children) CollectLive(ch.m_gameObject, list);
		}

		// --- activation ---
		/// <summary>Awake (once) and OnEnable for a MonoBehaviour on an active GameObject.</summary>
		internal static void Wake(MonoBehaviour mb)
		{
			if (mb.m_destroyed || !mb.m_gameObject.activeInHierarchy) return;
			if (!mb.m_awoken) { mb.m_awoken = true; Call(mb, "Awake"); }
			if (mb.m_enabled && !mb.m_live && !mb.m_destroyed && mb.m_gameObject.activeInHierarchy) { mb.m_live = true; Call(mb, "OnEnable"); }
		}
		/// <summary>go just became active in hierarchy: wake its components and its active children.</summary>
		internal static void Activate(GameObject go)
		{
			foreach (var c in go.m_components.ToArray()) {
				if (!go.activeInHierarchy) return;
				if (c is MonoBehaviour mb) Wake(mb);
			}
			foreach (var ch in go.m_transform.m_children.ToArray())
				if (ch.m_gameObject.m_active && go.activeInHierarchy) Activate(ch.m_gameObject);
		}
		/// <summary>go just became inactive in hierarchy: OnDisable below it, its coroutines stop.</summary>
		internal static void Deactivate(GameObject go)
		{
			DisableTree(go);
			StopCoroutines(c => c.owner.m_destroyed || !c.owner.m_gameObject.activeInHierarchy);
		}
		static void DisableTree(GameObject go)
		{
			foreach (var c in go.m_components.ToArray())
				if (c is MonoBehaviour mb && mb.m_live) { mb.m_live = false; Call(mb, "OnDisable"); }
			foreach (var ch in go.m_transform.m_children.ToArray())
				if (ch.m_gameObject.m_active) DisableTree(ch.m_gameObject);
		}

		// --- destroy ---
		internal static void QueueDestroy(Object obj)
		{
			if (Object.IsNull(obj) || obj.m_pendingDestroy) return;
			obj.m_pendingDestroy = true;
			s_destroyQueue.Add(obj);
		}
		static void ProcessDestroys()
		{
			while (s_destroyQueue.Count > 0) {
				var list = s_destroyQueue.ToArray();
				s_destroyQueue.Clear();
				foreach (var o in list) DestroyNow(o);
			}
		}
		static void DestroyNow(Object obj)
		{
			if (obj.m_destroyed) return;
			if (obj is GameObject go) {
				var tree = new List<GameObject>();
				Tree(go, tree);
				bool wasActive = go.activeInHierarchy;
				foreach (var g in tree) g.m_dying = true;
				if (wasActive) foreach (var g in tree) foreach (var c in g.m_components.ToArray())
					if (c is MonoBehaviour mb && mb.m_live) { mb.m_live = false; Call(mb, "OnDisable"); }
				foreach (var g in tree) foreach (var c in g.m_components.ToArray())
					if (c is MonoBehaviour mb && mb.m_awoken && !mb.m_destroyed) { mb.m_live = false; Call(mb, "OnDestroy"); }
				var t = go.m_transform;
				if (t.m_parent != null) t.m_parent.m_children.Remove(t); else s_roots.Remove(go);
				foreach (var g in tree) { g.m_destroyed = true; foreach (var c in g.m_components) c.m_destroyed = true; }
			} else if (obj is Transform) {
				Debug.LogError("Destroying the transform component is not permitted; destroy the GameObject instead.");
				obj.m_pendingDestroy = false;
				return;
			} else if (obj is Component comp) {
				if (comp is MonoBehaviour mb) {
					if (mb.m_live) { mb.m_live = false; Call(mb, "OnDisable"); }
					if (mb.m_awoken) Call(mb, "OnDestroy");
				}
				comp.m_gameObject.m_components.Remove(comp);
				comp.m_destroyed = true;
			} else obj.m_destroyed = true;
			StopCoroutines(c => c.owner.m_destroyed);
			s_timers.RemoveAll(t => t.owner is Object o && o.m_destroyed);
		}
		static void Tree(GameObject go, List<GameObject> list)
		{
			list.Add(go);
			foreach (var ch in go.m_transform.m_children) Tree(ch.m_gameObject, list);
		}

		// --- levels and quit ---
		static void LoadLevelNow()
		{
			int level = s_pendingLevel;
			s_pendingLevel = -1;
			foreach (var go in s_roots.ToArray()) if (!go.m_dontDestroyOnLoad) DestroyNow(go);
			ProcessDestroys();
			if (level >= s_scenes.Count) { Debug.LogError("Level " + level + " is not registered"); return; }
			s_loadedLevel = level;
			s_scenes[level]();
		}
		internal static void Quit()
		{
			var all = new List<MonoBehaviour>();
			foreach (var go in s_roots.ToArray()) {
				var tree = new List<GameObject>();
				Tree(go, tree);
				foreach (var g in tree) foreach (var c in g.m_components) if (c is MonoBehaviour mb && mb.m_awoken) all.Add(mb);
			}
			foreach (var mb in all) if (!mb.m_destroyed) Call(mb, "OnApplicationQuit");
			quit = true;
		}

		// --- Instantiate ---
		static readonly Assembly s_engine = typeof(Object).Assembly;
		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static Object Clone(Object original, bool placed, Vector3 position, Quaternion rotation)
		{
			if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject src = original as GameObject ?? (original as Component)?.m_gameObject;
			// Objects that are neither GameObjects nor Components are copied field by field, so
			// their arrays and lists stay shared with the original; Unity copies them through
			// serialization.
			if (src == null) { var o = original.ShallowClone(); o.name = original.name + "(Clone)"; return o; }
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			var pairs = new List<(Component, Component)>();
			var root = CloneTree(src, null, map, pairs);
			root.name = src.name + "(Clone)";
			var rt = root.m_transform;
			rt.m_localPosition = placed ? position : src.m_transform.position;
			rt.m_localRotation = placed ? Quaternion.Normalize(rotation) : src.m_transform.rotation;
			rt.m_localScale = src.m_transform.m_localScale;
			foreach (var (s, d) in pairs) CopyComponent(s, d, map);
			s_roots.Add(root);
			if (root.activeInHierarchy) Activate(root);
			return (Object)map[original];
		}
		static GameObject CloneTree(GameObject s, Transform parent, Dictionary<object, object> map, List<(Component, Component)> pairs)
		{
			var d = new GameObject(s.name, false) { tag = s.tag, layer = s.layer };
			d.m_active = s.m_active;
			map[s] = d;
			map[s.m_transform] = d.m_transform;
			var dt = d.m_transform;
			dt.m_localPosition = s.m_transform.m_localPosition;
			dt.m_localRotation = s.m_transform.m_localRotation;
			dt.m_localScale = s.m_transform.m_localScale;
			if (parent != null) { dt.m_parent = parent; parent.m_children.Add(dt); }
			foreach (var c in s.m_components) {
				if (c is Transform || c.m_destroyed) continue;
				var n = (Component)Activator.CreateInstance(c.GetType(), true);
				n.m_gameObject = d;
				d.m_components.Add(n);
				map[c] = n;
				pairs.Add((c, n));
			}
			foreach (var ch in s.m_transform.m_children)
				if (!ch.m_gameObject.m_destroyed) CloneTree(ch.m_gameObject, dt, map, pairs);
			return d;
		}
		static void CopyComponent(Component s, Component d, Dictionary<object, object> map)
		{
			if (s is Behaviour sb) ((Behaviour)d).m_enabled = sb.m_enabled;
			bool engine = !(s is MonoBehaviour);
			for (var ty = s.GetType(); ty != typeof(MonoBehaviour) && ty != typeof(Behaviour) && ty != typeof(Component); ty = ty.BaseType)
				foreach (var f in ty.GetFields(Fields)) {
					if (NotSerialized(f) || f.IsInitOnly) continue;
					if (engine) f.SetValue(d, Shallow(f.GetValue(s), map));
					else if (Serialized(f)) f.SetValue(d, Deep(f.GetValue(s), map, 0));
				}
		}
		static bool NotSerialized(FieldInfo f) => f.IsDefined(typeof(NonSerializedAttribute), false);
		static bool Serialized(FieldInfo f)
			=> !NotSerialized(f) && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && Serializable(f.FieldType, true);
		static bool Serializable(Type t, bool allowCollection)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract || t.IsPointer) return false;
			if (t.IsArray) return allowCollection && t.GetArrayRank() == 1 && Serializable(t.GetElementType(), false);
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return allowCollection && Serializable(t.GetGenericArguments()[0], false);
			if (t.Assembly == s_engine) return true;
			if (t.Namespace != null && t.Namespace.StartsWith("System")) return false;
			return t.IsDefined(typeof(SerializableAttribute), false) && !t.ContainsGenericParameters;
		}
		/// <summary>Engine component field: references into the clone remapped, arrays copied.</summary>
		static object Shallow(object v, Dictionary<object, object> map)
		{
			if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
			if (v is Array a) {
				var n = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) n.SetValue(Shallow(a.GetValue(i), map), i);
				return n;
			}
			return v;
		}
		/// <summary>Serialized field: [Serializable] instances, arrays and lists copied deep; references into the clone remapped.</summary>
		internal static object Deep(object v, Dictionary<object, object> map, int depth)
		{
			if (v == null) return null;
			if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
			var t = v.GetType();
			if (t.IsPrimitive || t.IsEnum || v is string) return v;
			if (v is Array a) {
				var n = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) n.SetValue(Deep(a.GetValue(i), map, depth + 1), i);
				return n;
			}
			if (v is IList l && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) {
				var n = (IList)Activator.CreateInstance(t);
				foreach (var e in l) n.Add(Deep(e, map, depth + 1));
				return n;
			}
			if (v is Events.UnityEventBase ev) return ev.CloneFor(map);
			if (depth > 10) return null;
			if (t.IsValueType && t.Assembly == s_engine) return v;
			bool all = t.Assembly == s_engine;
			object d = t.IsValueType ? v : CreateInstance(t);
			for (var ty = t; ty != null && ty != typeof(object) && ty != typeof(ValueType); ty = ty.BaseType)
				foreach (var f in ty.GetFields(Fields)) {
					if (NotSerialized(f) || f.IsInitOnly) continue;
					if (all) f.SetValue(d, Serializable(f.FieldType, true) ? Deep(f.GetValue(v), map, depth + 1) : f.GetValue(v));
					else if (Serialized(f)) f.SetValue(d, Deep(f.GetValue(v), map, depth + 1));
				}
			return d;
		}
		internal static object CreateInstance(Type t)
		{
			try { return Activator.CreateInstance(t, true); }
			catch (MissingMethodException) { return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t); }
		}
	}

	public static class Time
	{
		internal static double s_time, s_deltaTime, s_fixedTime;
		internal static float s_unscaledTime, s_unscaledDeltaTime;
		static float s_timeScale = 1f, s_fixedDeltaTime = 0.02f;

		public static float time => (float)s_time;
		public static float deltaTime => (float)s_deltaTime;
		public static float unscaledTime => s_unscaledTime;
		public static float unscaledDeltaTime => s_unscaledDeltaTime;
		public static float timeScale { get { return s_timeScale; } set { s_timeScale = Math.Max(0f, value); } }
		public static float fixedDeltaTime { get { return s_fixedDeltaTime; } set { s_fixedDeltaTime = value; } }
		internal static void Reset()
		{
			s_time = s_deltaTime = s_fixedTime = 0; s_unscaledTime = s_unscaledDeltaTime = 0;
			s_timeScale = 1f; s_fixedDeltaTime = 0.02f;
		}
	}

	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, OSXDashboardPlayer = 4, WindowsEditor = 7, LinuxPlayer = 13 }

	public static class Application
	{
		/// <summary>
		/// This is always LinuxPlayer whatever the host, while Unity reports the platform the
		/// player actually runs on.
		/// </summary>
		public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
		public static bool isEditor => false;
		public static bool isWebPlayer => false;
		public static int targetFrameRate { get; set; } = -1;
		public static int levelCount => StandIn.sceneCount;
		public static int loadedLevel => StandIn.s_loadedLevel;
		/// <summary>STANDIN_DIR (default ".standin" in the working directory), created on demand.</summary>
		public static string persistentDataPath { get { var d = StandInDir; Directory.CreateDirectory(d); return d; } }
		internal static string StandInDir => Path.GetFullPath(Environment.GetEnvironmentVariable("STANDIN_DIR") is string s && s.Length > 0 ? s : ".standin");

		/// <summary>Takes effect at the end of the frame.</summary>
		public static void LoadLevel(int index) => StandIn.s_pendingLevel = index;
		public static void Quit() => StandIn.Quit();

		/// <summary>Writes a blank (black) PNG of Screen.width x Screen.height.</summary>
		public static void CaptureScreenshot(string filename)
		{
			int w = Math.Max(1, Screen.width), h = Math.Max(1, Screen.height);
			var raw = new MemoryStream();
			using (var z = new ZLibStream(raw, CompressionLevel.Fastest, true)) {
				var row = new byte[1 + w * 3];
				for (int y = 0; y < h; y++) z.Write(row, 0, row.Length);
			}
			var png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
			var ihdr = new byte[13];
			BE(ihdr, 0, (uint)w); BE(ihdr, 4, (uint)h);
			ihdr[8] = 8; ihdr[9] = 2;
			Chunk(png, "IHDR", ihdr);
			Chunk(png, "IDAT", raw.ToArray());
			Chunk(png, "IEND", new byte[0]);
			var dir = Path.GetDirectoryName(Path.GetFullPath(filename));
			if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
			File.WriteAllBytes(filename, png.ToArray());
		}
		static void BE(byte[] b, int i, uint v) { b[i] = (byte)(v >> 24); b[i + 1] = (byte)(v >> 16); b[i + 2] = (byte)(v >> 8); b[i + 3] = (byte)v; }
		static void Chunk(Stream s, string type, byte[] data)
		{
			var b = new byte[12 + data.Length];
			BE(b, 0, (uint)data.Length);
			for (int i = 0; i < 4; i++) b[4 + i] = (byte)type[i];
			Array.Copy(data, 0, b, 8, data.Length);
			uint crc = 0xFFFFFFFF;
			for (int i = 4; i < 8 + data.Length; i++) {
				crc ^= b[i];
				for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
			}
			BE(b, 8 + data.Length, ~crc);
			s.Write(b, 0, b.Length);
		}
	}
}
