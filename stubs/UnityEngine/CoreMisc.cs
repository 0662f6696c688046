// Stand-in for Unity's engine (part CORE): Random, PlayerPrefs, Debug, Gizmos, attributes, written from the game's calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	/// <summary>Xorshift128 generator; the seed is the first state word, so setting it restarts a sequence.</summary>
	public static class Random
	{
		static uint s0, s1, s2, s3;
		static Random() { Init(Environment.TickCount); }
		static void Init(int seed)
		{
			s0 = (uint)seed;
			s1 = s0 * 1812433253u + 1u;
			s2 = s1 * 1812433253u + 1u;
			s3 = s2 * 1812433253u + 1u;
		}
		static uint Next()
		{
			uint t = s0 ^ (s0 << 11);
			s0 = s1; s1 = s2; s2 = s3;
			s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
			return s3;
		}
		public static int seed { get { return (int)s0; } set { Init(value); } }
		/// <summary>0..1, both included.</summary>
		public static float value => (Next() & 0x7FFFFF) / (float)0x7FFFFF;
		/// <summary>min..max, both included.</summary>
		public static float Range(float min, float max) => min + (max - min) * value;
		/// <summary>min..max-1 (max excluded); min when they are equal.</summary>
		public static int Range(int min, int max)
		{
			if (min == max) return min;
			long span = (long)max - min;
			return span > 0 ? (int)(min + Next() % span) : (int)(min - Next() % -span);
		}
		public static Vector3 insideUnitSphere {
			get {
				while (true) {
					var v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
					if (v.sqrMagnitude <= 1f) return v;
				}
			}
		}
		public static Vector3 onUnitSphere {
			get {
				while (true) {
					var v = insideUnitSphere;
					float m = v.sqrMagnitude;
					if (m > 1e-4f) return v / (float)Math.Sqrt(m);
				}
			}
		}
	}

	/// <summary>Kept in the file STANDIN_DIR/prefs, written on each Set.</summary>
	public static class PlayerPrefs
	{
		static readonly Dictionary<string, object> s_values = new Dictionary<string, object>();
		internal static string s_loadedFrom;
		static string FilePath => Path.Combine(Application.StandInDir, "prefs");

		static void Load()
		{
			string path = FilePath;
			if (path == s_loadedFrom) return;
			s_loadedFrom = path;
			s_values.Clear();
			if (!File.Exists(path)) return;
			foreach (var line in File.ReadAllLines(path)) {
				var p = line.Split('\t');
				if (p.Length != 3) continue;
				string key = Unescape(p[1]), v = Unescape(p[2]);
				var inv = System.Globalization.CultureInfo.InvariantCulture;
				if (p[0] == "i" && int.TryParse(v, System.Globalization.NumberStyles.Integer, inv, out int i)) s_values[key] = i;
				else if (p[0] == "f" && float.TryParse(v, System.Globalization.NumberStyles.Float, inv, out float f)) s_values[key] = f;
				else if (p[0] == "s") s_values[key] = v;
			}
		}
		public static void Save()
		{
			Load();
			var sb = new StringBuilder();
			foreach (var kv in s_values) {
				string type = kv.Value is int ? "i" : kv.Value is float ? "f" : "s";
				string v = kv.Value is float f ? f.ToString("R", System.Globalization.CultureInfo.InvariantCulture) : Convert.ToString(kv.Value, System.Globalization.CultureInfo.InvariantCulture);
				sb.Append(type).Append('\t').Append(Escape(kv.Key)).Append('\t').Append(Escape(v)).Append('\n');
			}
			Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
			File.WriteAllText(FilePath, sb.ToString());
		}
		static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
		static string Unescape(string s)
		{
			var sb = new StringBuilder();
			for (int i = 0; i < s.Length; i++) {
				if (s[i] != '\\' || i + 1 == s.Length) { sb.Append(s[i]); continue; }
				char c = s[++i];
				sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
			}
			return sb.ToString();
		}
		/// <summary>
		/// Each Set rewrites the whole file at once, unlike Unity, which writes PlayerPrefs to disk
		/// on Save or when the application quits.
		/// </summary>
		static void Set(string key, object value) { Load(); s_values[key] = value; Save(); }

		public static int GetInt(string key) => GetInt(key, 0);
		public static int GetInt(string key, int defaultValue) { Load(); return s_values.TryGetValue(key, out var v) && v is int i ? i : defaultValue; }
		public static void SetInt(string key, int value) => Set(key, value);
		public static string GetString(string key) => GetString(key, "");
		public static string GetString(string key, string defaultValue) { Load(); return s_values.TryGetValue(key, out var v) && v is string s ? s : defaultValue; }
		public static void SetString(string key, string value) => Set(key, value ?? "");
	}

	/// <summary>Log lines go to standard output; drawing does nothing.</summary>
	public static class Debug
	{
		/// <summary>
		/// Line breaks become spaces, and warnings and errors print exactly like Log, with no
		/// severity mark, unlike Unity's console.
		/// </summary>
		static void Write(object message) => Console.WriteLine((message == null ? "Null" : message.ToString()).Replace("\r", "").Replace('\n', ' '));
		public static void Log(object message) => Write(message);
		public static void LogWarning(object message) => Write(message);
		public static void LogError(object message) => Write(message);
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
	}

	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
	}


	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class TooltipAttribute : Attribute
	{
		public readonly string tooltip;
		public TooltipAttribute(string tooltip) { this.tooltip = tooltip; }
	}
}
