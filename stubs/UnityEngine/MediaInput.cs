// Stand-in for Unity's engine (part MEDIA: input), written from the game's calls. The start and tests hold inputs through stand-in calls.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		// Held inputs: `held` is set by stand-in calls; `now` and `prev` are this frame's and the previous frame's.
		class Held<T>
		{
			public HashSet<T> held = new HashSet<T>(), now = new HashSet<T>(), prev = new HashSet<T>();

			public void Set(T name, bool on) { if (on) held.Add(name); else held.Remove(name); }
			public void Next() { HashSet<T> p = prev; prev = now; now = p; now.Clear(); now.UnionWith(held); }
			public void Clear() { held.Clear(); now.Clear(); prev.Clear(); }
			public bool Down(T name) { return now.Contains(name) && !prev.Contains(name); }
		}

		static readonly Held<string> s_buttons = new Held<string>();
		static readonly Held<KeyCode> s_keys = new Held<KeyCode>();
		static readonly Dictionary<string, float> s_axes = new Dictionary<string, float>();
		static string s_pendingText = string.Empty;

		public static Vector3 mousePosition { get; private set; }
		public static string inputString { get; private set; } = string.Empty;

		/// <summary>
		/// Unknown names give false or 0 here. Unity throws for buttons and axes that are not set
		/// up in its input settings.
		/// </summary>
		public static bool GetButton(string buttonName) { return s_buttons.now.Contains(buttonName); }
		public static bool GetButtonDown(string buttonName) { return s_buttons.Down(buttonName); }
		public static bool GetKeyDown(KeyCode key) { return s_keys.Down(key); }
		public static float GetAxisRaw(string axisName) { return s_axes.TryGetValue(axisName, out float v) ? v : 0f; }

		// Stand-in calls.
		public static void SetButton(string name, bool held) { s_buttons.Set(name, held); }
		public static void SetKey(KeyCode key, bool held) { s_keys.Set(key, held); }
		public static void SetAxis(string name, float value) { s_axes[name] = value; }
		public static void SetMousePosition(Vector3 position) { mousePosition = position; }
		public static void AddText(string text) { s_pendingText += text; }

		public static void Reset()
		{
			s_buttons.Clear();
			s_keys.Clear();
			s_axes.Clear();
			s_pendingText = inputString = string.Empty;
			mousePosition = Vector3.zero;
		}

		// CORE calls this at the very start of each frame.
		internal static void NextFrame()
		{
			s_buttons.Next();
			s_keys.Next();
			inputString = s_pendingText;
			s_pendingText = string.Empty;
		}
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Pause = 19, Escape = 27, Space = 32, Quote = 39, Comma = 44,
		Minus = 45, Period = 46, Slash = 47,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		Semicolon = 59, Equals = 61, LeftBracket = 91, Backslash = 92, RightBracket = 93, BackQuote = 96,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127,
		UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
		Mouse0 = 323, Mouse1, Mouse2
	}
}
