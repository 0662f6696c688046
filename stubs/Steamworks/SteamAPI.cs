// Stand-in for Steamworks.NET and the Steam client: SteamAPI, SteamUser and SteamFriends, written from the game's calls.
using System;
using System.Collections.Generic;
using System.IO;

namespace Steamworks
{
	public static class SteamAPI
	{
		internal const uint AppId = 551450;
		static readonly Queue<KeyValuePair<ulong, Action>> s_queue = new Queue<KeyValuePair<ulong, Action>>();
		static readonly HashSet<ulong> s_pending = new HashSet<ulong>();
		static ulong s_lastCall;

		public static bool Init()
		{
			Shutdown();
			if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("STEAM_OFF"))) return false;
			string dir = Environment.GetEnvironmentVariable("STANDIN_DIR");
			if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Directory.GetCurrentDirectory(), ".standin");
			string user = Environment.GetEnvironmentVariable("STEAM_USER");
			if (string.IsNullOrEmpty(user)) user = Environment.UserName;
			try { SteamStore.SignIn(dir, user); }
			catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is System.Text.Json.JsonException)
			{
				Console.Error.WriteLine("[Steam stand-in] cannot use the store in " + dir + ": " + e.Message);
				SteamStore.SignOut();
				return false;
			}
			return true;
		}

		// Delivers, in order, the callbacks and call results queued before this call.
		public static void RunCallbacks()
		{
			for (int n = s_queue.Count; n > 0 && s_queue.Count > 0; n--)
			{
				KeyValuePair<ulong, Action> item = s_queue.Dequeue();
				s_pending.Remove(item.Key);
				item.Value();
			}
		}

		public static void Shutdown()
		{
			s_queue.Clear();
			s_pending.Clear();
			SteamStore.SignOut();
		}

		internal static bool IsPending(SteamAPICall_t call) { return s_pending.Contains(call.m_SteamAPICall); }

		internal static bool TargetGone(Delegate func) { return func != null && func.Target is UnityEngine.Object o && o == null; }

		internal static void Post<T>(T data) where T : struct { s_queue.Enqueue(new KeyValuePair<ulong, Action>(0, () => Callback<T>.Dispatch(data))); }

		internal static SteamAPICall_t Call<T>(T data) where T : struct
		{
			SteamAPICall_t call = new SteamAPICall_t(++s_lastCall);
			s_pending.Add(call.m_SteamAPICall);
			s_queue.Enqueue(new KeyValuePair<ulong, Action>(call.m_SteamAPICall, () => CallResult<T>.Deliver(call, data)));
			return call;
		}
	}

	public static class SteamUser
	{
		public static CSteamID GetSteamID() { return new CSteamID(SteamStore.SignedIn ? SteamStore.UserId : 0); }
	}

	public static class SteamFriends
	{
		public static string GetPersonaName() { return SteamStore.SignedIn ? SteamStore.UserName : string.Empty; }

		public static string GetFriendPersonaName(CSteamID steamIDFriend)
		{
			if (!SteamStore.SignedIn) return string.Empty;
			StoreUser user = SteamStore.Read().User(steamIDFriend.m_SteamID);
			return user != null ? user.name : "[unknown]";
		}

		// Every known user's name is already at hand, so no PersonaStateChange_t follows.
		public static bool RequestUserInformation(CSteamID steamIDUser, bool bRequireNameOnly) { return false; }
	}
}
