// Drives the scene the start builds, as a player would: a fresh stand-in folder, the day server, frames and input.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Play
{
	static DayServer.Server s_server;
	static string s_dir;

	public static DayServer.Server server => s_server;

	/// <summary>Loads the scene with a new store (unless <paramref name="keepDir"/>) and waits for the start screen.</summary>
	public static void Start(string user = "pilot", long daySeconds = 86400, bool steamOff = false, string keepDir = null, bool waitForScreen = true)
	{
		StandIn.Reset();
		s_server?.Stop();
		if (keepDir == null)
		{
			if (s_dir != null)
				Directory.Delete(s_dir, true);
			s_dir = Directory.CreateTempSubdirectory("standin").FullName;
		}
		Environment.SetEnvironmentVariable("STANDIN_DIR", keepDir ?? s_dir);
		Environment.SetEnvironmentVariable("STEAM_USER", user);
		Environment.SetEnvironmentVariable("STEAM_OFF", steamOff ? "1" : null);
		s_server = DayServer.Server.Start(daySeconds);
		StandIn.RegisterScene(() => Scene.Build(s_server.url));
		Application.LoadLevel(0);
		Frames(1);
		if (waitForScreen)
			Screen();
	}

	/// <summary>Steps frames until the start screen shows, giving the loopback server real time to answer.</summary>
	public static void Screen()
	{
		for (int i = 0; i < 1200 && !Shows("TO LAUNCH"); i++)
		{
			StandIn.Frame(1f / 60f);
			System.Threading.Thread.Sleep(5);
		}
		Assert.True(Shows("TO LAUNCH"), "no start screen: " + Text);
	}

	public static string dir => Environment.GetEnvironmentVariable("STANDIN_DIR");

	/// <summary>Steps frames of 1/60 s; the inputs named are held meanwhile (buttons, keys, axis=value).</summary>
	public static void Frames(int count, params string[] inputs)
	{
		Hold(inputs, true);
		for (int i = 0; i < count; i++)
			StandIn.Frame(1f / 60f);
		Hold(inputs, false);
	}

	public static void Seconds(float seconds, params string[] inputs)
	{
		Frames(Mathf.CeilToInt(seconds * 60f), inputs);
	}

	/// <summary>Steps frames until the condition holds, giving the loopback server real time to answer.</summary>
	public static bool Until(Func<bool> condition, float maxSeconds, params string[] inputs)
	{
		Hold(inputs, true);
		bool met = false;
		for (int i = 0; !(met = condition()) && i < maxSeconds * 60f; i++)
		{
			StandIn.Frame(1f / 60f);
			System.Threading.Thread.Sleep(1);
		}
		Hold(inputs, false);
		return met;
	}

	static void Hold(string[] inputs, bool held)
	{
		foreach (var input in inputs)
			Program.Apply(input, held);
	}

	/// <summary>Moves the mouse onto the screen point where the camera sees a world position.</summary>
	public static void Aim(Vector3 world)
	{
		var v = Camera.main.WorldToViewportPoint(world);
		Input.SetMousePosition(new Vector3(v.x * UnityEngine.Screen.width, v.y * UnityEngine.Screen.height, 0f));
	}

	/// <summary>Presses and releases a button or key (one frame held, one frame up).</summary>
	public static void Press(string input)
	{
		Frames(1, input);
		Frames(1);
	}

	public static string[] Lines => UnityEngine.Object.FindObjectsOfType<TextMesh>().Select(t => t.text).Where(t => !string.IsNullOrEmpty(t)).ToArray();

	public static string Text => string.Join("\n", Lines);

	public static bool Shows(string text) => Lines.Any(l => l.Contains(text));

	/// <summary>Launches the run from the start screen with thrust.</summary>
	public static void Launch()
	{
		Frames(30, "thrust");
		Assert.True(GameManager.isActive, "run did not start: " + Text);
	}
}
