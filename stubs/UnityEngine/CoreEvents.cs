// Stand-in for Unity's engine (part CORE): UnityEngine.Events, written from the game's calls.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	/// <summary>Persistent calls (what the inspector would save; added by the scene) and runtime listeners.</summary>
	[Serializable]
	public abstract class UnityEventBase
	{
		internal List<Delegate> m_persistent = new List<Delegate>();
		[NonSerialized] internal List<Delegate> m_calls = new List<Delegate>();

		public int GetPersistentEventCount() => m_persistent.Count;

		/// <summary>Copy for Instantiate: persistent calls kept (targets inside the clone remapped), runtime listeners dropped.</summary>
		internal UnityEventBase CloneFor(Dictionary<object, object> map)
		{
			var e = (UnityEventBase)StandIn.CreateInstance(GetType());
			e.m_persistent = new List<Delegate>();
			e.m_calls = new List<Delegate>();
			foreach (var d in m_persistent) e.m_persistent.Add(Remap(d, map));
			return e;
		}
		static Delegate Remap(Delegate d, Dictionary<object, object> map)
		{
			object target = d.Target;
			if (target == null) return d;
			if (target is Object o) return map.TryGetValue(o, out var m) ? Delegate.CreateDelegate(d.GetType(), m, d.Method) : d;
			if (!target.GetType().IsDefined(typeof(CompilerGeneratedAttribute), false)) return d;
			// A closure: copy it with its captured engine objects remapped.
			object copy = StandIn.CreateInstance(target.GetType());
			bool changed = false;
			foreach (var f in target.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)) {
				object v = f.GetValue(target);
				if (v is Object ov && map.TryGetValue(ov, out var mv)) { v = mv; changed = true; }
				f.SetValue(copy, v);
			}
			return changed ? Delegate.CreateDelegate(d.GetType(), copy, d.Method) : d;
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) => m_calls.Add(call);
		/// <summary>Stand-in call: adds a call as if saved in the inspector.</summary>
		public void AddPersistentListener(UnityAction call) => m_persistent.Add(call);
		public void Invoke()
		{
			foreach (UnityAction a in m_persistent.ToArray()) a();
			foreach (UnityAction a in m_calls.ToArray()) a();
		}
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) => m_calls.Add(call);
		/// <summary>Stand-in call: adds a call as if saved in the inspector.</summary>
		public void AddPersistentListener(UnityAction<T0> call) => m_persistent.Add(call);
		public void Invoke(T0 arg0)
		{
			foreach (UnityAction<T0> a in m_persistent.ToArray()) a(arg0);
			foreach (UnityAction<T0> a in m_calls.ToArray()) a(arg0);
		}
	}
}
