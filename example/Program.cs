// The start: builds the game's scene in the engine stand-in and runs it at 60 frames a second, reading typed input
// from standard input and printing the text the scene shows. README.md gives the input format and the settings.
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using UnityEngine;

public static class Program
{
	static readonly string[] s_buttons = { "thrust", "shoot", "escape", "restart" };

	static void Main()
	{
		string url = Environment.GetEnvironmentVariable("SERVER_URL");
		// A local day server starts only when SERVER_URL is unset or empty; a given URL is used as
		// is and is never stopped here.
		var server = string.IsNullOrEmpty(url) ? DayServer.Server.Start() : null;
		if (server != null)
			url = server.url;
		StandIn.RegisterScene(() => Scene.Build(url));
		Application.LoadLevel(0);

		var clock = Stopwatch.StartNew();
		double last = 0;
		string shown = null, line;
		while (!StandIn.quit && (line = Console.ReadLine()) != null)
		{
			int comment = line.IndexOf('#');
			// Text after '#' is dropped, and a null separator array splits on any run of
			// whitespace.
			var words = (comment < 0 ? line : line.Substring(0, comment)).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0)
				continue;
			if (!float.TryParse(words[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds))
			{
				Console.WriteLine("?? expected <seconds> [input ...]: " + line);
				continue;
			}
			var inputs = words.Skip(1).ToArray();
			foreach (var input in inputs)
				Apply(input, true);
			double end = clock.Elapsed.TotalSeconds + seconds;
			// The body runs at least once, so a line of 0 seconds still advances one frame.
			do
			{
				double now = clock.Elapsed.TotalSeconds;
				StandIn.Frame((float)(now - last));
				last = now;
				// Sleeps out the rest of a 1/60 s frame: a frame that took 0.010 s waits about
				// 0.0067 s.
				double wait = last + 1.0 / 60 - clock.Elapsed.TotalSeconds;
				if (wait > 0)
					Thread.Sleep(TimeSpan.FromSeconds(wait));
			} while (!StandIn.quit && clock.Elapsed.TotalSeconds < end);
			foreach (var input in inputs)
				Apply(input, false);

			Console.WriteLine("-- " + Time.unscaledTime.ToString("0.00", CultureInfo.InvariantCulture));
			string text = string.Join("\n", UnityEngine.Object.FindObjectsOfType<TextMesh>().Select(t => t.text).Where(t => !string.IsNullOrEmpty(t)));
			// shown is updated even when the text is empty, so text that comes back after a blank
			// spell is printed again.
			if (text != shown && text.Length > 0)
				Console.WriteLine(text);
			shown = text;
		}
		Application.Quit();
		server?.Stop();
	}

	/// <summary>Holds (or, after the line's time, lets go of) one input word.</summary>
	public static void Apply(string input, bool held)
	{
		int sep = input.IndexOf('=');
		string name = sep < 0 ? input : input.Substring(0, sep), value = sep < 0 ? string.Empty : input.Substring(sep + 1);
		if (name == "mouse")
		{
			var xy = value.Split(',');
			if (held && xy.Length == 2)
				Input.SetMousePosition(new Vector3(Number(xy[0]), Number(xy[1]), 0f));
		}
		else if (name == "text")
		{
			if (held)
				Input.AddText(value.Replace("\\n", "\n").Replace("\\b", "\b"));
		}
		else if (sep > -1)
			Input.SetAxis(name, held ? Number(value) : 0f);
		else if (s_buttons.Contains(name))
			Input.SetButton(name, held);
		else if (Enum.TryParse(name, true, out KeyCode key))
			Input.SetKey(key, held);
		else if (held)
			Console.WriteLine("?? unknown input: " + input);
	}

	static float Number(string text)
	{
		return float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float value) ? value : 0f;
	}
}
