/*
 * Drives one game session from start to finish: connects to a server for the current day, runs the
 * live game loop, keeps score, combo, kill counts and achievement progress, and draws every menu
 * and screen through the HUD. Start runs ServerHello, which moves the game from hold to waiting
 * once day data and leaderboards are loaded. StartGame then makes it active and seeds a
 * deterministic random table from the day ID. EndGame schedules OnEndGame, which uploads stats and
 * scores and prints the summary. Gameplay code reaches this component through static methods that
 * forward to the single instance in s_me. Static fields keep map, tip and notification rotation
 * across level reloads.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;

public class GameManager : MonoBehaviour {
	/// <summary>
	/// Per-enemy-label tally, matched against BaseUnit labels by CountKill and CountWave: killed
	/// accumulates over the run, while waveCount is reset and refilled for each wave announcement.
	/// </summary>
	[System.Serializable]
	public class Count {
		public string label = string.Empty;
		public int killed;
		public int waveCount;
	}

	/// <summary>
	/// Achievement still below its target, queued during OnEndGame so a few can be listed as
	/// challenges on the end screen.
	/// </summary>
	private class Achievement {
		public string name = string.Empty;
		public int progress;
		public int target;
		public bool singleRun;
	}

	/// <summary>
	/// Order matters, because states are compared with &lt; and &gt;=. hold lasts until ServerHello
	/// finishes, waiting is the title screen, active is a live run, and ended begins once OnEndGame
	/// runs.
	/// </summary>
	private enum State {
		hold,
		waiting,
		active,
		ended
	}

	private const int GAME_VERSION = 151;
	/// <summary>
	/// Window in minutes after a player's last upload during which their entry on today's board is
	/// drawn with the active plate.
	/// </summary>
	private const int PLAYER_ACTIVE_MINS = 30;
	/// <summary>
	/// Seconds to wait for the server when no usable cached day exists.
	/// </summary>
	private const float SERVER_TIMEOUT = 10.0f;

	public bool m_productionMode = true;

	public float m_timeScaleOnKill = 0.1f;
	public float m_timeScaleSpeed = 0.1f;
	public float m_timeScaleScore = 100.0f;
	public float m_comboTime = 1.0f;
	public int m_achievementsPerSession = 3;
	public int m_waveClearScore = 1;

	public int m_dayID;
	public string m_serverURL = string.Empty;

	public AudioClip[] m_comboSound;
	public AudioClip m_comboEnd;

	public GameObject m_onStartEasy;
	public GameObject m_onStartHard;
	public GameObject[] m_maps;
	public GameObject[] m_ships;

	public Material m_playerClientText;
	public Material m_playerClientPlate;
	public Material m_playerActivePlate;

	public Count[] m_count;

	private State m_gameState = State.hold;
	private bool m_showHUD = true;
	private int m_score;
	private int m_scoreBest;
	private int m_shipLevelBest;
	private int m_combo;
	private int m_comboBest;
	private int m_kills;
	private int m_shotsFired;
	private int m_shotsImpacted;
	private int m_sniperAccuracy;
	private int m_minesDestroyed;
	private int m_rammed;
	private int m_negated;
	private int m_shredded;
	private bool m_armored;
	private bool m_baptized;
	private bool m_inevitable;
	private bool m_lazer;
	private float m_startTime;
	private float m_comboLeft;
	private float m_slowmo;
	private float m_freezeTime;
	/// <summary>
	/// Amount OnKillFreeze adds to m_slowmo. OnKill sets it from the kill's score and EndGame sets
	/// it to 1 for a full slowdown.
	/// </summary>
	private float m_nextSlowVal = 1;
	private string m_endGameMessage = string.Empty;
	private string m_rankUpdateMessages = string.Empty;
	private Resolution m_nativeRes;
	private HUDElement m_HUDScore;
	private HUDElement m_HUDCombo;
	/// <summary>
	/// Table of pre-rolled random numbers, filled from the day-seeded generator in StartGame and
	/// read in a cycle by RandomRange.
	/// </summary>
	private int[] m_randomNumber = new int[1000];
	private int m_randomNumberIndex;
	private List<Achievement> m_achievements = new List<Achievement>();
	/// <summary>
	/// Static fields survive Restart's level reload, because only instance fields are rebuilt with
	/// the new GameManager.
	/// </summary>
	private static bool s_firstScreen = true;
	private static int s_tipIndex = -1;
	private static int s_mapOffset = -1;
	private static string s_lastAchievementNotified = string.Empty;
	private static GameManager s_me;
	private static int s_dayStartTime;
	private static int s_dayEndTime;


	public static bool isActive {
		// True only while a run is live, the HUD allows play and the Steam overlay is closed, so
		// gameplay is paused behind menus and the overlay.
		get { return s_me ? s_me.m_gameState == State.active && HUD.canPlay && !SteamInterface.steamOverlay : false; }
	}

	public static bool isStart {
		// With no instance present, this reports the start screen.
		get { return s_me ? s_me.m_gameState < State.active : true; }
	}

	public static float time {
		get { return s_me && s_me.m_gameState == State.active ? Time.time - s_me.m_startTime : 0.0f; }
	}

	public static int score {
		get { return s_me ? s_me.m_score : 0; }
	}

	public static int bulletsLayerMask {
		// Bit mask of layers 0 and 9, for physics queries on bullets.
		get { return (1 << 0) | (1 << 9); }
	}

	public static int UILayerMask {
		get { return 1 << 5; }
	}

	public static int shotsFired {
		get { return s_me ? s_me.m_shotsFired : 0; }
		set { if (s_me) s_me.m_shotsFired = value; }
	}

	public static int shotsImpacted {
		get { return s_me ? s_me.m_shotsImpacted : 0; }
		set { if (s_me) s_me.m_shotsImpacted = value; }
	}

	public static int shotsAccuracy {
		get {
			int _fired = s_me ? s_me.m_shotsFired : 0;
			// Percent of fired shots that hit, rounded. For example 37 impacts of 50 shots gives
			// 74. It returns 0 before any shot, which avoids dividing by zero.
			return _fired <= 0 ? 0 : Mathf.RoundToInt((float)s_me.m_shotsImpacted / (float)_fired * 100.0f);
		}
	}

	public static int systemTime {
		// Current UTC time in Unix seconds, the same scale as the server's day start and end
		// values.
		get { return (int)(System.DateTime.UtcNow - new System.DateTime(1970, 1, 1)).TotalSeconds; }
	}

	public static int dayTimeLeft {
		get { int _left = s_dayEndTime - systemTime; return _left > 0 ? _left : 0; }
	}

	public static float dayTimeLeftNormalized {
		// Fraction of the day still left, from 1 at day start down to 0. It is 0 when the start
		// and end times are unknown or equal.
		get { float _duration = s_dayEndTime - s_dayStartTime; return _duration > 0.001f ? dayTimeLeft / _duration : 0.0f; }
	}

	public static bool showHUD {
		get { return s_me ? s_me.m_showHUD : true; }
		// The assignment sits inside the condition, so the HUD is cleared only when it is being
		// hidden.
		set { if (s_me && !(s_me.m_showHUD = value)) HUD.Clear(); }
	}

	/// <summary>
	/// Picks the active map from a static offset that advances on each call, so every map stays for
	/// two consecutive loads. The first offset is a random even number from 0 to 28. forceNext
	/// rounds an odd offset up to the next even one to jump straight to the next map: offset 5
	/// becomes 6, which shows map 3 and leaves 7.
	/// </summary>
	void SetMap(bool forceNext = false) {
		int _count = m_maps.Length;
		if (_count < 1)
			return;

		if (s_mapOffset < 0) {
			s_mapOffset = Random.Range(0, 15) * 2;
		} else if (forceNext) {
			s_mapOffset = (s_mapOffset + 1) / 2 * 2;
		}
		int _map = (s_mapOffset++ / 2) % _count;

		// Every map is switched off before the chosen one is switched on, so exactly one stays
		// visible.
		for (int i = 0; i < _count; i++)
			m_maps[i].SetActive(false);
		m_maps[_map].SetActive(true);
	}

	void OnEnable() {
		s_me = this;
	}

	void Start() {
		m_nativeRes = Screen.currentResolution;
		// The saved vsync choice is read back together with the 60 fps cap that CycleVSync pairs
		// with it.
		QualitySettings.vSyncCount = PlayerPrefs.GetInt("vsync", 1) == 0 ? 0 : 1;
		Application.targetFrameRate = QualitySettings.vSyncCount == 0 ? 60 : -1;
		// Volume is stored as a step from 0 to 10, matching CycleVolume.
		AudioListener.volume = PlayerPrefs.GetInt("volume", 10) * 0.1f;
		SetMap();

		if (m_productionMode && SteamInterface.steamInitialized) {
		}

		// The game stays in hold until this coroutine has fetched the day and leaderboards.
		StartCoroutine(ServerHello());
	}

	void OnApplicationQuit() {
	}

	void Update() {
		bool _isPlaying = isActive;

		// update time
		if (_isPlaying) {
			// While playing, m_slowmo in the range 0..1 slows time toward m_timeScaleOnKill. The
			// 0.1 power makes even small values bite: slowmo 0.5 gives a factor of about 0.93, so
			// time runs at about 0.16 with the default setting.
			Time.timeScale = Mathf.Lerp(1, m_timeScaleOnKill, Mathf.Pow(m_slowmo, 0.1f));
			// Decay uses unscaled time, so the slowdown wears off at the same real speed whatever
			// the time scale is. At 0.1 per second, a full slowdown lasts 10 seconds.
			m_slowmo = Mathf.Clamp01(m_slowmo - Time.unscaledDeltaTime * m_timeScaleSpeed);
			// Re-armed every frame while playing, so the freeze-out below always starts from 1
			// when play stops.
			m_freezeTime = 1.0f;

			// A known day that has run out ends the run once. The IsInvoking check stops the end
			// screen from being rescheduled every frame.
			if (m_dayID != 0 && dayTimeLeft < 1 && !IsInvoking("OnEndGame"))
				EndGame("DAY OVER");
		} else if (Time.timeScale > 0.001f) {
			// Outside play, m_freezeTime drains over 30 real seconds. The time scale eases toward
			// a target that starts at 0.02 and falls to 0, so the scene crawls before freezing.
			// Once the scale hits 0 this branch is skipped, and time stays stopped until play
			// resumes.
			if (m_freezeTime > 0.001f) {
				m_freezeTime -= Time.unscaledDeltaTime * (1.0f / 30.0f);
				if (m_freezeTime < 0.001f)
					m_freezeTime = 0.0f;
			}

			float _interpolation = Mathf.Lerp(0.02f, 0.0f, Mathf.Pow(1 - m_freezeTime, 2));
			float _newTimeScale = Mathf.Lerp(Time.timeScale, _interpolation, Time.unscaledDeltaTime * 10.0f);
			Time.timeScale = _newTimeScale;
			if (_newTimeScale < 0.001f)
				Time.timeScale = 0.0f;
		}

		// update combo
		BaseUnit _player = BaseUnit.client;
		if (_player && _isPlaying && m_combo > 0) {
			float _deltaTime = Time.deltaTime;
			// Warns once, on the frame the combo timer crosses one second left, and only for
			// combos above 1.
			if (m_combo > 1 && m_comboEnd && m_comboLeft > 1.0f && m_comboLeft - _deltaTime < 1.0f) {
				if (m_HUDCombo) {
					m_HUDCombo.blink = true;
					m_HUDCombo.blinkInterval = 3;
				}

				HUD.PlaySound(m_comboEnd);
			}
			// The combo timer uses scaled time, so slow motion stretches the combo window.
			if ((m_comboLeft -= _deltaTime) < 0.001f) {
				m_combo = 0;
				if (m_HUDCombo) {
					// The format has no digit placeholders, so it prints the literal text rather
					// than the number.
					m_HUDCombo.text = m_combo.ToString("OVER");
					m_HUDCombo.blink = true;
					HUD.Fade(m_comboTime);
				}
			}
		}

		// test hotkeys
		if (Input.GetKeyDown(KeyCode.F2)) {
			SetMap(true);
		} else if (Input.GetKeyDown(KeyCode.H)) {
			showHUD = !showHUD;
		}
	}

	/// <summary>
	/// Does nothing for achievements already unlocked. Progress below target is queued for the
	/// end-screen challenge list, and reaching the target unlocks the achievement directly.
	/// </summary>
	void UpdateAchievement(string achievementName, int progress, int target, bool singleRun = false) {
		if (SteamInterface.GetAchievement(achievementName))
			return;

		if (progress < target) {
			Achievement _achievement = new Achievement();
			_achievement.name = achievementName;
			_achievement.progress = progress;
			_achievement.target = target;
			_achievement.singleRun = singleRun;
			m_achievements.Add(_achievement);
		} else {
			SteamInterface.SetAchievement(achievementName);
		}
	}

	/// <summary>
	/// Cuts names longer than 16 characters and adds an ellipsis so leaderboard rows keep their
	/// width.
	/// </summary>
	string PrintName(string name) {
		if (name.Length > 16)
			return name.Substring(0, 16).ToUpper() + "...";
		return name.ToUpper();
	}

	/// <summary>
	/// Scores are kept in hundredths: OnEndGame builds 5783 from a score of 57 and 83% accuracy,
	/// which prints as "57.83".
	/// </summary>
	string PrintScore(int score) {
		return (score * 0.01f).ToString("0.00");
	}

	string PrintShipLevel(int level) {
		switch (level) {
			case 0: return "MK I";
			case 1: return "MK II";
			case 2: return "MK III";
			case 3: return "MK IV";
			case 4: return "MK V";
			case 5: return "MK VI";
			case 6: return "MK VII";
			case 7: return "MK VIII";
			case 8: return "MK IX";
			case 9: return "MK X";
			default: return "MK X+";
		}
	}

	IEnumerator ServerHello() {
		m_gameState = State.hold;

		while (m_productionMode && SteamInterface.initializing)
			yield return null;

		// Day and end time cached in Steam stats by the previous session. They show whether a day
		// change happened and serve as a fallback when the server is down.
		int _dayID = SteamInterface.GetStat("dayID");
		int _dayEndTime = SteamInterface.GetStat("dayEndTime");

		// contact server only if production and steam is working
		if (m_productionMode && SteamInterface.steamInitialized && !SteamInterface.isOffline) {
			WWWForm _post = new WWWForm();
			_post.AddField("getDay", 1);

			using (WWW _request = new WWW(m_serverURL, _post)) {
				// The full timeout applies only when the cache is missing or expired. A valid
				// cache gets just 2 seconds before falling back to it.
				bool _needServerData = _dayID == 0 || _dayEndTime < systemTime;
				float _timeOut = Time.unscaledTime + (_needServerData ? SERVER_TIMEOUT : 2.0f);

				while (!_request.isDone && _timeOut > Time.unscaledTime)
					yield return null;

				// A timed-out request is dropped without parsing, which leaves m_dayID at 0 unless
				// the cache fills it below.
				if (_request.isDone)
					ProcessServerMessage(_request);

				// if server not reachable, set day from cache
				if (m_dayID == 0 && !_needServerData) {
					m_dayID = _dayID;
					s_dayEndTime = _dayEndTime;
					Debug.LogWarning("WARNING:Server unreachable, using cached data.");
				}
			}
		}

		// setup
		SteamInterface.Clear();
		Debug.Log("Game Version " + 1.51f.ToString("0.00") + ", Day ID:" + m_dayID + ", Day End UTC: " + new System.DateTime(1970, 1, 1).AddSeconds(s_dayEndTime) + ", Current UTC: " + System.DateTime.UtcNow);

		// ready only if server responded correctly
		if (m_dayID != 0) {
			int _lastDayID = 0;

			// check if day changed
			if (_dayID != m_dayID) {
				// get LAST DAY scores
				if (_dayID != 0) {
					string _lastDay = _dayID.ToString("day0");
					SteamInterface.FindLeaderboard(_lastDay, false);
					while (SteamInterface.IsBusy())
						yield return null;

					// Fetches only the local user's entry on the previous day's board, read back
					// just below as score 0.
					SteamInterface.DownloadScores(_lastDay, 0, 0, true);
					while (SteamInterface.IsBusy())
						yield return null;
				}

				// update RANK
				SteamInterface.Score _lastDayScore = SteamInterface.GetScore(0);
				if (_lastDayScore != null) {
					_lastDayID = _dayID;

					// calculate rank upgrade
					int _lastDayPosition = _lastDayScore.position;
					int _rankUpgrade;
					// Rank gain comes from finishing position, plus one point per full hundred
					// kills. For example 7th place with 350 kills gives 25 + 3 = 28.
					if (_lastDayPosition == 1) {
						_rankUpgrade = 100;
						SteamInterface.SetAchievement("furious");
					} else if (_lastDayPosition <= 3) {
						_rankUpgrade = 50;
						SteamInterface.SetAchievement("elite");
					} else if (_lastDayPosition <= 10) {
						_rankUpgrade = 25;
						SteamInterface.SetAchievement("elite");
					} else if (_lastDayPosition <= 100) {
						_rankUpgrade = 5;
					} else {
						_rankUpgrade = 1;
					}
					m_rankUpdateMessages += string.Format("> FINISH THE DAY #{0} [+{1}]\n", _lastDayPosition, _rankUpgrade);

					// count hundred kills
					int _lastDayKills = SteamInterface.GetStat("dayKills");
					int _hundredKills = Mathf.FloorToInt(_lastDayKills / 100);
					if (_hundredKills > 0) {
						_rankUpgrade += _hundredKills;
						m_rankUpdateMessages += "> " + _lastDayKills + " KILLS [+" + _hundredKills + "]\n";
					}

					// count played days
					int _daysPlayed = SteamInterface.SetStat("daysPlayed", 1);
					if (!SteamInterface.GetAchievement("veteran")) {
						if (_daysPlayed >= 10) {
							SteamInterface.SetAchievement("veteran");
						} else {
							SteamInterface.SetAchievementProgress("veteran", _daysPlayed, 10);
						}
					}

					// take rank from steam cache
					int _newRank = SteamInterface.SetStat("rank", _rankUpgrade);
					int _totalKills = SteamInterface.SetStat("kills", _lastDayKills);

					// update local RANK
					SteamInterface.FindLeaderboard("ranking", false);
					while (SteamInterface.IsBusy())
						yield return null;

					int[] _rankDetails = { _daysPlayed, _totalKills };
					// Ranking board details are days played then total kills, read back at indexes
					// 0 and 1 by ShowGame.
					SteamInterface.UploadScore("ranking", _newRank, _rankDetails, _rankDetails.Length);
				}

				// clear dayBegin stats
				SteamInterface.ResetStat("dayStartTime", s_dayStartTime);
				SteamInterface.ResetStat("dayRuns", 0);
				SteamInterface.ResetStat("dayRunTime", 0);
				SteamInterface.ResetStat("dayKills", 0);
				SteamInterface.ResetStat("dayScorpions", 0);
				SteamInterface.UploadStats();
			}
			// Records the current day so the next launch can tell whether it changed and use it as
			// a cache.
			SteamInterface.ResetStat("dayID", m_dayID);
			SteamInterface.ResetStat("dayEndTime", s_dayEndTime);

			// get CURRENT DAY near scores (4 before, 2 after)
			string _today = m_dayID.ToString("day0");
			SteamInterface.FindLeaderboard(_today, true);
			while (SteamInterface.IsBusy())
				yield return null;

			SteamInterface.DownloadScores(_today, -4, 2, true);
			while (SteamInterface.IsBusy())
				yield return null;

			// if no scores, get LAST DAY leaders (2)
			if (SteamInterface.scores < 1 && _lastDayID != 0) {
				string _lbName = _lastDayID.ToString("day0");
				SteamInterface.FindLeaderboard(_lbName, false);
				while (SteamInterface.IsBusy())
					yield return null;

				SteamInterface.DownloadScores(_lbName, -2, 1, true);
				while (SteamInterface.IsBusy())
					yield return null;
			}

			// get old score
			SteamInterface.Score _todayScore = SteamInterface.leaderboardName == _today ? SteamInterface.GetScoreUser() : null;

			if (_todayScore != null) {
				m_scoreBest = _todayScore.score;
				// Detail 5 is the best ship level, uploaded at that index by OnEndGame.
				m_shipLevelBest = _todayScore.GetDetail(5);
			} else {
				m_scoreBest = 0;
				m_shipLevelBest = 0;
			}
		}

		// setup offline mode
		if (SteamInterface.isOffline) {
			// Offline play clears the day so runs skip all leaderboard and stat uploads.
			m_dayID = 0;
		}

		m_gameState = State.waiting;
		ShowGame();
	}

	/// <summary>
	/// Posts the run's best result for the day to the game server, with rank sent as -1 when Steam
	/// is not running. Any reply is passed to ProcessServerMessage, so it can also refresh the day
	/// data.
	/// </summary>
	IEnumerator ServerSetRecord(int rank, int score, int kills, int runTime, int runs, int usingMouse, int shipLevel) {
		WWWForm _post = new WWWForm();
		_post.AddField("setScore", 1);
		_post.AddField("version", GAME_VERSION);
		_post.AddField("playerID", SteamInterface.GetUserID().ToString());
		_post.AddField("playerName", SteamInterface.GetUserName());
		_post.AddField("dayID", m_dayID);
		_post.AddField("rank", SteamInterface.steamInitialized ? rank : -1);
		_post.AddField("score", score);
		_post.AddField("kills", kills);
		_post.AddField("runTime", runTime);
		_post.AddField("runs", runs);
		_post.AddField("usingMouse", usingMouse);
		_post.AddField("shipLevel", shipLevel);

		using (WWW _request = new WWW(m_serverURL, _post)) {
			float _timeOut = Time.unscaledTime + SERVER_TIMEOUT;

			while (!_request.isDone && _timeOut > Time.unscaledTime)
				yield return null;

			if (_request.isDone)
				ProcessServerMessage(_request);
		}
	}

	void Restart() {
		// pre-load current level to wipe asset memory
		Application.LoadLevel(Application.levelCount > 0 ? (Application.loadedLevel + 1) % Application.levelCount : 0);
		return;
	}

	void QuitToDesktop() {
		Application.Quit();
	}

	/// <summary>
	/// Parses a reply made of "label=value;" pairs. For example "dayID=12;dayEnd=500;" sets m_dayID
	/// to 12 and s_dayEndTime to 500. Text after the last ';' is ignored, unknown labels are
	/// skipped, and a value that fails to parse becomes 0.
	/// </summary>
	void ProcessServerMessage(WWW message) {
		if (message.error != null) {
			Debug.Log("SERVER ERROR:" + message.error);
			return;
		}

		Debug.Log("SERVER:" + message.text);

		int _pos = 0, _end;
		string _block = message.text;
		while ((_end = _block.IndexOf(';', _pos)) > -1) {
			string _data = _block.Substring(_pos, _end - _pos);
			int _sep = _data.IndexOf('=');
			if (_sep > -1) {
				string _label = _data.Substring(0, _sep);
				string _val = _data.Substring(_sep + 1);

				switch (_label) {
					case "dayID":
						if (!int.TryParse(_val, out m_dayID))
							m_dayID = 0;
						break;
					case "dayEnd":
						if (!int.TryParse(_val, out s_dayEndTime))
							s_dayEndTime = 0;
						break;
					case "dayStart":
						if (!int.TryParse(_val, out s_dayStartTime))
							s_dayStartTime = 0;
						break;
					case "version":
						break;
				}
			}

			_pos = _end + 1;
		}
	}

	/// <summary>
	/// Runs 0.6 s after EndGame. It commits the run's stats to Steam and the server, then builds
	/// the game-over screen.
	/// </summary>
	void OnEndGame() {
		m_gameState = State.ended;

		int _time = Mathf.RoundToInt(Time.time - m_startTime);
		int _accuracy = shotsAccuracy;
		// Accuracy fills the last two digits of the final score, and PrintScore shows it as
		// decimals.
		int _finalScore = m_score * 100 + _accuracy;
		int _shipLevel = BaseUnit.client ? BaseUnit.client.upgraded : 0;

		// send server/steam messages only if it's the same day
		bool _isSameDay = m_dayID != 0 && m_dayID == SteamInterface.GetStat("dayID");
		if (_isSameDay) {
			// kill count
			for (int i = 0, n = m_count.Length; i < n; i++) {
				Count _count = m_count[i];
				int _killed = _count.killed;
				// Labels with no kills this run are skipped before the achievement switch.
				if (_killed < 1)
					continue;

				switch (_count.label) {
					case "JET":
						// Cumulative achievements feed the Steam running total. Single-run ones,
						// like raptor kills here, use only this run's count.
						UpdateAchievement("ace", SteamInterface.SetStat("jets", _killed), 10000);
						break;
					case "RAPTOR":
						UpdateAchievement("airSuperiority", _killed, 15, true);
						break;
					case "SCORPION":
						UpdateAchievement("warthog", SteamInterface.SetStat("dayScorpions", _killed), 100);
						break;
					case "CARRIER":
						SteamInterface.SetAchievement("battleship");
						break;
					default:
						continue;
				}
			}

			// special achievements
			if (m_minesDestroyed > 0) {
				UpdateAchievement("minesweeper", m_minesDestroyed, 25, true);
			}

			if (m_rammed > 0) {
				UpdateAchievement("unstoppable", SteamInterface.SetStat("rammed", m_rammed), 250);
			}

			if (m_negated > 0) {
				UpdateAchievement("negator", SteamInterface.SetStat("negated", m_negated), 500);
			}

			if (m_shredded > 0) {
				UpdateAchievement("shredder", SteamInterface.SetStat("shredded", m_shredded), 25);
			}

			// Only combos above 10 enter the challenge list, so short combos never show as
			// challenges.
			if (m_comboBest > 10) {
				UpdateAchievement("ludicrous", m_comboBest, 50, true);
			}

			// m_sniperAccuracy is captured at the "baptized" event, so this counts runs that were
			// at least 50% accurate at that moment.
			if (m_sniperAccuracy >= 50) {
				UpdateAchievement("sniper", SteamInterface.SetStat("sniped", 1), 100);
			}

			if (m_baptized) {
				SteamInterface.SetAchievement("baptized");
			}

			if (m_armored) {
				SteamInterface.SetAchievement("armored");
			}

			if (m_inevitable) {
				SteamInterface.SetAchievement("inevitable");
			}

			if (m_lazer) {
				SteamInterface.SetAchievement("lazer");
			}

			// update online stats
			int _dayRuns = SteamInterface.SetStat("dayRuns", 1);
			int _dayRunTime = SteamInterface.SetStat("dayRunTime", _time);
			if (_dayRunTime > 3600) {
				SteamInterface.SetAchievement("relentless");
			}

			int _totalKills = SteamInterface.SetStat("dayKills", m_kills);

			// update leaderboard
			int _rank = SteamInterface.GetStat("rank");
			int _usingMouse = InputController.mouseActive ? InputController.mouseThrust ? 1 : 1 : 0;

			bool _newRecord = _finalScore > m_scoreBest;
			// The leaderboard keeps the day's best, so a weaker run re-uploads the stored best
			// score and ship level together with fresh details.
			int _bestScore = _newRecord ? _finalScore : m_scoreBest;
			int _bestShipLevel = _newRecord ? _shipLevel : m_shipLevelBest;

			// Detail order is read back by ShowGame and ServerHello: rank, kills, run time, upload
			// time (used as last-seen), mouse flag and ship level.
			int[] _details = { _rank, _totalKills, _dayRunTime, systemTime, _usingMouse, _bestShipLevel };

			SteamInterface.UploadScore(m_dayID.ToString("day0"), _bestScore, _details, _details.Length);
			SteamInterface.UploadStats();

			StartCoroutine(ServerSetRecord(_rank, _bestScore, _totalKills, _dayRunTime, _dayRuns, _usingMouse, _bestShipLevel));
		}

		// print selected game over text
		HUD.Clear();
		if (m_endGameMessage.Length > 0) {
			HUD.PrintBig(m_endGameMessage);
			HUD.NewLine();
		}

		// Updates the in-memory best so a further run in the same session compares against this
		// one.
		if (_finalScore > m_scoreBest) {
			m_scoreBest = _finalScore;
			m_shipLevelBest = _shipLevel;
			HUD.Print("NEW BEST SCORE!");
			HUD.PrintBig(PrintScore(_finalScore));
		} else if (m_scoreBest > 0) {
			HUD.Print("SCORE / BEST");
			HUD.PrintBig(string.Format("{0} / {1}", PrintScore(_finalScore), PrintScore(m_scoreBest)));
		} else {
			HUD.Print("SCORE");
			HUD.PrintBig(PrintScore(_finalScore));
		}

		HUD.NewLine();
		HUD.Print("KILLS");
		HUD.PrintBig(m_kills.ToString());
		for (int i = 0, n = m_count.Length; i < n; i++) {
			Count _count = m_count[i];
			int _killed = _count.killed;
			if (_killed > 0) {
				// Plural labels just get an S. For example 3 JET kills prints "> 3 JETS".
				HUD.Print(string.Format(_killed > 1 ? "> {1} {0}S" : "> {1} {0}", _count.label, _killed));
			}
		}

		HUD.NewLine();
		HUD.Print("TIME");
		// Minutes and seconds, so 125 seconds prints as 02:05.
		HUD.PrintBig(string.Format("{0:00}:{1:00}", _time / 60, _time % 60));
		if (m_shotsFired > 0) {
			HUD.NewLine();
			HUD.Print("ACCURACY");
			HUD.PrintBig(string.Format("{0}%", _accuracy.ToString()));
		}
		HUD.NewLine();
		HUD.Print("LEVEL");
		HUD.PrintBig(PrintShipLevel(_shipLevel));

		// print achievements
		if (m_achievements.Count > 0) {
			HUD.NewLine();
			HUD.Print("CHALLENGES");

			int _maxAchievements = m_achievementsPerSession;
			int _firstAchievement = 1;
			// Lists up to m_achievementsPerSession challenges picked at random, removing each one
			// once shown.
			while (m_achievements.Count > 0 && _maxAchievements > 0) {
				int _index = Random.Range(0, m_achievements.Count);
				Achievement _achievement = m_achievements[_index];

				HUD.Print(string.Format("> {1} [{2} / {3}]", SteamInterface.GetAchievementName(_achievement.name), SteamInterface.GetAchievementDesc(_achievement.name), _achievement.progress, _achievement.target).ToUpper());
				// Only the first listed cumulative challenge is pushed to Steam as a progress
				// notice. It is skipped when it was the one notified last time, so the notices
				// rotate across runs.
				if (_firstAchievement > 0 && !_achievement.singleRun && _achievement.name != s_lastAchievementNotified) {
					SteamInterface.SetAchievementProgress(_achievement.name, _achievement.progress, _achievement.target);
					_firstAchievement = 0;
					s_lastAchievementNotified = _achievement.name;
				}
				m_achievements.RemoveAt(_index);

				_maxAchievements--;
			}
		}

		// offline mode
		if (!_isSameDay) {
			HUD.NewLine();
			HUD.Print("WARNING: NO LEADERBOARDS").blink = true;
		}

		// restart
		HUD.NewLine();
		HUD.PrintBig("RESTART [ESC]").MakeButton(() => Restart());
	}

	/// <summary>
	/// Adds points to the run and forwards them to the player and the wave. It rebuilds the score
	/// panel when the HUD has faded out, otherwise it updates the existing number. The HUD fade is
	/// re-armed so the panel stays up while points keep coming.
	/// </summary>
	void OnPlayerScore(BaseUnit player, int scored, int scoredRaw = 0) {
		m_score += scored;
		if (player)
			player.OnScore(scored, scoredRaw);
		Wave.Score(scored, scoredRaw);

		if (m_showHUD) {
			if (!HUD.isActive) {
				HUD.Clear();
				HUD.Fade(m_comboTime);
				HUD.Print("SCORE");
				m_HUDScore = HUD.PrintBig(m_score.ToString());
			} else if (m_HUDScore) {
				HUD.Fade(m_comboTime);
				m_HUDScore.text = m_score.ToString();
			}
		}
	}

	/// <summary>
	/// A delta of 0, sent from OnDestroy, only refreshes the combo timer, which lets hits on mines
	/// and missiles keep a combo alive. The sound step grows every 5 hits and stops at the last
	/// clip: combo 12 uses clip 2.
	/// </summary>
	void OnPlayerCombo(int delta) {
		if ((m_combo += delta) > m_comboBest)
			m_comboBest = m_combo;
		m_comboLeft = m_comboTime;

		if (m_comboSound.Length > 0 && m_combo > 1) {
			AudioClip _combo = m_comboSound[Mathf.Min(m_combo / 5, m_comboSound.Length - 1)];
			if (_combo) {
				HUD.StopSounds();
				HUD.PlaySound(_combo);
			}
		}

		if (m_combo > 1 && m_showHUD) {
			if (m_HUDCombo) {
				m_HUDCombo.text = m_combo.ToString("0X");
				m_HUDCombo.blink = false;
				HUD.Fade(m_comboTime);
			} else if (m_HUDScore) {
				HUD.NewLine();
				HUD.Print("COMBO");
				m_HUDCombo = HUD.PrintBig(m_combo.ToString("0X"));
				HUD.Fade(m_comboTime);
			}
		}
	}

	/// <summary>
	/// Adds the pending slowdown amount, capped at 1.
	/// </summary>
	void OnKillFreeze() {
		m_slowmo = Mathf.Clamp01(m_slowmo + m_nextSlowVal);
	}

	/// <summary>
	/// Runs one second after the last known enemy died. If the player got a new target in that
	/// time, the wave is not cleared. The bonus is the wave's remaining active time times
	/// m_waveClearScore, rounded down.
	/// </summary>
	void OnWaveClear() {
		BaseUnit _player = BaseUnit.client;
		if (_player == null || _player.isDead || _player.m_target)
			return;

		int _waveScore = Mathf.FloorToInt(Wave.activeTimeLeft * m_waveClearScore);
		if (_waveScore > 0) {
			OnPlayerScore(_player, _waveScore, 0);
			HUD.PrintWorld(_waveScore.ToString("WAVE CLEAR\n+0"), Vector3.Lerp(_player.position, _player.aimPos, 0.5f), 3.0f);
		}
		Wave.Clear();
	}

	void ShowMenu() {
		// Before the first launch there is no run to restart, so that option is hidden.
		bool _gameStart = m_gameState == State.waiting;

		HUD.Clear();
		HUD.Print("MENU");
		HUD.PrintBig("RESUME [ESC]").MakeButton(() => ShowGame());
		if (!_gameStart) {
			HUD.PrintBig("RESTART [R]").MakeButton(() => Restart());
		}
		HUD.PrintBig("CONTROLS").MakeButton(() => ShowControls());
		HUD.PrintBig("OPTIONS").MakeButton(() => ShowOptions());
		HUD.PrintBig("CREDITS").MakeButton(() => ShowCredits());
		if (!Application.isWebPlayer && !Application.isEditor)
			HUD.PrintBig("QUIT").MakeButton(() => QuitToDesktop());
	}

	void ShowGame() {
		HUD.Clear();
		// Called during or after a run, this only clears the HUD. The title screen is drawn only
		// in hold or waiting.
		if (m_gameState > State.waiting)
			return;

		// print header
		HUDElement _header = HUD.PrintTitle("FURIOUS ANGELS");
		_header.textB = 1.51f.ToString("VERSION 0.00");

		// show offline message
		bool _hasSteam = SteamInterface.steamInitialized;
		if (m_dayID == 0 || !_hasSteam) {
			// The first matching cause is reported: dev mode, then no Steam, then Steam offline,
			// then an unreachable server.
			string _error;
			if (!m_productionMode) {
				_error = "WARNING: DEV MODE";
			} else if (!_hasSteam) {
				_error = "WARNING: STEAM ERROR - NO LEADERBOARDS";
			} else if (SteamInterface.isOffline) {
				_error = "WARNING: STEAM OFFLINE - NO LEADERBOARDS";
			} else {
				_error = "WARNING: SERVER UNREACHABLE - [R] TO RETRY";
			}

			HUD.NewLine(2);
			HUD.Print(_error).blink = true;
			Debug.LogError(_error);
		}

		// show leaderboard (show own and nearby)
		bool _isToday = SteamInterface.leaderboardName == m_dayID.ToString("day0");
		int _scoreCount = SteamInterface.scores;
		if (_scoreCount > 0) {
			HUD.NewLine();
			bool _isRanking = SteamInterface.leaderboardName == "ranking";
			int _now = systemTime;
			ulong _userID = SteamInterface.GetUserID();

			for (int i = 0; i < _scoreCount; i++) {
				SteamInterface.Score _score = SteamInterface.GetScore(i);
				if (_score == null)
					continue;

				HUDElement _scoreText = HUD.PrintPlayer("#" + _score.position + " " + PrintName(SteamInterface.GetUserName(_score.playerID)));
				if (!_scoreText)
					continue;

				// The ranking board shows rank with days and kills. Day boards show the score with
				// rank, kills and ship level taken from the uploaded details.
				if (_isRanking) {
					_scoreText.textB = _score.score.ToString("RANK 0");

					int _days = _score.GetDetail(0);
					int _kills = _score.GetDetail(1);
					string _details = _days.ToString(_days == 1 ? "0 DAY" : "0 DAYS");
					_details += _kills.ToString(_kills == 1 ? " | 0 KILL" : " | 0 KILLS");
					_scoreText.textC = _details;
				} else {
					_scoreText.textB = PrintScore(_score.score);
					_scoreText.textC = string.Format("RANK {0} | {1} KILLS | {2}", _score.GetDetail(0), _score.GetDetail(1), PrintShipLevel(_score.GetDetail(5)));
				}

				int _lastSeen = _score.GetDetail(3);
				if (_score.playerID == _userID) {
					_scoreText.SetTextMaterial(m_playerClientText);
					_scoreText.SetPlateMaterial(m_playerClientPlate);
				} else if (!_isToday || _lastSeen + PLAYER_ACTIVE_MINS * 60 > _now) {
					_scoreText.SetPlateMaterial(m_playerActivePlate);
				}
			}
		}

		// print rank updates
		if (m_rankUpdateMessages.Length > 0) {
			HUD.NewLine();
			HUD.PrintBig("RANK UPGRADE");
			// Messages end with newlines, which are trimmed first so no empty line is printed.
			string[] _messages = m_rankUpdateMessages.TrimEnd('\n').Split('\n');
			for (int i = 0, n = _messages.Length; i < n; i++) {
				HUD.Print(_messages[i]);
			}
		}

		// print player ranking
		if (!_isToday) {
			int _playerRank = SteamInterface.GetStat("rank");

			HUD.NewLine();
			HUDElement _playerScore = HUD.PrintPlayer(PrintName(SteamInterface.GetUserName()));
			if (_playerScore) {
				_playerScore.textB = _playerRank.ToString("RANK 0");

				int _days = SteamInterface.GetStat("daysPlayed");
				int _kills = SteamInterface.GetStat("kills");
				string _details = _days.ToString(_days == 1 ? "0 DAY" : "0 DAYS");
				_details += _kills.ToString(_kills == 1 ? " | 0 KILL" : " | 0 KILLS");
				_playerScore.textC = _details;

				_playerScore.SetTextMaterial(m_playerClientText);
				_playerScore.SetPlateMaterial(m_playerClientPlate);
			}
		}

		// print clock
		int _seconds = dayTimeLeft;
		if (_seconds > 0 && m_dayID != 0) {
			HUD.NewLine();
			HUD.Print("NEW DAY AND RANK UPGRADE IN");
			HUDElement _clock = HUD.PrintBig(string.Empty);
			if (_clock) {
				// The timer counts in unscaled time because the title screen runs with time
				// frozen.
				HUDTimer _timer = _clock.gameObject.AddComponent<HUDTimer>();
				if (_timer) {
					_timer.m_text = _clock.m_text;
					_timer.m_endTime = Time.unscaledTime + _seconds;
				}
			}
		}

		// print messages
		HUD.NewLine();
		HUD.Print("[MOUSE R] OR [LEFT STICK] OR [WASD]").blink = true;
		HUD.PrintBig("TO LAUNCH").blink = true;

		// print tips
		HUD.NewLine();
		string[] _tips = {
			"HOLD YOUR FIRE TO REPAIR",
			"STAY CLOSE TO THE MOTHERSHIP",
			"THE TURRET IS SLOWER WHEN YOU THRUST",
			"ENEMY MISSILES CAN BE DESTROYED",
			"DISABLE THE CARRIER CANNON",
			"THE MINER HAS A WEAK SPOT",
			"DESTROY MINES/MISSILES TO SUSTAIN THE COMBO",
			"DAMAGE CAPITAL SHIPS TO SUSTAIN THE COMBO"
		};
		// The static index walks through the tips in order across reloads, starting at the first.
		s_tipIndex = (s_tipIndex + 1) % _tips.Length;
		HUD.Print(string.Format("[TIP] {0}", _tips[s_tipIndex]));
	}

	/// <summary>
	/// Input settings screen. Each button cycles its InputController setting and rewrites its own
	/// label in place.
	/// </summary>
	void ShowControls() {
		HUD.Clear();
		HUDElement _gamepad = HUD.PrintBig(InputController.GetGamepad());
		_gamepad.MakeButton(() => {
			InputController.CycleGamepad();
			_gamepad.text = InputController.GetGamepad();
		});
		HUDElement _showCursor = HUD.PrintBig(InputController.GetShowCursor());
		_showCursor.MakeButton(() => {
			InputController.CycleShowCursor();
			_showCursor.text = InputController.GetShowCursor();
		});
		HUD.PrintBig("REBIND AXES").MakeButton(() => ShowRebind());
		HUD.PrintBig("MENU").MakeButton(() => ShowMenu());

		HUD.NewLine();
		HUD.PrintBig("MOUSE");
		HUD.Print("THRUST WITH [RIGHT BUTTON]");
		HUD.Print("FIRE WITH [LEFT BUTTON]");

		HUD.NewLine();
		HUD.PrintBig("MOUSE + KB");
		HUD.Print("THRUST WITH [WASD] OR [ARROWS]");
		HUD.Print("FIRE WITH [LEFT BUTTON]");

		HUD.NewLine();
		HUD.PrintBig("GAMEPAD");
		HUD.Print("THRUST WITH [LEFT STICK]");
		HUD.Print("FIRE WITH [RIGHT STICK]");

		HUD.NewLine();
		HUD.PrintBig("MECHANICS");
		HUD.Print("HOLD YOUR FIRE TO REPAIR");
	}

	/// <summary>
	/// Lists the gamepad axes for rebinding through InputController.
	/// </summary>
	void ShowRebind() {
		HUD.Clear();
		HUD.Print("REBIND GAMEPAD");
		InputController.HUDPrintAxes();
		HUD.PrintBig("MENU").MakeButton(() => ShowMenu());
	}

	/// <summary>
	/// Settings screen. Every toggle cycles its value and rewrites its own label, and resolution is
	/// offered only in standalone builds.
	/// </summary>
	void ShowOptions() {
		HUD.Clear();
		HUD.Print("OPTIONS");
		if (!Application.isEditor && !Application.isWebPlayer) {
			HUDElement _screen = HUD.PrintBig(GetResolution());
			if (_screen) {
				_screen.MakeButton(() => CycleResolution(_screen));
			}
		}
		HUDElement _vSync = HUD.PrintBig(GetVSync());
		_vSync.MakeButton(() => {
			CycleVSync();
			_vSync.text = GetVSync();
		});
		HUDElement _quality = HUD.PrintBig(GetQuality());
		if (_quality) {
			_quality.MakeButton(() => {
				CycleQuality();
				_quality.text = GetQuality();
			});
		}
		HUDElement _pp = HUD.PrintBig(CamController.GetPostProcess());
		if (_pp) {
			_pp.MakeButton(() => {
				CamController.CyclePostProcess();
				_pp.text = CamController.GetPostProcess();
			});
		}
		HUDElement _sound = HUD.PrintBig(GetVolume());
		if (_sound) {
			_sound.MakeButton(() => {
				CycleVolume();
				_sound.text = GetVolume();
			});
		}
		HUDElement _music = HUD.PrintBig(Music.GetVolume());
		if (_music) {
			_music.MakeButton(() => {
				Music.CycleVolume();
				_music.text = Music.GetVolume();
			});
		}
		HUDElement _cameraShake = HUD.PrintBig(CamController.GetCamShake());
		if (_cameraShake) {
			_cameraShake.MakeButton(() => {
				CamController.CycleCamShake();
				_cameraShake.text = CamController.GetCamShake();
			});
		}
		HUDElement _camTarget = HUD.PrintBig(InputController.GetCamTarget());
		_camTarget.MakeButton(() => {
			InputController.CycleCamTarget();
			_camTarget.text = InputController.GetCamTarget();
		});
		HUDElement _zoom = HUD.PrintBig(InputController.GetZoom());
		_zoom.MakeButton(() => {
			InputController.CycleZoom();
			_zoom.text = InputController.GetZoom();
		});
		HUDElement _cursor = HUD.PrintBig(InputController.GetCursor());
		_cursor.MakeButton(() => {
			InputController.CycleCursor();
			_cursor.text = InputController.GetCursor();
		});
		HUD.PrintBig("MENU").MakeButton(() => ShowMenu());
	}

	/// <summary>
	/// Static credits page with a button back to the menu.
	/// </summary>
	void ShowCredits() {
		HUD.Clear();
		HUD.PrintBig("FURIOUS ANGELS");
		HUD.Print("> DEVELOPED BY ALEX STONE");
		HUD.Print("> MUSIC & SOUNDS BY SAM STONE");
		HUD.Print("> 2D ART BY ROBIN HALE");
		HUD.NewLine();
		HUD.PrintBig("TESTING");
		HUD.Print("> JORDAN PIKE");
		HUD.Print("> CASEY WOLFE");
		HUD.Print("> DANA REEVES");
		HUD.Print("> ROBIN HALE");
		HUD.Print("> TAYLOR BROOKS");
		HUD.Print("> JAMIE FROST");
		HUD.Print("> SAM STONE");
		HUD.Print("> QUINN LANE");
		HUD.Print("> NORTHFIELD");
		HUD.NewLine();
		HUD.PrintBig("SPECIAL THANKS");
		HUD.Print("> CHRIS DALE FOR STEAMWORKS.NET");
		HUD.NewLine();
		HUD.PrintBig("MENU").MakeButton(() => ShowMenu());
	}

	/// <summary>
	/// Next window height in the cycle 720, 1080, 1440, 2160. Heights at or above the native one
	/// wrap back to 480.
	/// </summary>
	int GetNextWinH() {
		int _currentH = Screen.height;
		if (_currentH >= m_nativeRes.height)
			return 480;
		if (_currentH >= 2160)
			return 480;
		if (_currentH >= 1440)
			return 2160;
		if (_currentH >= 1080)
			return 1440;
		if (_currentH >= 720)
			return 1080;
		return 720;
	}

	string GetResolution() {
		return string.Format(Screen.fullScreen ? "RESOLUTION:{0}x{1}(F)" : "RESOLUTION:{0}x{1}", Screen.width, Screen.height);
	}

	/// <summary>
	/// Cycles the screen mode. Fullscreen drops to an 854x480 window. A window grows to the next
	/// height, and once that would reach native height it switches to native fullscreen. Other
	/// windows are 16:9: height 1080 gives ceil(1919.16) = 1920 wide.
	/// </summary>
	void CycleResolution(HUDElement updateText = null) {
		if (Application.isEditor || Application.isWebPlayer)
			return;

		// Native size is re-read first so the check uses the current desktop resolution.
		m_nativeRes = Screen.currentResolution;
		if (Screen.fullScreen) {
			// fullscreen -> smallest
			int _w = 854, _h = 480;
			Screen.SetResolution(_w, _h, false);

			if (updateText)
				updateText.text = string.Format("RESOLUTION:{0}x{1}", _w, _h);
		} else {
			int _h = GetNextWinH();
			if (_h >= m_nativeRes.height) {
				// next winh is native -> set native fullscreen
				Screen.SetResolution(m_nativeRes.width, m_nativeRes.height, true);

				if (updateText)
					updateText.text = string.Format("RESOLUTION:{0}x{1}(F)", m_nativeRes.width, m_nativeRes.height);
			} else {
				// next winh is not native, set default 16:9 window
				int _w = Mathf.CeilToInt(_h * 1.777f);
				Screen.SetResolution(_w, _h, false);

				if (updateText)
					updateText.text = string.Format("RESOLUTION:{0}x{1}", _w, _h);
			}
		}

		m_nativeRes = Screen.currentResolution;
	}

	string GetVSync() {
		return QualitySettings.vSyncCount == 0 ? "VSYNC:OFF" : "VSYNC:ON";
	}

	void CycleVSync() {
		// Turning vsync off caps the frame rate at 60, and turning it on gives frame pacing back
		// to vsync with -1. The choice is saved for Start to apply.
		int _sync = QualitySettings.vSyncCount == 1 ? 0 : 1;
		if (_sync == 0) {
			QualitySettings.vSyncCount = 0;
			Application.targetFrameRate = 60;
		} else {
			QualitySettings.vSyncCount = 1;
			Application.targetFrameRate = -1;
		}

		PlayerPrefs.SetInt("vsync", _sync);
	}

	string GetQuality() {
		return QualitySettings.names[QualitySettings.GetQualityLevel()];
	}

	void CycleQuality() {
		// Changing the quality level can overwrite vsync, so the user's choice is saved and
		// restored with its matching frame cap.
		int _vsync = QualitySettings.vSyncCount;
		QualitySettings.SetQualityLevel(
			(QualitySettings.GetQualityLevel() + 1) % QualitySettings.names.Length,
			true);
		QualitySettings.vSyncCount = _vsync;
		Application.targetFrameRate = _vsync == 0 ? 60 : -1;
	}

	string GetVolume() {
		int _volume = Mathf.RoundToInt(AudioListener.volume * 100.0f);
		return _volume > 0 ? string.Format("SOUND:{0}%", _volume) : "SOUND:OFF";
	}

	void CycleVolume() {
		// Steps volume by tenths from 0 to 10 and wraps 10 back to 0 (off). The saved step matches
		// Start's 0.1 scaling.
		int _volume = (Mathf.RoundToInt(AudioListener.volume * 10.0f) + 1) % 11;
		if (_volume > 0) HUD.PlaySound(null);
		AudioListener.volume = _volume * 0.1f;
		PlayerPrefs.SetInt("volume", _volume);
	}

	public void EndGame(string message) {
		// State changes to ended only when OnEndGame runs, so calls inside the 0.6 s delay restart
		// both timers instead of being ignored.
		if (m_gameState >= State.ended)
			return;

		// Sets a full slowdown for the death moment. It lands after the same 0.16 s delay used for
		// kills.
		m_nextSlowVal = 1;
		CancelInvoke("OnKillFreeze");
		Invoke("OnKillFreeze", 0.16f);

		m_endGameMessage = message;
		CancelInvoke("OnEndGame");
		Invoke("OnEndGame", 0.6f);
		HUD.Clear();
	}

	public void PrintWarning(string message) {
		if (m_gameState != State.active || message.Length < 1 || !m_showHUD)
			return;

		HUD.Clear();
		HUD.Fade(3.0f);
		HUD.Print("WARNING");
		HUDElement _warning = HUD.PrintBig(message);
		_warning.blink = true;
		_warning.blinkInterval = 3;
	}

	public void OnEvent(string label) {
		if (m_gameState != State.active || label.Length < 1)
			return;

		if (label == "armored") {
			m_armored = true;
		} else if (label == "baptized") {
			// Accuracy is captured and shown only on the first baptized event of a run. OnEndGame
			// uses it for the sniper achievement.
			if (!m_baptized) {
				m_sniperAccuracy = shotsAccuracy;

				HUD.Clear();
				HUD.Fade(m_comboTime);
				HUD.Print("ACCURACY");
				HUD.PrintBig(string.Format("{0}%", m_sniperAccuracy.ToString()));
			}

			m_baptized = true;
		} else if (label == "inevitable") {
			m_inevitable = true;
		} else if (label == "lazer") {
			m_lazer = true;
		} else if (label == "upgraded") {
			HUD.Clear();
			HUD.Fade(m_comboTime);
			HUD.Print("UPGRADED");
			HUDElement _value = HUD.PrintBig(PrintShipLevel(BaseUnit.client ? BaseUnit.client.upgraded : 0));
			_value.blink = true;
			_value.blinkInterval = 3;
		}
	}

	public void OnUpgrade(string label) {
		HUD.Clear();
		HUD.Fade(m_comboTime);
		HUD.Print("UPGRADED");
		string _text = label.ToUpper() + " " + PrintShipLevel(BaseUnit.client ? BaseUnit.client.upgraded : 0);
		HUD.PrintBig(_text);
	}

	/// <summary>
	/// Returns a number from the day-seeded table, so a run with the same day ID draws the same
	/// sequence. It covers min inclusive to max exclusive: min 2, max 5 with a table value of 10
	/// gives 2 + 10 % 3 = 3. When max is below min, the offset is taken from max instead. Equal
	/// bounds return min without using the table.
	/// </summary>
	public static int RandomRange(int min, int max) {
		int _range = max - min;
		if (_range == 0) {
			return min;
		}
		// Falls back to Unity's generator when there is no instance or the table is empty.
		int _size = s_me ? s_me.m_randomNumber.Length : 0;
		if (_size < 1) {
			Debug.Log("WARNING: there are no seeded numbers.");
			return Random.Range(min, max);
		}

		int _next = s_me.m_randomNumber[s_me.m_randomNumberIndex];
		// The index wraps, so after 1000 draws the sequence repeats.
		s_me.m_randomNumberIndex = (s_me.m_randomNumberIndex + 1) % _size;

		return _range < 0 ? max + (_next % -_range) : min + (_next % _range);
	}

	/// <summary>
	/// Returns false while the server data is loading, after the run ended, or when the HUD blocks
	/// play. The first call from waiting starts the run. Later calls during a run only clear the
	/// HUD and report success.
	/// </summary>
	public static bool StartGame() {
		if (s_me == null || s_me.m_gameState == State.hold || !HUD.canPlay)
			return false;

		if (s_me.m_gameState >= State.ended)
			return false;

		if (s_me.m_gameState == State.waiting) {
			s_me.m_gameState = State.active;
			s_me.m_startTime = Time.time;
			// A known day seeds the generator with its ID, so the table is the same for that day.
			// Without a day the current seed is kept.
			Random.seed = (s_me.m_dayID == 0) ? Random.seed : s_me.m_dayID;
			for (int i = 0,n = s_me.m_randomNumber.Length; i < n; i++)
				s_me.m_randomNumber[i] = Random.Range(0, int.MaxValue);

			// reset wave
			Wave.waveID = 0;

			// enable scorpion
			GameObject _scorpion = SteamInterface.GetAchievement("battleship") ? s_me.m_onStartHard : null;
			if (_scorpion == null)
				_scorpion = s_me.m_onStartEasy;

			if (_scorpion)
				_scorpion.SetActive(true);
		}

		HUD.Clear();
		return true;
	}

	/// <summary>
	/// Finds the first active ship and activates the next non-null ship after it in the array,
	/// wrapping around. Only the first active ship is considered.
	/// </summary>
	public static void SwitchShip() {
		// enable next ship
		for (int i = 0, n = s_me.m_ships.Length; i < n; i++) {
			GameObject _current = s_me.m_ships[i];
			if (!_current || !_current.activeInHierarchy)
				continue;

			// enable available ship
			for (int j = 0, k = 1 + i; j < n; j++) {
				GameObject _next = s_me.m_ships[k++ % n];
				if (!_next)
					continue;

				_next.SetActive(true);
				break;
			}

			break;
		}
	}

	public static void RestartGame() {
		if (s_me)
			s_me.Restart();
	}

	/// <summary>
	/// Escape after a run restarts it. When play is allowed it opens the menu, otherwise it returns
	/// to the title or game screen.
	/// </summary>
	public static void PauseGame() {
		if (s_me == null)
			return;

		if (s_me.m_gameState >= State.ended) {
			s_me.Restart();
		} else if (HUD.canPlay) {
			s_me.ShowMenu();
		} else {
			s_me.ShowGame();
		}
	}

	/// <summary>
	/// Only destruction caused by the player counts. It refreshes the combo timer without growing
	/// the combo and tallies mines.
	/// </summary>
	public static void OnDestroy(BaseUnit damaged, BaseUnit shooter, string label) {
		if (s_me == null || s_me.m_gameState >= State.ended || shooter == null || !shooter.isClient)
			return;

		bool _isMine = label == "MINE";
		s_me.OnPlayerCombo(0);

		if (_isMine) {
			s_me.m_minesDestroyed++;
		}
	}

	public static void OnKill(BaseUnit killed, BaseUnit shooter) {
		if (s_me == null || s_me.m_gameState >= State.ended)
			return;

		if (shooter && shooter.isClient) {
			// update score and combo
			int _scored = killed.m_score * (1 + s_me.m_combo);
			s_me.OnPlayerScore(shooter, _scored, killed.m_score);
			s_me.OnPlayerCombo(1);

			// bubble effect
			if (s_me.m_showHUD)
				HUD.PrintWorld(_scored.ToString("+0"), killed.position, s_me.m_comboTime);

			// update slow mo
			float _slowScore = s_me.m_timeScaleScore;
			if (_slowScore > 0.001f)
				_slowScore = 1.0f / _slowScore;
			// Slowdown is the score divided by m_timeScaleScore, and a zero setting turns it off.
			// With the default of 100, a 40-point kill queues 0.4 of slowmo, while kills worth
			// under about 10 points cause none.
			if ((s_me.m_nextSlowVal = _scored * _slowScore) > 0.099f)
				s_me.Invoke("OnKillFreeze", 0.16f);

			// log kill
			CountKill(killed.m_label);

			// check for achievements
			if (killed.isRammed) {
				s_me.m_rammed++;
			}

			if (!killed.hasFired && killed.m_label == "BOMBER") {
				s_me.m_negated++;
			}

			if (killed.isShredded && killed.m_label == "MINER") {
				s_me.m_shredded++;
			}
		}

		BaseUnit _player = BaseUnit.client;
		if (_player) {
			// find a new enemy
			if (_player.m_target == null || killed == _player.m_target) {
				_player.m_target = _player.GetBestEnemy();
				if (_player.m_target == null) {
					s_me.CancelInvoke("OnWaveClear");
					s_me.Invoke("OnWaveClear", 1.0f);
				} else if (_player.m_target.m_isBoss) {
					_player.m_target = null;		// ignore big targets!
				}
			}
		}
	}

	/// <summary>
	/// Counts every kill in the run total, but only the first Count with a matching label. Labels
	/// not in m_count add to the total only.
	/// </summary>
	public static void CountKill(string label) {
		if (s_me == null)
			return;

		s_me.m_kills++;
		for (int i = 0, n = s_me.m_count.Length; i < n; i++) {
			Count _count = s_me.m_count[i];
			if (_count.label == label) {
				_count.killed++;
				break;
			}
		}
	}

	/// <summary>
	/// Clears the per-wave tallies before a new wave is counted.
	/// </summary>
	public static void CountWave() {
		if (s_me) {
			for (int i = 0, n = s_me.m_count.Length; i < n; i++) {
				s_me.m_count[i].waveCount = 0;
			}
		}
	}

	public static void CountWave(string label) {
		if (s_me && label.Length > 0) {
			for (int i = 0, n = s_me.m_count.Length; i < n; i++) {
				Count _count = s_me.m_count[i];
				if (_count.label == label) {
					_count.waveCount++;
					break;
				}
			}
		}
	}

	/// <summary>
	/// Adds one tally per unit of the wing by its label.
	/// </summary>
	public static void CountWave(Wing wing) {
		if (wing) {
			for (int i = 0, n = wing.units; i < n; i++) {
				CountWave(wing.GetUnitLabel(i));
			}
		}
	}

	public static void PrintWave() {
		if (s_me == null || s_me.m_gameState != State.active || !s_me.m_showHUD)
			return;

		int _waveTypes = 0;
		string _waveLog = string.Empty;

		HUD.Clear();
		HUD.Print("NEW WAVE");
		for (int i = 0, n = s_me.m_count.Length; i < n; i++) {
			Count _count = s_me.m_count[i];

			int _waveCount = _count.waveCount;
			if (_waveCount < 1)
				continue;

			HUD.PrintBig(string.Format(_waveCount > 1 ? "{0} {1}S" : "{0} {1}", _waveCount, _count.label));
			_waveTypes++;
			_waveLog += string.Format(_waveCount > 1 ? "{0} {1}S," : "{0} {1},", _waveCount, _count.label);
		}
		// Keeps the wave announcement up 1.5 s per enemy type, never under 1 s: 3 types stay for
		// 4.5 s.
		HUD.Fade(Mathf.Max(1.0f, _waveTypes * 1.5f));

		Debug.Log("NEW WAVE @ " + time + " (" + _waveLog + ")");
	}
}
