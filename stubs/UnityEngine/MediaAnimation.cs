// Stand-in for Unity's engine (part MEDIA: animation), written from the game's calls. Triggers play the events the scene attached.
using System;

namespace UnityEngine
{
	public class Animator : Behaviour
	{
		struct Event { public string trigger, message; public float delay; }

		Event[] m_events = new Event[0];

		// Stand-in call: after SetTrigger(trigger) and `delay` seconds of scaled time, `message` goes to this GameObject.
		public void AddEvent(string trigger, float delay, string message)
		{
			Array.Resize(ref m_events, m_events.Length + 1);
			m_events[m_events.Length - 1] = new Event { trigger = trigger, delay = delay, message = message };
		}

		public void SetTrigger(string name)
		{
			if (!enabled || !gameObject.activeInHierarchy)
				return;
			foreach (Event e in m_events)
			{
				if (e.trigger != name)
					continue;
				string message = e.message;
				StandIn.After(e.delay, this, () => StandIn.Message(gameObject, message, null));
			}
		}
	}

	public struct Keyframe
	{
		public float time, value;

		public Keyframe(float time, float value) { this.time = time; this.value = value; }
	}

	// Keys evaluated with linear interpolation, clamped outside the first and last key.
	[Serializable]
	public class AnimationCurve
	{
		Keyframe[] m_keys = new Keyframe[0];

		public AnimationCurve() { }

		public AnimationCurve(params Keyframe[] keys)
		{
			foreach (Keyframe k in keys)
				AddKey(k);
		}

		public int AddKey(float time, float value) { return AddKey(new Keyframe(time, value)); }

		public int AddKey(Keyframe key)
		{
			int i = 0;
			while (i < m_keys.Length && m_keys[i].time < key.time)
				i++;
			if (i < m_keys.Length && m_keys[i].time == key.time)
				return -1;
			Keyframe[] keys = new Keyframe[m_keys.Length + 1];
			Array.Copy(m_keys, keys, i);
			keys[i] = key;
			Array.Copy(m_keys, i, keys, i + 1, m_keys.Length - i);
			m_keys = keys;
			return i;
		}

		public float Evaluate(float time)
		{
			int n = m_keys.Length;
			if (n == 0)
				return 0f;
			if (time <= m_keys[0].time)
				return m_keys[0].value;
			for (int i = 1; i < n; i++)
			{
				Keyframe a = m_keys[i - 1], b = m_keys[i];
				if (time <= b.time)
					return a.value + (b.value - a.value) * (time - a.time) / (b.time - a.time);
			}
			return m_keys[n - 1].value;
		}
	}
}
