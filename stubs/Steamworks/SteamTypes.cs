// Stand-in for Steamworks.NET and the Steam client: the handles, enums, callback structs, Callback<T> and CallResult<T> the game uses, written from the game's calls.
using System;
using System.Collections.Generic;

namespace Steamworks
{
	public enum EResult { k_EResultOK = 1, k_EResultFail = 2, k_EResultNoConnection = 3 }
	public enum ELeaderboardSortMethod { k_ELeaderboardSortMethodNone = 0, k_ELeaderboardSortMethodAscending = 1, k_ELeaderboardSortMethodDescending = 2 }
	public enum ELeaderboardDisplayType { k_ELeaderboardDisplayTypeNone = 0, k_ELeaderboardDisplayTypeNumeric = 1 }
	public enum ELeaderboardUploadScoreMethod { k_ELeaderboardUploadScoreMethodNone = 0, k_ELeaderboardUploadScoreMethodKeepBest = 1, k_ELeaderboardUploadScoreMethodForceUpdate = 2 }
	public enum ELeaderboardDataRequest { k_ELeaderboardDataRequestGlobal = 0, k_ELeaderboardDataRequestGlobalAroundUser = 1 }

	public struct CSteamID : IEquatable<CSteamID>
	{
		public ulong m_SteamID;
		public CSteamID(ulong id) { m_SteamID = id; }
		public bool Equals(CSteamID other) { return m_SteamID == other.m_SteamID; }
		public override bool Equals(object other) { return other is CSteamID o && Equals(o); }
		public override int GetHashCode() { return m_SteamID.GetHashCode(); }
		public override string ToString() { return m_SteamID.ToString(); }
		public static bool operator ==(CSteamID a, CSteamID b) { return a.m_SteamID == b.m_SteamID; }
		public static bool operator !=(CSteamID a, CSteamID b) { return a.m_SteamID != b.m_SteamID; }
	}

	public struct AppId_t : IEquatable<AppId_t>
	{
		public uint m_AppId;
		public AppId_t(uint id) { m_AppId = id; }
		public bool Equals(AppId_t other) { return m_AppId == other.m_AppId; }
		public override bool Equals(object other) { return other is AppId_t o && Equals(o); }
		public override int GetHashCode() { return m_AppId.GetHashCode(); }
		public override string ToString() { return m_AppId.ToString(); }
		public static bool operator ==(AppId_t a, AppId_t b) { return a.m_AppId == b.m_AppId; }
		public static bool operator !=(AppId_t a, AppId_t b) { return a.m_AppId != b.m_AppId; }
		public static explicit operator AppId_t(uint id) { return new AppId_t(id); }
		public static explicit operator uint(AppId_t id) { return id.m_AppId; }
	}

	public struct SteamAPICall_t : IEquatable<SteamAPICall_t>
	{
		public ulong m_SteamAPICall;
		public SteamAPICall_t(ulong call) { m_SteamAPICall = call; }
		public bool Equals(SteamAPICall_t other) { return m_SteamAPICall == other.m_SteamAPICall; }
		public override bool Equals(object other) { return other is SteamAPICall_t o && Equals(o); }
		public override int GetHashCode() { return m_SteamAPICall.GetHashCode(); }
		public override string ToString() { return m_SteamAPICall.ToString(); }
		public static bool operator ==(SteamAPICall_t a, SteamAPICall_t b) { return a.m_SteamAPICall == b.m_SteamAPICall; }
		public static bool operator !=(SteamAPICall_t a, SteamAPICall_t b) { return a.m_SteamAPICall != b.m_SteamAPICall; }
	}

	public struct SteamLeaderboard_t : IEquatable<SteamLeaderboard_t>
	{
		public ulong m_SteamLeaderboard;
		public SteamLeaderboard_t(ulong handle) { m_SteamLeaderboard = handle; }
		public bool Equals(SteamLeaderboard_t other) { return m_SteamLeaderboard == other.m_SteamLeaderboard; }
		public override bool Equals(object other) { return other is SteamLeaderboard_t o && Equals(o); }
		public override int GetHashCode() { return m_SteamLeaderboard.GetHashCode(); }
		public override string ToString() { return m_SteamLeaderboard.ToString(); }
		public static bool operator ==(SteamLeaderboard_t a, SteamLeaderboard_t b) { return a.m_SteamLeaderboard == b.m_SteamLeaderboard; }
		public static bool operator !=(SteamLeaderboard_t a, SteamLeaderboard_t b) { return a.m_SteamLeaderboard != b.m_SteamLeaderboard; }
	}

	public struct SteamLeaderboardEntries_t
	{
		public ulong m_SteamLeaderboardEntries;
		public SteamLeaderboardEntries_t(ulong handle) { m_SteamLeaderboardEntries = handle; }
		public override string ToString() { return m_SteamLeaderboardEntries.ToString(); }
	}

	public struct LeaderboardEntry_t
	{
		public CSteamID m_steamIDUser;
		public int m_nGlobalRank;
		public int m_nScore;
		public int m_cDetails;
	}

	public struct UserStatsUnloaded_t { public CSteamID m_steamIDUser; }
	public struct UserStatsReceived_t { public ulong m_nGameID; public EResult m_eResult; public CSteamID m_steamIDUser; }
	public struct UserStatsStored_t { public ulong m_nGameID; public EResult m_eResult; }
	public struct UserAchievementStored_t { public ulong m_nGameID; public bool m_bGroupAchievement; public string m_rgchAchievementName; public uint m_nCurProgress; public uint m_nMaxProgress; }
	public struct PersonaStateChange_t { public ulong m_ulSteamID; public int m_nChangeFlags; }
	public struct GameOverlayActivated_t { public byte m_bActive; }
	public struct NumberOfCurrentPlayers_t { public byte m_bSuccess; public int m_cPlayers; }
	public struct LeaderboardFindResult_t { public SteamLeaderboard_t m_hSteamLeaderboard; public byte m_bLeaderboardFound; }
	public struct LeaderboardScoresDownloaded_t { public SteamLeaderboard_t m_hSteamLeaderboard; public SteamLeaderboardEntries_t m_hSteamLeaderboardEntries; public int m_cEntryCount; }
	public struct LeaderboardScoreUploaded_t { public byte m_bSuccess; public SteamLeaderboard_t m_hSteamLeaderboard; public int m_nScore; public byte m_bScoreChanged; public int m_nGlobalRankNew; public int m_nGlobalRankPrevious; }

	// A handler for every callback of type T that RunCallbacks delivers.
	public sealed class Callback<T> where T : struct
	{
		public delegate void DispatchDelegate(T param);
		static readonly List<Callback<T>> s_all = new List<Callback<T>>();
		DispatchDelegate m_func;

		public static Callback<T> Create(DispatchDelegate func)
		{
			Callback<T> cb = new Callback<T> { m_func = func };
			s_all.Add(cb);
			return cb;
		}

		internal static void Dispatch(T data)
		{
			s_all.RemoveAll(cb => SteamAPI.TargetGone(cb.m_func)); // handlers of destroyed Unity objects are dropped
			foreach (Callback<T> cb in s_all.ToArray()) cb.m_func?.Invoke(data);
		}
	}

	// The handler for the one API call it is Set to; RunCallbacks delivers that call's result.
	public sealed class CallResult<T> where T : struct
	{
		public delegate void APIDispatchDelegate(T param, bool bIOFailure);
		static readonly List<CallResult<T>> s_waiting = new List<CallResult<T>>();
		APIDispatchDelegate m_func;
		SteamAPICall_t m_call;

		public static CallResult<T> Create(APIDispatchDelegate func = null) { return new CallResult<T> { m_func = func }; }

		public void Set(SteamAPICall_t hAPICall, APIDispatchDelegate func = null)
		{
			if (func != null) m_func = func;
			m_call = hAPICall;
			if (!s_waiting.Contains(this)) s_waiting.Add(this);
		}

		public bool IsActive() { return m_call.m_SteamAPICall != 0 && SteamAPI.IsPending(m_call); }

		internal static void Deliver(SteamAPICall_t call, T data)
		{
			foreach (CallResult<T> cr in s_waiting.ToArray())
			{
				if (cr.m_call != call) continue;
				s_waiting.Remove(cr);
				cr.m_call = default(SteamAPICall_t);
				if (!SteamAPI.TargetGone(cr.m_func)) cr.m_func?.Invoke(data, false);
			}
		}
	}
}
