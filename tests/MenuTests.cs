using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class MenuTests
{
	/// <summary>
	/// Walks up the base types because a private member declared on a base type is not returned by
	/// GetField or GetMethod on a derived type. At each level a field wins over a method. If the
	/// name exists nowhere, t reaches null and the next GetField throws NullReferenceException.
	/// </summary>
	static object Priv(object o, string name)
	{
		for (var t = o.GetType(); ; t = t.BaseType)
		{
			var f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
			if (f != null)
				return f.GetValue(o);
			var m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic);
			if (m != null)
				return m.Invoke(o, new object[m.GetParameters().Length]);
		}
	}

	static void Hover(string text)
	{
		// First throws if no element's text starts with the given text.
		var e = Object.FindObjectsOfType<HUDElement>().First(h => h.text.StartsWith(text));
		// Hovering needs the element's BoxCollider, which may be added after the element appears.
		Assert.True(Play.Until(() => e.GetComponent<BoxCollider>() != null, 3), text);
		Play.Aim(e.transform.position);
		Play.Frames(2);
	}

	static void Click(string text)
	{
		Hover(text);
		Play.Press("shoot");
	}

	/// <summary>
	/// Holds keyboardY for three frames, then releases it for one so that the next push starts a
	/// fresh step.
	/// </summary>
	static void Step()
	{
		Play.Frames(3, "keyboardY=1");
		Play.Frames(1);
	}

	[Fact] // Escape opens the menu of fresh lines; keyboardY steps once per push; shoot clicks on its press edge; hovering selects
	public void Menu()
	{
		Play.Start();
		Play.Launch();
		// Shoot is held from the frame the menu opens, so no press edge reaches the new lines and
		// nothing is clicked.
		Play.Frames(1, "escape", "shoot");
		Play.Frames(60, "shoot");
		Assert.True(Play.Shows("RESUME [ESC]") && Play.Shows("RESTART [R]") && Play.Shows("CREDITS"), Play.Text);
		Assert.All(Object.FindObjectsOfType<HUDElement>(), e => Assert.Same(e.transform, e.m_text.transform.parent));
		Assert.Equal("", Scene.hud.m_textBig.text);
		// Ten held frames must count as one step only.
		Play.Frames(10, "keyboardY=1");
		Play.Frames(1);
		Step();
		Play.Press("shoot");
		Assert.True(Play.Shows("REBIND AXES"), Play.Text);
		var root = Scene.hud.m_textRoot;
		// Lines stack toward lower z. Each must sit at least the previous line's height below it,
		// with 0.01 of overlap allowed.
		for (int i = 1; i < root.childCount; i++)
			Assert.True(root.GetChild(i).localPosition.z <= root.GetChild(i - 1).localPosition.z - root.GetChild(i - 1).GetComponent<HUDElement>().height + 0.01f, "line " + i + " overlaps");
		Click("MENU");
		Assert.True(Play.Shows("RESUME [ESC]"), Play.Text);
		Play.Press("escape");
		Assert.True(GameManager.isActive && !Play.Shows("RESUME"), Play.Text);
	}

	[Fact] // Resolution, vsync and quality buttons show, apply and keep their new value for the next start
	public void Options()
	{
		Play.Start();
		Play.Press("escape");
		Click("OPTIONS");
		Click("RESOLUTION");
		Click("Fantastic");
		Click("VSYNC");
		Assert.True(Play.Shows("RESOLUTION:854x480") && Play.Shows("VSYNC:OFF") && Play.Shows("Fastest"), Play.Text);
		Assert.Equal((854, 480, 0, 0, 60), (Screen.width, Screen.height, QualitySettings.vSyncCount, QualitySettings.GetQualityLevel(), Application.targetFrameRate));
		// This is changed in memory so that the restart has to restore VSYNC:OFF from the kept
		// settings.
		QualitySettings.vSyncCount = 1;
		// keepDir reuses the same data directory, so saved options survive the restart.
		Play.Start(keepDir: Play.dir);
		Play.Press("escape");
		Click("OPTIONS");
		Assert.True(Play.Shows("RESOLUTION:854x480") && Play.Shows("VSYNC:OFF") && Play.Shows("Fastest"), Play.Text);
	}

	[Fact] // Gamepad and gamepad cursor toggles, rebinding an axis by moving it, escape keeps the old axis, all kept
	public void Controls()
	{
		Play.Start();
		Play.Press("escape");
		Play.Frames(40);
		Step();
		Play.Press("shoot");
		Play.Frames(60);
		Step();
		Play.Frames(10, "shoot");
		Step();
		Play.Press("shoot");
		Assert.True(Play.Shows("GAMEPAD:DISABLED") && Play.Shows("GAMEPAD CURSOR:OFF"), Play.Text);
		Step();
		Play.Press("shoot");
		Play.Frames(40);
		Step();
		Play.Press("shoot");
		Assert.True(Play.Shows("THRUST HORIZONTAL:[MOVE AXIS]"), Play.Text);
		// Moving joyAxis4 while THRUST HORIZONTAL waits for an axis binds it.
		Play.Frames(2, "joyAxis4=1");
		Step();
		Play.Press("shoot");
		// Escape cancels the vertical rebind, so joyAxisY is kept.
		Play.Press("escape");
		Assert.True(Play.Shows("THRUST HORIZONTAL:[JOYAXIS4]") && Play.Shows("THRUST VERTICAL:[JOYAXISY]") && Play.Shows("REBIND GAMEPAD"), Play.Text);
		Play.Start(keepDir: Play.dir);
		Assert.Equal("joyAxis4 joyAxisY", Scene.input.m_joyThrustH + " " + Scene.input.m_joyThrustV);
		Assert.Equal("GAMEPAD:DISABLED GAMEPAD CURSOR:OFF", InputController.GetGamepad() + " " + InputController.GetShowCursor());
	}

	[Fact] // The credits screen from the menu, and its button back to the menu
	public void Credits()
	{
		Play.Start();
		Play.Press("escape");
		Click("CREDITS");
		Assert.True(Play.Shows("> DEVELOPED BY ALEX STONE") && Play.Shows("SPECIAL THANKS") && !Play.Shows("RESUME"), Play.Text);
		Click("MENU");
		Assert.True(Play.Shows("RESUME [ESC]") && !Play.Shows("SPECIAL THANKS"), Play.Text);
	}

	[Fact] // Music plays in a run at its volume and M toggles it; SoundManager draws variants and pitch; HUD selection sound
	public void Sound()
	{
		Play.Start();
		var music = Scene.music.GetComponent<AudioSource>();
		Assert.False(music.isPlaying);
		Play.Launch();
		Assert.True(music.isPlaying);
		Assert.Equal(0.6f, music.volume, 3);
		Play.Press("M");
		Assert.False(music.isPlaying);
		Play.Press("M");
		Assert.True(music.isPlaying);
		var pitches = new HashSet<float>();
		for (int i = 0; i < 20; i++)
		{
			SoundManager.Play("explosion", Scene.player);
			// With 20 draws, more than five distinct pitches must appear, all within 0.8 to 1.2.
			pitches.Add((float)Priv(Scene.player, "m_audioPitch"));
		}
		Assert.True(pitches.Count > 5 && pitches.Min() >= 0.8f && pitches.Max() <= 1.2f, string.Join(" ", pitches));
		Assert.False(Scene.hud.m_audio.isPlaying);
		Play.Press("escape");
		Assert.True(Scene.hud.m_audio.isPlaying && !music.isPlaying);
	}

	[Fact] // H hides the HUD, F5 writes the next free screenshotN.jpg, the restart button reloads the level
	public void Hotkeys()
	{
		Play.Start();
		Play.Press("H");
		Assert.False(Play.Shows("TO LAUNCH"), Play.Text);
		Play.Press("F5");
		Play.Press("F5");
		string shot = Application.persistentDataPath + "/screenshot";
		Assert.True(File.Exists(shot + "0.jpg") && File.Exists(shot + "1.jpg") && !File.Exists(shot + "2.jpg"));
		var game = Scene.game;
		Play.Press("restart");
		Assert.True(Play.Until(() => Play.Shows("TO LAUNCH"), 20), Play.Text);
		// A new GameManager instance shows the level was reloaded and not just reset.
		Assert.NotSame(game, Scene.game);
	}

	[Fact] // HUDTimer counts down, HUDSprite frames; after death HUDTextInput (backspace, Enter) sends a name to a HUDBoard row
	public void HudWidgets()
	{
		Play.Start();
		var timer = Object.FindObjectsOfType<HUDTimer>().Single().m_text;
		// One frame lets the timer write its first text before it is read.
		Play.Frames(1);
		string before = timer.text;
		Play.Frames(90);
		Assert.Matches(@"^\d\d:\d\d:\d\d$", before);
		Assert.True(TimeSpan.Parse(timer.text) < TimeSpan.Parse(before), before + " " + timer.text);
		Play.Launch();
		var cursor = Scene.input.m_cursor;
		var meshes = new HashSet<Mesh>();
		Input.SetMousePosition(new Vector3(1200f, 700f, 0f));
		for (int i = 0; i < 30; i++)
		{
			Play.Frames(1);
			meshes.Add(cursor.m_meshFilter.mesh);
		}
		// The cursor must alternate between frames 4 and 5 only.
		Assert.True(meshes.SetEquals(new[] { cursor.m_frames[4], cursor.m_frames[5] }), meshes.Count.ToString());
		Scene.body.m_critical.OnDamage(null, 1000f, 0);
		Assert.True(Play.Until(() => Scene.textInput.gameObject.activeInHierarchy, 2), Play.Text);
		// The backspace removes the X, leaving QZ.
		foreach (var s in new[] { "QZ", "X", "\b" })
		{
			Input.AddText(s);
			Play.Frames(1);
		}
		// The trailing '|' is the input caret.
		Assert.Equal("QZ", Scene.textInput.m_text.text.TrimEnd('|'));
		Input.AddText("\n");
		Play.Frames(1);
		Assert.Equal(Color.yellow, Object.FindObjectsOfType<TextMesh>().Single(t => t.text == "1. QZ").color);
		Assert.False(Scene.textInput.gameObject.activeSelf);
	}

	[Fact] // rule: InputController cursor (0..2, with its sprite frame), camTarget and zoom options wrap and are kept
	public void InputOptionCycles()
	{
		Play.Start(waitForScreen: false);
		string seen = "";
		for (int i = 0; i < 3; i++)
		{
			InputController.CycleCursor();
			InputController.CycleCamTarget();
			InputController.CycleZoom();
			seen += " " + InputController.GetCursor() + Scene.input.m_cursor.frame + InputController.GetCamTarget() + InputController.GetZoom();
		}
		Assert.Equal(" CURSOR:DOT0CAMTARGET:DIRECTIONZOOM:STATIC CURSOR:PREDATOR2CAMTARGET:CURSORZOOM:CINEMATIC CURSOR:CROSS4CAMTARGET:MIXEDZOOM:STATIC", seen);
		Assert.Equal((2, 2, 1), (PlayerPrefs.GetInt("cursor"), PlayerPrefs.GetInt("camTarget"), PlayerPrefs.GetInt("zoom")));
		// Frame 6 must still show m_frames[4].
		Scene.input.m_cursor.frame = 6;
		Assert.Same(Scene.input.m_cursor.m_frames[4], Scene.input.m_cursor.m_meshFilter.mesh);
	}

	[Fact] // rule: post-process cycles FULL, OFF, MIN, MED switching image effects (unknown values count as FULL); camera shake wraps
	public void CamOptionCycles()
	{
		Play.Start(waitForScreen: false);
		var cam = Scene.cam;
		string seen = CamController.GetPostProcess() + " " + CamController.GetCamShake();
		for (int i = 0; i < 4; i++)
		{
			CamController.CyclePostProcess();
			CamController.CycleCamShake();
			seen += " " + CamController.GetPostProcess() + (cam.m_bloom.enabled ? 1 : 0) + (cam.m_AA.enabled ? 1 : 0) + (cam.m_vignette.enabled ? 1 : 0) + CamController.GetCamShake();
		}
		Assert.Equal("POSTPROCESS:FULL CAMSHAKE:HALF POSTPROCESS:OFF000CAMSHAKE:NORMAL POSTPROCESS:MIN100CAMSHAKE:OFF POSTPROCESS:MED110CAMSHAKE:HALF POSTPROCESS:FULL111CAMSHAKE:NORMAL", seen);
		Assert.Equal(1, PlayerPrefs.GetInt("camShake"));
		// An unknown stored value reads as FULL, and cycling from it moves to OFF, which is stored
		// as 1.
		PlayerPrefs.SetInt("pp", 7);
		Assert.Equal("POSTPROCESS:FULL", CamController.GetPostProcess());
		CamController.CyclePostProcess();
		Assert.Equal(1, PlayerPrefs.GetInt("pp"));
	}

	[Fact] // rule: resolution steps 854x480, 1280x720, native fullscreen; sound and music volumes wrap 10 to OFF; blinkInterval clamps to 1..10
	public void OptionWraps()
	{
		Play.Start(waitForScreen: false);
		string res = "";
		for (int i = 0; i < 3; i++)
		{
			Priv(Scene.game, "CycleResolution");
			res += " " + Priv(Scene.game, "GetResolution");
		}
		Assert.Equal(" RESOLUTION:854x480 RESOLUTION:1280x720 RESOLUTION:1920x1080(F)", res);
		Priv(Scene.game, "CycleVolume");
		// One cycle from the starting volume wraps to OFF, which mutes the listener and stores 0.
		Assert.Equal((0f, "SOUND:OFF", 0), (AudioListener.volume, Priv(Scene.game, "GetVolume"), PlayerPrefs.GetInt("volume", -1)));
		Assert.False(Scene.hud.m_audio.isPlaying);
		Priv(Scene.game, "CycleVolume");
		Assert.True(Priv(Scene.game, "GetVolume").Equals("SOUND:10%") && Scene.hud.m_audio.isPlaying);
		for (int i = 0; i < 5; i++)
			Music.CycleVolume();
		// Five music cycles reach OFF, which stores 0 and disables the music source.
		Assert.Equal(("MUSIC:OFF", 0), (Music.GetVolume(), PlayerPrefs.GetInt("music2", -1)));
		Assert.False(Scene.music.GetComponent<AudioSource>().enabled);
		var e = Scene.hud.m_text;
		// Select is lazy: Assert.Equal enumerates it, running each set and get in turn, so 0
		// becomes 1, 99 becomes 10 and 4 stays 4.
		var clamped = new[] { 0, 99, 4 }.Select(v => { e.blinkInterval = v; return e.blinkInterval; });
		Assert.Equal(new[] { 1, 10, 4 }, clamped);
	}
}
