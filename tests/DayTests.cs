using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;

public class DayTests
{
	/// <summary>
	/// Reads a private GameManager field. A null target reads a static one.
	/// </summary>
	static object Field(object target, string name) => typeof(GameManager).GetField(name, BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance).GetValue(target);

	static void Die()
	{
		// 1000 damage to the critical part ends the run, so the summary with RESTART must follow.
		Scene.body.m_critical.OnDamage(null, 1000f, 0);
		Assert.True(Play.Until(() => Play.Shows("RESTART [ESC]"), 15), "no summary: " + Play.Text);
	}

	static void Start(string user, long daySeconds = 86400, string keepDir = null)
	{
		Play.Start(user, daySeconds, keepDir: keepDir);
		Assert.False(Play.Shows("WARNING"), Play.Text);
	}

	static void Wait() => Assert.True(Play.Until(() => !SteamInterface.IsBusy(), 5));

	// The day comes from the server; runs of two users on today's board are listed by score with names at the next start.
	[Fact]
	public void StartScreen()
	{
		Start("ann");
		string day = Play.server.DayFields();
		Assert.StartsWith("dayID=" + Scene.game.m_dayID + ";", day);
		Assert.Contains("dayEnd=" + Field(null, "s_dayEndTime") + ";", day);
		Assert.True(Play.Shows("NEW DAY AND RANK UPGRADE IN") && Play.Shows("[TIP]"), Play.Text);
		Play.Launch();
		Die();
		// Keeping Play.dir keeps the saved boards and stats, so both runs land on one day's board.
		Start("bob", keepDir: Play.dir);
		Play.Launch();
		Assert.True(Play.Until(() => GameManager.shotsAccuracy > 0, 10, "shoot"));
		Die();
		Start("ann", keepDir: Play.dir);
		var lines = Play.Lines.ToList();
		// Names are listed in upper case. The rule is that bob ranks above ann.
		int bob = lines.IndexOf("#1 BOB"), ann = lines.IndexOf("#2 ANN");
		Assert.True(bob >= 0 && ann > bob, Play.Text);
	}

	// Thrust starts the run: day-seeded table, waves reset, easy start, takeoff hint; "battleship" gives the hard start.
	[Fact]
	public void Launch()
	{
		Start("eve");
		Wave.waveID = 5;
		// With s_client cleared, Launch must still write nothing to stderr.
		typeof(BaseUnit).GetField("s_client", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		var errors = new StringWriter();
		var stderr = System.Console.Error;
		System.Console.SetError(errors);
		try { Play.Launch(); }
		finally { System.Console.SetError(stderr); }
		Assert.Equal("", errors.ToString());
		Assert.Equal(0, Wave.waveID);
		Assert.True(Scene.firstWave.gameObject.activeSelf);
		Assert.False(Scene.upgradeBody.gameObject.activeSelf);
		int[] table = (int[])Field(Scene.game, "m_randomNumber");
		// Reseeding with the day ID must reproduce the table's first entry, so the table is drawn
		// from the day seed.
		UnityEngine.Random.seed = Scene.game.m_dayID;
		Assert.Equal(UnityEngine.Random.Range(0, int.MaxValue), table[0]);
		Assert.True(Play.Until(() => Play.Shows("TO TAKEOFF"), 5), Play.Text);
		Start("eve");
		// Set after Start and before Launch, so Launch sees the achievement.
		SteamInterface.SetAchievement("battleship");
		Play.Launch();
		Assert.True(Scene.firstWave.gameObject.activeSelf && Scene.upgradeBody.gameObject.activeSelf);
	}

	// "DAY OVER" ends the run, the summary shows, the score is on the day's board; RESTART reloads and the new day grants the rank.
	[Fact]
	public void EndOfRun()
	{
		// A 3-second day lets DAY OVER end the run quickly.
		Start("cy", 3);
		Play.Launch();
		while (GameManager.dayTimeLeft > 0)
			Thread.Sleep(20);
		Assert.True(Play.Until(() => Play.Shows("RESTART [ESC]"), 15), Play.Text);
		foreach (var line in new[] { "DAY OVER", "SCORE", "0.00", "KILLS", "TIME", "LEVEL", "MK I" })
			Assert.Contains(line, Play.Lines);
		var steam = UnityEngine.Object.FindObjectsOfType<SteamInterface>().Single();
		Play.Press("escape");
		Play.Screen();
		// After the reload there is still exactly one SteamInterface, and it is the same object.
		Assert.Same(steam, UnityEngine.Object.FindObjectsOfType<SteamInterface>().Single());
		Assert.Contains("#1 CY", Play.Lines);
		Assert.Contains("> FINISH THE DAY #1 [+100]", Play.Lines);
		Assert.True(SteamInterface.GetAchievement("furious"));
		Assert.True(SteamInterface.DownloadScores("ranking", 0, 0, true));
		Wait();
		// The +100 for finishing first shows up as the ranking score.
		Assert.Equal(100, SteamInterface.GetScore(0).score);
	}

	// Stats add/reset/upload, achievements, board create/upload/download around the user, user names.
	[Fact]
	public void SteamCalls()
	{
		Start("dee");
		Assert.Equal(5, SteamInterface.SetStat("jets", 5));
		// SetStat adds: 5 then 3 gives 8. ResetStat returns the value it sets.
		Assert.Equal(8, SteamInterface.SetStat("jets", 3));
		Assert.Equal(2, SteamInterface.ResetStat("sniped", 2));
		SteamInterface.SetAchievement("ace");
		SteamInterface.UploadStats();
		SteamInterface.FindLeaderboard("test", true);
		Wait();
		Assert.True(SteamInterface.UploadScore("test", 42, new[] { 7, 9 }, 2));
		Wait();
		Assert.True(SteamInterface.DownloadScores("test", -1, 1, true));
		Wait();
		var score = SteamInterface.GetScoreUser();
		// Position 1 on the board. Detail 1 is 9 from {7, 9} with a count of 2.
		Assert.Equal(new[] { 42, 1, 9 }, new[] { score.score, score.position, score.GetDetail(1) });
		Assert.Equal("dee", SteamInterface.GetUserName(score.playerID));
		Assert.Equal("test", SteamInterface.leaderboardName);
		Start("dee", keepDir: Play.dir);
		Assert.Equal(new[] { 8, 2 }, new[] { SteamInterface.GetStat("jets"), SteamInterface.GetStat("sniped") });
		Assert.True(SteamInterface.GetAchievement("ace"));
		Assert.Equal("dee", SteamInterface.GetUserName());
	}

	// Rule: RandomRange with equal bounds, min > max and a plain range.
	[Fact]
	public void RandomRangeBounds()
	{
		Start("gus");
		Play.Launch();
		Assert.Equal(5, GameManager.RandomRange(5, 5));
		// Swapped bounds act like (4, 10): the upper bound is excluded, giving 4..9. 300 draws are
		// enough to see all six values.
		var swapped = Enumerable.Range(0, 300).Select(_ => GameManager.RandomRange(10, 4)).ToList();
		Assert.Equal(Enumerable.Range(4, 6), swapped.Distinct().OrderBy(v => v));
		var plain = Enumerable.Range(0, 300).Select(_ => GameManager.RandomRange(-3, 3)).ToList();
		Assert.Equal(Enumerable.Range(-3, 6), plain.Distinct().OrderBy(v => v));
	}

	// Rule: ProcessServerMessage takes the server's day, zeroes a bad value, skips unknown keys and text after the last ';'.
	[Fact]
	public void ServerMessage()
	{
		Start("hal");
		var form = new WWWForm();
		form.AddField("getDay", 1);
		var answer = new WWW(Play.server.url, form);
		Assert.True(Play.Until(() => answer.isDone, 10));
		var process = typeof(GameManager).GetMethod("ProcessServerMessage", BindingFlags.NonPublic | BindingFlags.Instance);
		Scene.game.m_dayID = 0;
		process.Invoke(Scene.game, new object[] { answer });
		Assert.StartsWith("dayID=" + Scene.game.m_dayID + ";", Play.server.DayFields());
		// A bad dayID or dayStart gives 0 and "odd" is skipped. The "dayEnd=5" after the last ';'
		// is ignored, so about 100 seconds stay left.
		typeof(WWW).GetField("m_text", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(answer, "dayID=x;odd=3;dayStart=x;dayEnd=" + (GameManager.systemTime + 100) + ";dayEnd=5");
		process.Invoke(Scene.game, new object[] { answer });
		Assert.Equal(0, Scene.game.m_dayID);
		Assert.Equal(0, Field(null, "s_dayStartTime"));
		Assert.InRange(GameManager.dayTimeLeft, 98, 100);
	}

	// Rule: without Steam the start screen warns and stats calls return 0; Score.GetDetail reads 0 outside detailsCount.
	[Fact]
	public void SteamOff()
	{
		Play.Start("ivy", steamOff: true);
		Assert.True(Play.Shows("WARNING: STEAM ERROR - NO LEADERBOARDS"), Play.Text);
		Assert.Equal(0, SteamInterface.SetStat("kills", 5));
		Assert.Equal(0, SteamInterface.ResetStat("kills", 5));
		var score = new SteamInterface.Score { detailsCount = 2, details = new[] { 1, 2, 3, 4, 5, 6, 7, 8 } };
		// Only indices below detailsCount (2) are read. -1, 2 and 8 give 0.
		Assert.Equal(new[] { 0, 1, 2, 0, 0 }, new[] { -1, 0, 1, 2, 8 }.Select(score.GetDetail));
	}

	// Rule: the last day's position gives +100/+50/+25/+5/+1, plus one per hundred kills and a played day.
	[Fact]
	public void RankUpgradeTiers()
	{
		Start("fay");
		ulong id = SteamInterface.GetUserID();
		string dir = Play.dir;
		foreach (var (pos, bonus) in new[] { (1, 100), (3, 50), (10, 25), (100, 5), (101, 1) })
		{
			// Entries 1..pos, with this user last at position pos. The other users take ids
			// 1..pos-1.
			var rows = Enumerable.Range(1, pos).Select(i => $"{{\"user\":{(i == pos ? id : (ulong)i)},\"score\":{1000 - i},\"details\":[],\"seq\":{i}}}");
			// The board "day7" matches the stats' dayID 7, and a dayEndTime of 1 is already past.
			// Each pass rewrites the file.
			File.WriteAllText(Path.Combine(dir, "steam.json"), $"{{\"users\":[{{\"id\":{id},\"name\":\"fay\",\"stats\":{{\"statsVersion\":3,\"dayID\":7,\"dayEndTime\":1,\"dayKills\":250,\"daysPlayed\":9}},\"achievements\":[]}}],"
				+ $"\"boards\":[{{\"id\":2,\"name\":\"day7\",\"sort\":\"k_ELeaderboardSortMethodDescending\",\"display\":\"k_ELeaderboardDisplayTypeNumeric\",\"entries\":[{string.Join(",", rows)}]}}],\"uploads\":{pos}}}");
			Start("fay", keepDir: dir);
			Assert.Contains($"> FINISH THE DAY #{pos} [+{bonus}]", Play.Lines);
			Assert.Contains("> 250 KILLS [+2]", Play.Lines);
			// 250 kills give +2 rank. daysPlayed goes from 9 to 10, and dayKills moves into kills.
			Assert.Equal(new[] { bonus + 2, 10, 250, 0 }, new[] { "rank", "daysPlayed", "kills", "dayKills" }.Select(SteamInterface.GetStat));
			// Only positions 2 to 10 earn "elite".
			Assert.Equal(pos > 1 && pos <= 10, SteamInterface.GetAchievement("elite"));
			Assert.True(SteamInterface.GetAchievement("veteran"));
		}
	}
}
