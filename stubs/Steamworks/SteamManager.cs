// Stand-in for Steamworks.NET's SteamManager component: starts the Steam stand-in and pumps its callbacks each frame, written from the game's calls.
using UnityEngine;
using Steamworks;

public class SteamManager : MonoBehaviour
{
	static SteamManager s_instance;
	bool m_woken;
	bool m_bInitialized;

	// Creates the persistent SteamManager on first use (and again if it was destroyed).
	static SteamManager Instance
	{
		get
		{
			if (s_instance == null) s_instance = new GameObject("SteamManager").AddComponent<SteamManager>();
			s_instance.Wake();
			return s_instance;
		}
	}

	public static bool Initialized { get { return Instance.m_bInitialized; } }

	void Awake()
	{
		if (s_instance != null && !ReferenceEquals(s_instance, this)) { Destroy(gameObject); return; }
		s_instance = this;
		Wake();
	}

	void Wake()
	{
		if (m_woken) return;
		m_woken = true;
		DontDestroyOnLoad(gameObject);
		m_bInitialized = SteamAPI.Init();
	}

	void Update()
	{
		if (m_bInitialized) SteamAPI.RunCallbacks();
	}

	void OnDestroy()
	{
		if (!ReferenceEquals(s_instance, this)) return;
		s_instance = null;
		if (m_bInitialized) SteamAPI.Shutdown();
		m_bInitialized = false;
	}
}
