// Stand-in for Steamworks.NET and the Steam client: SteamUserStats (stats, achievements, player count, leaderboards), written from the game's calls.
using System;
using System.Collections.Generic;

namespace Steamworks
{
	public static class SteamUserStats
	{
		static readonly Dictionary<ulong, List<KeyValuePair<int, StoreEntry>>> s_downloads = new Dictionary<ulong, List<KeyValuePair<int, StoreEntry>>>();
		static ulong s_lastDownload;

		static bool On { get { return SteamStore.SignedIn; } }

		public static bool RequestCurrentStats()
		{
			if (!On) return false;
			SteamAPI.Post(new UserStatsReceived_t { m_nGameID = SteamAPI.AppId, m_eResult = EResult.k_EResultOK, m_steamIDUser = SteamUser.GetSteamID() });
			return true;
		}

		// Every name is an int stat that starts at 0.
		public static bool GetStat(string pchName, out int pData)
		{
			pData = 0;
			if (!On || pchName == null) return false;
			SteamStore.Stats.TryGetValue(pchName, out pData);
			return true;
		}

		public static bool SetStat(string pchName, int nData)
		{
			if (!On || pchName == null) return false;
			SteamStore.Stats[pchName] = nData;
			return true;
		}

		public static bool ResetAllStats(bool bAchievementsToo)
		{
			if (!On) return false;
			SteamStore.Stats.Clear();
			if (bAchievementsToo) SteamStore.Achievements.Clear();
			return true;
		}

		// Writes this user's stats and achievements to the store; newly unlocked achievements report too.
		public static bool StoreStats()
		{
			if (!On) return false;
			SteamStore.Update(d =>
			{
				StoreUser user = d.User(SteamStore.UserId);
				if (user == null) d.users.Add(user = new StoreUser { id = SteamStore.UserId, name = SteamStore.UserName });
				user.stats = new Dictionary<string, int>(SteamStore.Stats);
				user.achievements = new List<string>(SteamStore.Achievements);
			});
			SteamAPI.Post(new UserStatsStored_t { m_nGameID = SteamAPI.AppId, m_eResult = EResult.k_EResultOK });
			foreach (string name in SteamStore.Achievements)
				if (!SteamStore.StoredAchievements.Contains(name))
					SteamAPI.Post(new UserAchievementStored_t { m_nGameID = SteamAPI.AppId, m_rgchAchievementName = name });
			SteamStore.StoredAchievements = new HashSet<string>(SteamStore.Achievements);
			return true;
		}

		public static bool GetAchievement(string pchName, out bool pbAchieved)
		{
			pbAchieved = On && pchName != null && SteamStore.Achievements.Contains(pchName);
			return On && pchName != null;
		}

		public static bool SetAchievement(string pchName)
		{
			if (!On || pchName == null) return false;
			SteamStore.Achievements.Add(pchName);
			return true;
		}

		public static bool IndicateAchievementProgress(string pchName, uint nCurProgress, uint nMaxProgress)
		{
			if (!On || pchName == null) return false;
			SteamAPI.Post(new UserAchievementStored_t { m_nGameID = SteamAPI.AppId, m_rgchAchievementName = pchName, m_nCurProgress = nCurProgress, m_nMaxProgress = nMaxProgress });
			return true;
		}

		// No achievement texts are configured, so "name" and "desc" read as the API name.
		public static string GetAchievementDisplayAttribute(string pchName, string pchKey)
		{
			return On && pchName != null && (pchKey == "name" || pchKey == "desc") ? pchName : string.Empty;
		}

		public static SteamAPICall_t GetNumberOfCurrentPlayers()
		{
			if (!On) return default(SteamAPICall_t);
			return SteamAPI.Call(new NumberOfCurrentPlayers_t { m_bSuccess = 1, m_cPlayers = SteamStore.Read().users.Count });
		}

		public static SteamAPICall_t FindLeaderboard(string pchLeaderboardName)
		{
			if (!On) return default(SteamAPICall_t);
			StoreBoard board = SteamStore.Read().Board(pchLeaderboardName);
			return SteamAPI.Call(new LeaderboardFindResult_t { m_hSteamLeaderboard = new SteamLeaderboard_t(board != null ? board.id : 0), m_bLeaderboardFound = (byte)(board != null ? 1 : 0) });
		}

		public static SteamAPICall_t FindOrCreateLeaderboard(string pchLeaderboardName, ELeaderboardSortMethod eLeaderboardSortMethod, ELeaderboardDisplayType eLeaderboardDisplayType)
		{
			if (!On || string.IsNullOrEmpty(pchLeaderboardName)) return default(SteamAPICall_t);
			ulong id = 0;
			SteamStore.Update(d =>
			{
				StoreBoard board = d.Board(pchLeaderboardName);
				if (board == null)
				{
					ulong next = 1;
					foreach (StoreBoard b in d.boards) next = Math.Max(next, b.id + 1);
					d.boards.Add(board = new StoreBoard { id = next, name = pchLeaderboardName, sort = eLeaderboardSortMethod, display = eLeaderboardDisplayType });
				}
				id = board.id;
			});
			return SteamAPI.Call(new LeaderboardFindResult_t { m_hSteamLeaderboard = new SteamLeaderboard_t(id), m_bLeaderboardFound = 1 });
		}

		public static string GetLeaderboardName(SteamLeaderboard_t hSteamLeaderboard)
		{
			StoreBoard board = On ? SteamStore.Read().Board(hSteamLeaderboard.m_SteamLeaderboard) : null;
			return board != null ? board.name : string.Empty;
		}

		public static int GetLeaderboardEntryCount(SteamLeaderboard_t hSteamLeaderboard)
		{
			StoreBoard board = On ? SteamStore.Read().Board(hSteamLeaderboard.m_SteamLeaderboard) : null;
			return board != null ? board.entries.Count : 0;
		}

		// ForceUpdate replaces the user's entry; KeepBest keeps the better score per the board's sort.
		public static SteamAPICall_t UploadLeaderboardScore(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardUploadScoreMethod eLeaderboardUploadScoreMethod, int nScore, int[] pScoreDetails, int cScoreDetailsCount)
		{
			if (!On) return default(SteamAPICall_t);
			LeaderboardScoreUploaded_t result = new LeaderboardScoreUploaded_t { m_hSteamLeaderboard = hSteamLeaderboard, m_nScore = nScore };
			SteamStore.Update(d =>
			{
				StoreBoard board = d.Board(hSteamLeaderboard.m_SteamLeaderboard);
				if (board == null) return;
				ulong user = SteamStore.UserId;
				StoreEntry entry = board.entries.Find(e => e.user == user);
				result.m_nGlobalRankPrevious = board.RankOf(user);
				bool ascending = board.sort == ELeaderboardSortMethod.k_ELeaderboardSortMethodAscending;
				bool better = entry == null || (ascending ? nScore < entry.score : nScore > entry.score);
				if (entry == null || better || eLeaderboardUploadScoreMethod == ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodForceUpdate)
				{
					if (entry == null) board.entries.Add(entry = new StoreEntry { user = user });
					if (result.m_nGlobalRankPrevious == 0 || entry.score != nScore) { entry.seq = ++d.uploads; result.m_bScoreChanged = 1; }
					entry.score = nScore;
					int count = Math.Max(0, Math.Min(Math.Min(cScoreDetailsCount, pScoreDetails != null ? pScoreDetails.Length : 0), 64));
					entry.details = new int[count];
					if (count > 0) Array.Copy(pScoreDetails, entry.details, count);
				}
				result.m_nGlobalRankNew = board.RankOf(user);
				result.m_bSuccess = 1;
			});
			return SteamAPI.Call(result);
		}

		// Global: ranks nRangeStart..nRangeEnd from 1; GlobalAroundUser: offsets from the user's rank, none without an entry.
		public static SteamAPICall_t DownloadLeaderboardEntries(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardDataRequest eLeaderboardDataRequest, int nRangeStart, int nRangeEnd)
		{
			if (!On) return default(SteamAPICall_t);
			StoreBoard board = SteamStore.Read().Board(hSteamLeaderboard.m_SteamLeaderboard);
			List<KeyValuePair<int, StoreEntry>> rows = new List<KeyValuePair<int, StoreEntry>>();
			if (board != null)
			{
				List<StoreEntry> ranked = board.Ranked();
				int first = nRangeStart, last = nRangeEnd;
				if (eLeaderboardDataRequest == ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser)
				{
					int rank = ranked.FindIndex(e => e.user == SteamStore.UserId) + 1;
					first = rank == 0 ? 1 : rank + nRangeStart;
					last = rank == 0 ? 0 : rank + nRangeEnd;
				}
				for (int r = Math.Max(first, 1); r <= Math.Min(last, ranked.Count); r++)
					rows.Add(new KeyValuePair<int, StoreEntry>(r, ranked[r - 1]));
			}
			ulong handle = ++s_lastDownload;
			s_downloads[handle] = rows;
			return SteamAPI.Call(new LeaderboardScoresDownloaded_t { m_hSteamLeaderboard = hSteamLeaderboard, m_hSteamLeaderboardEntries = new SteamLeaderboardEntries_t(handle), m_cEntryCount = rows.Count });
		}

		public static bool GetDownloadedLeaderboardEntry(SteamLeaderboardEntries_t hSteamLeaderboardEntries, int index, out LeaderboardEntry_t pLeaderboardEntry, int[] pDetails, int cDetailsMax)
		{
			pLeaderboardEntry = default(LeaderboardEntry_t);
			List<KeyValuePair<int, StoreEntry>> rows;
			if (!s_downloads.TryGetValue(hSteamLeaderboardEntries.m_SteamLeaderboardEntries, out rows) || index < 0 || index >= rows.Count) return false;
			StoreEntry entry = rows[index].Value;
			pLeaderboardEntry.m_steamIDUser = new CSteamID(entry.user);
			pLeaderboardEntry.m_nGlobalRank = rows[index].Key;
			pLeaderboardEntry.m_nScore = entry.score;
			pLeaderboardEntry.m_cDetails = entry.details.Length;
			int copy = Math.Max(0, Math.Min(Math.Min(cDetailsMax, pDetails != null ? pDetails.Length : 0), entry.details.Length));
			if (copy > 0) Array.Copy(entry.details, pDetails, copy);
			return true;
		}
	}
}
