/*
 * Wraps the Steamworks stats, leaderboard and friends calls in static methods that all work
 * through one persistent instance. Reading initializing creates that instance if needed and
 * requests the current stats. The stats-received callback then marks it ready, and until then the
 * static calls return a neutral value or do nothing. A leaderboard must be found with
 * FindLeaderboard before UploadScore or DownloadScores can use it, because both look up cached
 * handles by name. Asynchronous replies arrive through the registered callbacks, which fill the
 * player count, the cached boards and the downloaded rows that the static getters read.
 */
using UnityEngine;
using System.Collections.Generic;

using Steamworks;

[DisallowMultipleComponent]
public class SteamInterface : MonoBehaviour
{
	const int STATS_VERSION = 3; // Remember to change the stats in SteamWorks!!

	static SteamInterface s_me = null;

	/// <summary>
	/// One downloaded leaderboard row. The details buffer holds up to eight extra values, and only
	/// the first detailsCount of them are filled.
	/// </summary>
	public class Score
	{
		public int position;
		public int score;
		public int detailsCount;
		public ulong playerID;
		public int[] details = new int[8];

		public int GetDetail (int index)
		{
			// Indices outside the filled range give 0. With detailsCount 3, GetDetail(5) returns 0
			// rather than an unfilled slot.
			return (index > -1 && index < detailsCount) ? details[index] : 0;
		}
	}

	/// <summary>
	/// Start-up state: 0 means stats are not yet requested, 1 means requested and waiting, and 2
	/// means a stats callback has arrived.
	/// </summary>
	int m_initialized = 0;
	/// <summary>
	/// Becomes false only when a stats store reports no connection.
	/// </summary>
	bool m_isOnline = true;
	bool m_steamOverlay = false;
	/// <summary>
	/// Unscaled time after which a pending stats request no longer counts as initializing.
	/// </summary>
	float m_timeOut;

	/// <summary>
	/// Registered in OnEnable, each of these routes a Steam event or an asynchronous reply to the
	/// matching handler below.
	/// </summary>
	Callback<UserStatsUnloaded_t> m_userStatsUnloaded;

	Callback<UserStatsReceived_t>		m_userStatsReceived;
	Callback<UserStatsStored_t>			m_userStatsStored;
	Callback<UserAchievementStored_t>	m_userAchievementStored;
	Callback<PersonaStateChange_t>		m_personaStateChange;

	/// <summary>
	/// Each one is bound to a single API call by Set. IsBusy reads IsActive on each of them to see
	/// whether a reply is still pending.
	/// </summary>
	CallResult<NumberOfCurrentPlayers_t>		m_numberOfCurrentPlayers;
	CallResult<LeaderboardFindResult_t>			m_leaderboardFindResult;
	CallResult<LeaderboardScoresDownloaded_t>	m_leaderboardScoresDownloaded;
	CallResult<LeaderboardScoreUploaded_t>		m_leaderboardScoreUploaded;

	Callback<GameOverlayActivated_t> m_steamOverlayActivated;

	public int m_activePlayers = 0;
	public int m_leaderboardEntries = 0;
	public string m_leaderboardName = string.Empty;

	/// <summary>
	/// Handles of leaderboards already found, matched by the name Steam reports for them. Clear
	/// keeps them.
	/// </summary>
	List<SteamLeaderboard_t>		m_leaderboards = new List<SteamLeaderboard_t>();
	/// <summary>
	/// Rows from the latest download, replaced on each LeaderboardScoresDownloaded.
	/// </summary>
	List<Score>						m_scores = new List<Score>();

	public static bool		initialized	{ get { return s_me ? (s_me.m_initialized > 1) : false; } }
	/// <summary>
	/// Creates the persistent instance on first read. Callers can poll this until it turns false
	/// and then check initialized.
	/// </summary>
	public static bool		initializing	{ get { SteamInterface me = s_me ?? new GameObject("SteamInterface").AddComponent<SteamInterface>(); return me.Initializing(); } }
	public static bool		steamInitialized	{ get { return SteamManager.Initialized; } }

	public static bool		isOffline	{ get { return s_me ? (!s_me.m_isOnline) : false; } }
	public static bool		steamOverlay	{ get { return s_me ? (s_me.m_steamOverlay) : false; } }

	public static int		activePlayers		{ get { return s_me ? s_me.m_activePlayers : 0; } }
	public static int		scores		{ get { return s_me ? s_me.m_scores.Count : 0; } }
	public static int		leaderboardEntries	{ get { return s_me ? s_me.m_leaderboardEntries : 0; } }
	public static string	leaderboardName	{ get { return s_me ? s_me.m_leaderboardName : string.Empty; } }

	/// <summary>
	/// Compared with the game ID of stats callbacks, so that only this game's stats trigger the
	/// version check.
	/// </summary>
	public static AppId_t steamAppID	{ get { return (AppId_t)551450; } }

	/// <summary>
	/// Handle 0 stands for a board that was not found. Lookups return it, and callers compare
	/// against it.
	/// </summary>
	static SteamLeaderboard_t nullLeaderboard = new SteamLeaderboard_t(0);

	/// <summary>
	/// Keeps a single instance. A later copy destroys its own object, and the first one survives
	/// scene loads.
	/// </summary>
	void Awake ()
	{
		if (s_me != null)
		{
			Destroy(gameObject);
		}
		else
		{
			s_me = this;
			DontDestroyOnLoad(gameObject);
		}
	}

	void OnEnable ()
	{
		m_userStatsUnloaded			= Callback<UserStatsUnloaded_t>.Create(UserStatsUnloaded);
		m_userStatsReceived			= Callback<UserStatsReceived_t>.Create(UserStatsReceived);
		m_userStatsStored			= Callback<UserStatsStored_t>.Create(UserStatsStored);
		m_userAchievementStored		= Callback<UserAchievementStored_t>.Create(UserAchievementStored);
		m_personaStateChange		= Callback<PersonaStateChange_t>.Create(PersonaStateChange);
		m_numberOfCurrentPlayers	= CallResult<NumberOfCurrentPlayers_t>.Create(NumberOfCurrentPlayers);
		m_leaderboardFindResult		= CallResult<LeaderboardFindResult_t>.Create(LeaderboardFindResult);
		m_leaderboardScoresDownloaded	= CallResult<LeaderboardScoresDownloaded_t>.Create(LeaderboardScoresDownloaded);
		m_leaderboardScoreUploaded	= CallResult<LeaderboardScoreUploaded_t>.Create(LeaderboardScoreUploaded);
		m_steamOverlayActivated		= Callback<GameOverlayActivated_t>.Create(OverlayActivated);
	}

	void OnDestroy ()
	{
		// Only the live instance clears the static, so destroying a duplicate leaves the static in
		// place.
		if (s_me == this)
		{
			s_me = null;
		}
	}

	bool Initializing ()
	{
		// While the Steam layer is not up, polling returns false and sends no request.
		if (!SteamManager.Initialized) return false;

		// The first call requests stats and opens a five second window. Started at unscaled time
		// 10, it reports initializing until 15.
		if (m_initialized == 0)
		{
			SteamUserStats.RequestCurrentStats();
			m_initialized = 1;
			m_timeOut = Time.unscaledTime + 5f;
			return true;
		}
		else if (m_initialized == 1 && m_timeOut > Time.unscaledTime) return true;

		// Once the window passes with no callback, the state stays 1. initialized stays false and
		// no new request is sent.
		return false;
	}

	SteamLeaderboard_t GetLeaderboard (string boardName)
	{
		for (int i = 0, imax = m_leaderboards.Count; i < imax; ++i)
		{
			SteamLeaderboard_t leaderboard = m_leaderboards[i];

			// Compares the requested name with the name Steam reports for each cached handle, and
			// returns the first match.
			if (boardName == SteamUserStats.GetLeaderboardName(leaderboard))
			{
				return leaderboard;
			}
		}
		return nullLeaderboard;
	}

	void UserStatsUnloaded (UserStatsUnloaded_t pCallback)
	{
		Debug.Log("[" + 1108 + " - UserStatsUnloaded] - " + pCallback.m_steamIDUser);
	}

	void UserStatsReceived (UserStatsReceived_t pCallback)
	{
		Debug.Log("[" + 1101 + " - UserStatsReceived] - " + pCallback.m_nGameID + " -- " + pCallback.m_eResult + " -- " + pCallback.m_steamIDUser);

		// The version check runs only for this user's own stats for this game.
		if (pCallback.m_steamIDUser == SteamUser.GetSteamID() && (AppId_t)(uint)pCallback.m_nGameID == steamAppID)
		{
			int statsVersion = 0;
			// If the stored statsVersion differs from STATS_VERSION, all stats and achievements
			// are wiped and the new version is written and stored. If the stat cannot be read,
			// nothing is reset.
			if (SteamUserStats.GetStat("statsVersion", out statsVersion) && statsVersion != STATS_VERSION)
			{
				SteamUserStats.ResetAllStats(true);
				SteamUserStats.SetStat("statsVersion", STATS_VERSION);
				SteamUserStats.StoreStats();
				Debug.Log("Steam stats resetted to version " + STATS_VERSION + "!");
			}
		}

		// Set on every stats-received callback, whatever the user or result. This ends
		// initializing and makes initialized true.
		m_initialized = 2;
	}

	void UserStatsStored (UserStatsStored_t pCallback)
	{
		Debug.Log("[" + 1102 + " - UserStatsStored] - " + pCallback.m_nGameID + " -- " + pCallback.m_eResult);
		// Any result other than no connection, including failures, counts as online.
		m_isOnline = (pCallback.m_eResult == EResult.k_EResultNoConnection) ? false : true;
	}

	void UserAchievementStored (UserAchievementStored_t pCallback)
	{
		Debug.Log("[" + 1103 + " - UserAchievementStored] - " + pCallback.m_nGameID + " -- " +
			pCallback.m_bGroupAchievement + " -- " + pCallback.m_rgchAchievementName + " -- " + pCallback.m_nCurProgress + " -- " + pCallback.m_nMaxProgress);
	}

	void PersonaStateChange (PersonaStateChange_t pCallback)
	{
		Debug.Log("[" + 1103 + " - PersonaStateChange] - " + pCallback.m_ulSteamID + " -- " + pCallback.m_nChangeFlags);
	}

	void NumberOfCurrentPlayers (NumberOfCurrentPlayers_t pCallback, bool bIOFailure)
	{
		Debug.Log("[" + 1107 + " - NumberOfCurrentPlayers] - " + pCallback.m_bSuccess + " -- " + pCallback.m_cPlayers);
		// The player count changes only on a successful reply with no I/O failure. Otherwise the
		// old value stays.
		if (pCallback.m_bSuccess != 0 && !bIOFailure)
			m_activePlayers = pCallback.m_cPlayers;
	}

	void LeaderboardFindResult (LeaderboardFindResult_t pCallback, bool bIOFailure)
	{
		if (pCallback.m_bLeaderboardFound != 0)
		{
			string boardName = SteamUserStats.GetLeaderboardName(pCallback.m_hSteamLeaderboard);
			bool save = true;

			// A board whose name is already cached is not added again, so repeated finds for one
			// board keep a single entry.
			for (int i = 0, imax = m_leaderboards.Count; i < imax; ++i)
			{
				if (boardName == SteamUserStats.GetLeaderboardName(m_leaderboards[i]))
				{
					save = false;
					break;
				}
			}

			if (save)
			{
				m_leaderboards.Add(pCallback.m_hSteamLeaderboard);
				Debug.Log(boardName + " Leaderboard found and saved! - " + pCallback.m_hSteamLeaderboard);
			}
		}
		else
		{
			Debug.Log("Leaderboard not found!");
		}
	}

	void LeaderboardScoresDownloaded (LeaderboardScoresDownloaded_t pCallback, bool bIOFailure)
	{
		Debug.Log("[" + 1105 + " - LeaderboardScoresDownloaded] - " +
			pCallback.m_hSteamLeaderboard + " -- " + pCallback.m_hSteamLeaderboardEntries + " -- " + pCallback.m_cEntryCount);

		// Old rows are dropped first, so an empty download leaves no scores at all.
		m_scores.Clear();
		LeaderboardEntry_t data = new LeaderboardEntry_t();

		if (pCallback.m_cEntryCount > 0)
		{
			for (int i = 0; i < pCallback.m_cEntryCount; ++i)
			{
				Score score = new Score();

				// Reads row i, with up to eight detail values, into that row's own buffer. Rows
				// that fail to read are skipped.
				if (SteamUserStats.GetDownloadedLeaderboardEntry(
					pCallback.m_hSteamLeaderboardEntries, i, out data, score.details, score.details.Length))
				{
					score.position = data.m_nGlobalRank;
					score.score = data.m_nScore;
					// Clamped to the buffer size, so an entry with ten details keeps detailsCount
					// 8.
					score.detailsCount = Mathf.Min(data.m_cDetails, score.details.Length);
					score.playerID = data.m_steamIDUser.m_SteamID;
					m_scores.Add(score);

					// Asks Steam for the player's name only, so GetUserName(userID) can resolve it
					// later.
					SteamFriends.RequestUserInformation(data.m_steamIDUser, true);
				}
			}

			// Total entries on the board, not just the rows downloaded. The total and the name are
			// updated only when rows came back.
			m_leaderboardEntries = SteamUserStats.GetLeaderboardEntryCount(pCallback.m_hSteamLeaderboard);
			m_leaderboardName = SteamUserStats.GetLeaderboardName(pCallback.m_hSteamLeaderboard);
		}
		else
		{
			m_leaderboardEntries = 0;
			m_leaderboardName = string.Empty;
		}
	}

	void LeaderboardScoreUploaded (LeaderboardScoreUploaded_t pCallback, bool bIOFailure)
	{
		Debug.Log("[" + 1106 + " - LeaderboardScoreUploaded] - " + pCallback.m_bSuccess + " -- " +
			pCallback.m_hSteamLeaderboard + " -- " + pCallback.m_nScore + " -- " + pCallback.m_bScoreChanged + " -- " +
			pCallback.m_nGlobalRankNew + " -- " + pCallback.m_nGlobalRankPrevious);
	}

	void OverlayActivated (GameOverlayActivated_t pCallback)
	{
		// Tracks whether the Steam overlay is open. Any non-zero m_bActive counts as open.
		m_steamOverlay = (pCallback.m_bActive == 0) ? false : true;
	}

	static public void Clear ()
	{
		// Resets the downloaded data and the player count, but keeps the handles of leaderboards
		// already found.
		if (s_me == null) return;

		s_me.m_activePlayers = 0;
		s_me.m_leaderboardEntries = 0;
		s_me.m_leaderboardName = string.Empty;
		s_me.m_scores.Clear();
	}

	static public bool IsBusy ()
	{
		// Before initialization no request can be pending, so this returns false.
		if (!initialized) return false;

		if (s_me.m_numberOfCurrentPlayers.IsActive()) return true;
		if (s_me.m_leaderboardFindResult.IsActive()) return true;
		if (s_me.m_leaderboardScoresDownloaded.IsActive()) return true;
		if (s_me.m_leaderboardScoreUploaded.IsActive()) return true;

		return false;
	}

	static public void GetActivePlayers ()
	{
		if (initialized)
		{
			SteamAPICall_t api = SteamUserStats.GetNumberOfCurrentPlayers();
			s_me.m_numberOfCurrentPlayers.Set(api, null);
		}
	}

	static public void FindLeaderboard (string boardName, bool create = false)
	{
		// Sends a request only for a board not yet cached. With create set, a descending numeric
		// board is made if none exists.
		if (initialized && s_me.GetLeaderboard(boardName) == nullLeaderboard)
		{
			SteamAPICall_t api = create ?
				SteamUserStats.FindOrCreateLeaderboard(boardName, ELeaderboardSortMethod.k_ELeaderboardSortMethodDescending, ELeaderboardDisplayType.k_ELeaderboardDisplayTypeNumeric) :
				SteamUserStats.FindLeaderboard(boardName);

			s_me.m_leaderboardFindResult.Set(api, null);
		}
	}

	static public bool UploadScore (string boardName, int score, int[] details, int detailsCount)
	{
		// Returns false when Steam is not initialized or the board was never found. Force-update
		// replaces the stored score even when the new one is lower.
		SteamLeaderboard_t leaderboard = initialized ? s_me.GetLeaderboard(boardName) : nullLeaderboard;
		if (leaderboard == nullLeaderboard) return false;

		SteamAPICall_t api = SteamUserStats.UploadLeaderboardScore(leaderboard,
			ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodForceUpdate, score, details, detailsCount);

		s_me.m_leaderboardScoreUploaded.Set(api, null);
		return true;
	}

	static public bool DownloadScores (string boardName, int rangeStart, int rangeEnd, bool aroundUser)
	{
		// Uses the same guard. The range is absolute ranks, or offsets around the user when
		// aroundUser is set.
		SteamLeaderboard_t leaderboard = initialized ? s_me.GetLeaderboard(boardName) : nullLeaderboard;
		if (leaderboard == nullLeaderboard) return false;

		SteamAPICall_t api = SteamUserStats.DownloadLeaderboardEntries(leaderboard,
			aroundUser ? ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser : ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal,
			rangeStart, rangeEnd);

		s_me.m_leaderboardScoresDownloaded.Set(api, null);
		return true;
	}

	static public ulong GetUserID ()
	{
		return initialized ? SteamUser.GetSteamID().m_SteamID : 0;
	}

	static public string GetUserName ()
	{
		if (initialized) return SteamFriends.GetPersonaName();
		// Without Steam, falls back to the operating system user name, or to USER on a web player.
		return (Application.isWebPlayer) ? "USER" : System.Environment.UserName;
	}

	static public string GetUserName (ulong userID)
	{
		// Reads Steam's name cache, which LeaderboardScoresDownloaded fills by requesting each
		// row's player.
		return (initialized) ? SteamFriends.GetFriendPersonaName(new CSteamID(userID)) : "unknown";
	}

	static public int GetStat (string name)
	{
		int val = 0;
		if (initialized && SteamUserStats.GetStat(name, out val)) return val;
		return 0;
	}

	static public int SetStat (string name, int delta)
	{
		int val = 0;

		// Reads the stat, then writes the sum. A current value of 5 with delta 2 stores and
		// returns 7. If any step fails, it returns 0.
		if (initialized && SteamUserStats.GetStat(name, out val) && SteamUserStats.SetStat(name, val + delta))
		{
			return val + delta;
		}
		return 0;
	}

	static public int ResetStat (string name, int val)
	{
		// Returns val on success and 0 otherwise.
		return (initialized && SteamUserStats.SetStat(name, val)) ? val : 0;
	}

	static public bool GetAchievement (string name)
	{
		bool val = false;
		return (initialized && SteamUserStats.GetAchievement(name, out val)) ? (val) : false;
	}

	static public void SetAchievement (string name)
	{
		// Skips an achievement that is already unlocked, so the call is not repeated.
		if (initialized && !GetAchievement(name))
		{
			SteamUserStats.SetAchievement(name);
		}
	}

	static public void SetAchievementProgress (string name, int progress, int target)
	{
		if (initialized)
		{
			SteamUserStats.IndicateAchievementProgress(name, (uint)progress, (uint)target);
		}
	}

	static public string GetAchievementName (string name)
	{
		return initialized ? SteamUserStats.GetAchievementDisplayAttribute(name, "name") : string.Empty;
	}

	static public string GetAchievementDesc (string name)
	{
		return initialized ? SteamUserStats.GetAchievementDisplayAttribute(name, "desc") : string.Empty;
	}

	static public void UploadStats ()
	{
		// Commits changed stats and achievements. The reply reaches UserStatsStored, which updates
		// the online flag.
		if (initialized) SteamUserStats.StoreStats();
	}


	static public Score GetScore (int index)
	{
		// Returns null for an index outside the downloaded rows, or when there is no instance.
		if (s_me && index > -1 && index < s_me.m_scores.Count)
			return s_me.m_scores[index];

		return null;
	}

	/// <summary>
	/// Returns null before any SteamInterface exists. Before initialization the user ID is 0.
	/// </summary>
	static public Score GetScoreUser ()
	{
		ulong userID = GetUserID();

		// The loop bound is 0 when there is no instance, so s_me is never read while null. The
		// first row with the user's ID is returned.
		for (int i = 0, imax = s_me ? s_me.m_scores.Count : 0; i < imax; ++i)
		{
			Score score = s_me.m_scores[i];
			if (score.playerID == userID) return score;
		}

		return null;
	}
}
