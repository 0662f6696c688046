// Stand-in for the Steam client's servers: users, stats, achievements and leaderboards kept in STANDIN_DIR/steam.json, written from the game's calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;

namespace Steamworks
{
	internal sealed class StoreUser
	{
		public ulong id;
		public string name;
		public Dictionary<string, int> stats = new Dictionary<string, int>();
		public List<string> achievements = new List<string>();
	}

	internal sealed class StoreEntry
	{
		public ulong user;
		public int score;
		public int[] details = new int[0];
		public long seq; // upload order, breaks ties
	}

	internal sealed class StoreBoard
	{
		public ulong id;
		public string name;
		public ELeaderboardSortMethod sort;
		public ELeaderboardDisplayType display;
		public List<StoreEntry> entries = new List<StoreEntry>();

		// Entries in rank order: by score per the sort method, ties by earlier upload.
		public List<StoreEntry> Ranked()
		{
			List<StoreEntry> list = new List<StoreEntry>(entries);
			int sign = sort == ELeaderboardSortMethod.k_ELeaderboardSortMethodAscending ? 1 : -1;
			list.Sort((a, b) => a.score != b.score ? sign * a.score.CompareTo(b.score) : a.seq.CompareTo(b.seq));
			return list;
		}

		public int RankOf(ulong user) { return Ranked().FindIndex(e => e.user == user) + 1; }
	}

	internal sealed class StoreData
	{
		public List<StoreUser> users = new List<StoreUser>();
		// The app's own board, set up once on Steam's side rather than by the game: "ranking" holds each player's rank.
		public List<StoreBoard> boards = new List<StoreBoard> { new StoreBoard { id = 1, name = "ranking", sort = ELeaderboardSortMethod.k_ELeaderboardSortMethodDescending, display = ELeaderboardDisplayType.k_ELeaderboardDisplayTypeNumeric } };
		public long uploads;

		public StoreUser User(ulong id) { return users.Find(u => u.id == id); }
		public StoreBoard Board(ulong id) { return boards.Find(b => b.id == id); }
		public StoreBoard Board(string name) { return boards.Find(b => b.name == name); }
	}

	// The store file and the signed-in user's session (stats and achievements held until StoreStats).
	internal static class SteamStore
	{
		static readonly JsonSerializerOptions s_json = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true, Converters = { new JsonStringEnumConverter() } };
		static string s_path;

		public static ulong UserId;
		public static string UserName;
		public static bool SignedIn;
		public static Dictionary<string, int> Stats = new Dictionary<string, int>();
		public static HashSet<string> Achievements = new HashSet<string>();
		public static HashSet<string> StoredAchievements = new HashSet<string>();

		public static ulong IdOf(string name)
		{
			uint h = 2166136261; // FNV-1a over the UTF-8 name
			foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name)) { h ^= b; h *= 16777619; }
			return 76561197960265728UL + (h & 0x7FFFFFFFu);
		}

		public static void SignIn(string dir, string name)
		{
			s_path = Path.Combine(dir, "steam.json");
			UserId = IdOf(name);
			UserName = name;
			StoreUser user = null;
			Update(d =>
			{
				user = d.User(UserId);
				if (user == null) d.users.Add(user = new StoreUser { id = UserId });
				user.name = name;
			});
			Stats = new Dictionary<string, int>(user.stats);
			Achievements = new HashSet<string>(user.achievements);
			StoredAchievements = new HashSet<string>(user.achievements);
			SignedIn = true;
		}

		public static void SignOut() { SignedIn = false; Stats.Clear(); Achievements.Clear(); StoredAchievements.Clear(); }

		public static StoreData Read()
		{
			if (!File.Exists(s_path)) return new StoreData();
			return JsonSerializer.Deserialize<StoreData>(File.ReadAllText(s_path), s_json) ?? new StoreData();
		}

		// Read, change and write the file under a lock, so several processes can share it.
		public static void Update(Action<StoreData> change)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(s_path));
			using (FileStream lk = Lock())
			{
				StoreData d = Read();
				change(d);
				string tmp = s_path + ".tmp";
				File.WriteAllText(tmp, JsonSerializer.Serialize(d, s_json));
				File.Move(tmp, s_path, true);
			}
		}

		static FileStream Lock()
		{
			for (int i = 0; ; i++)
			{
				try { return new FileStream(s_path + ".lock", FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None); }
				catch (IOException) when (i < 500) { Thread.Sleep(10); }
			}
		}
	}
}
