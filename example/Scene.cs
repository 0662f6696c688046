// The game's one scene, built in code with Unity's API: the plainest stand-in of the scene data the game was made with.
// Art and sound are blank placeholders (meshes with bounds, silent clips with a length).
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityStandardAssets.ImageEffects;

public static class Scene
{
	public static GameManager game;
	public static HUD hud;
	public static CamController cam;
	public static InputController input;
	public static Music music;
	public static HUDTextInput textInput;
	public static Angel player;
	public static AngelBody body, upgradeBody;
	public static TriggerEnter beacon;
	public static Wing jets, miners, carriers;
	public static WaveSimple firstWave;
	public static WaveRank rankWave;

	static List<GameObject> s_roots;
	static Transform s_prefabs, s_events;
	static Material s_mat, s_hit;
	static Bullet s_enemyBullet;
	static BulletBeam s_enemyBeam;
	static Mine s_mine;
	static Missile s_missile;
	static GameObject s_flak;
	static AIAngel s_jet;

	public static void Build(string serverUrl)
	{
		// A fresh list each build, so roots from an earlier build are not activated again at the
		// end.
		s_roots = new List<GameObject>();
		s_mat = new Material();
		s_hit = new Material();

		// Camera: above the ground plane, looking down at its centre
		var camGo = Root("Main Camera");
		camGo.tag = "MainCamera";
		// 100 up and 100 / tan(75°) ≈ 26.795 back, so at a 75° pitch the view centre lands on the
		// origin.
		camGo.transform.position = new Vector3(0f, 100f, -26.795f);
		camGo.transform.rotation = Quaternion.Euler(75f, 0f, 0f);
		camGo.AddComponent<Camera>().fieldOfView = 30.4f;
		cam = camGo.AddComponent<CamController>();
		cam.m_AA = camGo.AddComponent<Antialiasing>();
		cam.m_vignette = camGo.AddComponent<VignetteAndChromaticAberration>();
		cam.m_bloom = camGo.AddComponent<Bloom>();
		cam.m_grading = camGo.AddComponent<ColorCorrectionLookup>();
		cam.m_black = Obj("Black", camGo.transform, Vector3.forward, false);
		cam.m_camAccel = 2f;
		cam.m_fovAccel = 2f;
		cam.m_shakes = new[] { Shake("burn", 0.4f, 0.2f, true), Shake("fire", 0.2f, 0.1f, true), Shake("hit", 1.5f, 0.3f, false),
			Shake("explosion", 3f, 0.6f, true), Shake("flak", 2f, 0.4f, false), Shake("beam", 1.5f, 0.3f, false), Shake("upgrade", 4f, 1f, false) };

		// Game: manager, input with its cursor, music, sounds
		var gameGo = Root("Game");
		// The lambdas below capture this local, so they keep calling this build's manager even if
		// a later Build replaces the static field.
		var gm = game = gameGo.AddComponent<GameManager>();
		game.m_serverURL = serverUrl;
		game.m_productionMode = true;
		// Shared with endlessWave.m_count below, so both count arrays hold the same labels in the
		// same order.
		string[] labels = { "JET", "RAPTOR", "SCORPION", "CARRIER", "BOMBER", "MINER" };
		game.m_count = new GameManager.Count[labels.Length];
		for (int i = 0; i < labels.Length; i++)
			game.m_count[i] = new GameManager.Count { label = labels[i] };
		game.m_comboSound = new[] { Clip("combo1"), Clip("combo2"), Clip("combo3") };
		game.m_comboEnd = Clip("comboEnd");
		game.m_playerClientText = new Material();
		game.m_playerClientPlate = new Material();
		game.m_playerActivePlate = new Material();
		input = gameGo.AddComponent<InputController>();
		input.m_cursor = Sprite(Obj("Cursor", gameGo.transform), 6, false);
		music = gameGo.AddComponent<Music>();
		music.m_track = Clip("music", 60f);
		var sounds = gameGo.AddComponent<SoundManager>();
		sounds.m_sounds = new[] { Sound("explosion", 2, 0.8f, 1.2f), Sound("wreck", 1, 0.9f, 1.1f) };

		// HUD on the UI layer: text root above the plane the camera centres on, inactive line templates
		var hudGo = Root("HUD", 5);
		hud = hudGo.AddComponent<HUD>();
		hud.m_textRoot = Obj("Text", hudGo.transform, new Vector3(0f, 5f, 0f)).transform;
		hud.m_text = Element(hudGo.transform, "TextLine", 1f);
		hud.m_textBig = Element(hudGo.transform, "TextBig", 1.5f);
		hud.m_textPlayer = Element(hudGo.transform, "TextPlayer", 1.5f);
		hud.m_textTitle = Element(hudGo.transform, "TextTitle", 3f);
		hud.m_textTitle.m_activateSound = Clip("title");
		hud.m_textWorld = Obj("TextWorld", hudGo.transform, Vector3.zero, false).AddComponent<TextMesh>();
		hud.m_audio = hudGo.AddComponent<AudioSource>();
		hud.m_defaultSound = Clip("select");
		var board = Obj("Board", hudGo.transform, new Vector3(0f, 5f, -20f)).AddComponent<HUDBoard>();
		board.m_root = Obj("Rows", board.transform).transform;
		board.m_player = Obj("Row", board.transform, Vector3.zero, false);
		board.m_playerName = Text(board.m_player.transform, "Name", new Vector3(-10f, 0f, 0f), out _);
		board.m_playerScore = Text(board.m_player.transform, "Score", new Vector3(10f, 0f, 0f), out _);
		board.m_color = Color.white;
		board.m_colorHighlight = Color.yellow;
		board.m_playerOffset = -1f;
		textInput = Obj("TextInput", hudGo.transform, new Vector3(0f, 5f, -25f), false).AddComponent<HUDTextInput>();
		textInput.m_text = textInput.gameObject.AddComponent<TextMesh>();
		textInput.m_onEdited = new StringEvent();
		// GameManager.score is read when the name is edited, not when the scene is built.
		textInput.m_onEdited.AddPersistentListener(name => board.AddPlayer(name, GameManager.score.ToString(), true));

		// Prefabs: active templates under an inactive root, so Weapon's clones come out active
		s_prefabs = Root("Prefabs", 0, false).transform;
		var bullet = MakeBullet("Bullet", 200f, 150f, 1f);
		var heavy = MakeBullet("HeavyBullet", 220f, 160f, 1.5f);
		heavy.m_damageUpgrade = 0.5f;
		heavy.m_forceUpgrade = 0.5f;
		heavy.m_speedUpgrade = 20f;
		heavy.m_kick = 0.05f;
		// Starts inactive; only the heavy bullet lists it as a second mesh after its own.
		var mk2 = Obj("MeshMk2", heavy.transform, Vector3.zero, false);
		Visual(mk2, Vector3.one * 0.8f);
		heavy.m_meshes = new[] { heavy.m_mesh, mk2 };
		s_enemyBullet = MakeBullet("EnemyBullet", 100f, 100f, 1f);
		// Overrides the radius of 1 that MakeBullet gives every bullet.
		s_enemyBullet.m_radius = 0f;
		var beam = MakeBeam("Beam", 120f, 2f);
		s_enemyBeam = MakeBeam("EnemyBeam", 80f, 3f);
		s_enemyBeam.m_shakeOnImpact = "beam";
		s_mine = Shot<Mine>("Mine", 2f);
		s_mine.m_body = Rb(s_mine.gameObject, 1f, 1f);
		Box(s_mine.gameObject, Vector3.one * 2f, false);
		s_mine.m_thrustDuration = 6f;
		s_mine.m_lifetime = 12f;
		s_mine.m_targetPrediction = 0.5f;
		s_missile = Shot<Missile>("Missile", 2f);
		s_missile.m_body = Rb(s_missile.gameObject, 1f, 0f);
		// The missile moves kinematically, so the drag of 0 passed to Rb has no part in its
		// flight.
		s_missile.m_body.isKinematic = true;
		Box(s_missile.gameObject, Vector3.one * 1.5f, false);
		// Rises from 0 at time 0 to 1 at time 0.5 and holds there after the last key.
		s_missile.m_accel = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f));
		s_missile.m_speed = 15f;
		s_missile.m_speedFinal = 60f;
		s_missile.m_rotation = 30f;
		s_missile.m_rotationFinal = 120f;
		s_missile.m_lifetime = 4f;
		s_missile.m_targetPrediction = 0.5f;
		s_flak = Obj("Flak", s_prefabs);
		Visual(s_flak, Vector3.one * 3f);
		// Must exist before Carrier runs, since the carrier's elevator launches this template.
		s_jet = Jet(s_prefabs, Vector3.zero);

		// Events: inactive objects whose TriggerEvent calls the game when enabled
		s_events = Root("Events").transform;

		// Player on layer 9: two bodies, the second brought in by the upgrade section
		var playerGo = Root("Player", 9);
		var rb = Rb(playerGo, 1f, 0f);
		player = playerGo.AddComponent<Angel>();
		player.m_body = rb;
		player.m_audio = playerGo.AddComponent<AudioSource>();
		player.m_label = "ANGEL";
		player.m_stayAfterDeath = true;
		player.m_viewSizeMax = 130f;
		player.m_viewSizeFocus = 80f;
		player.m_camShakeOnBurn = "burn";
		player.m_camShakeOnFire = "fire";
		// The player and the camera controller share one target transform.
		player.m_camTarget = cam.m_target = Root("CamTarget").transform;
		// The listeners run in the order given: end the game, clear the board, then show the name
		// input.
		player.m_onDeath = EventObj("Death", 0f, () => gm.EndGame("SHOT DOWN"), board.Clear, () => textInput.gameObject.SetActive(true));
		var controls = playerGo.AddComponent<ClientControls>();
		controls.m_arrowSmall = Shape(2f);
		controls.m_arrowMed = Shape(3f);
		controls.m_arrowBig = Shape(4f);
		controls.m_arrowFrames = new Mesh[0];
		controls.m_arrowMesh = Visual(Obj("Arrow", playerGo.transform), Vector3.one * 2f);
		controls.m_targetReticle = Visual(Obj("Reticle", playerGo.transform), Vector3.one * 3f);
		controls.m_HUDText = Obj("HUDText", playerGo.transform, new Vector3(0f, 0f, -8f)).AddComponent<TextMesh>();
		controls.m_HUDLabel = Obj("HUDLabel", controls.m_HUDText.transform, new Vector3(0f, 0f, -1.5f)).AddComponent<TextMesh>();
		var takeoff = playerGo.AddComponent<Animator>();
		takeoff.AddEvent("takeoff", 0f, "TakeoffMessage");
		var hint = playerGo.AddComponent<Elevator>();
		hint.m_anim = takeoff;
		hint.m_owner = player;
		hint.m_animTrigger = "takeoff";
		hint.m_startAfter = 2f;
		hint.m_units = new Elevator.Unit[0];
		var repair = Sprite(Obj("Repair", playerGo.transform, new Vector3(0f, 0f, 4f), false), 2, true);
		// Only the first body starts active; the upgrade body stays hidden until the upgrade
		// section brings it in.
		body = PlayerBody("Body", 1, 1f, 30f, bullet, 60f, true);
		body.m_scoreLeftToUpgrade = 5;
		body.m_repairSprite = repair;
		body.m_weapon.m_magazines = 2;
		body.m_weapon.m_cycleRate = 0.3f;
		// Chained after the main gun, as a secondary weapon that fires one shot per trigger press.
		var launcher = body.m_weapon.m_next = Gun<Weapon>(player, body.transform, new Vector3(0f, 0f, 3f), s_missile, 3, 0.2f, 2f, 0f);
		launcher.m_mode = Weapon.Mode.secondary;
		launcher.m_fullAuto = false;
		launcher.m_reloadedSound = Clip("reloaded");
		upgradeBody = PlayerBody("UpgradeBody", 3, 2f, 40f, bullet, 80f, false);
		upgradeBody.m_scoreLeftToUpgrade = 20;
		upgradeBody.m_scoreLeftToUpgradeNext = 20;
		upgradeBody.m_ramSpeed = 5f;
		upgradeBody.m_ramDamage = 5f;
		upgradeBody.m_invulnerableOnUpgrade = 2f;
		upgradeBody.m_repairSprite = repair;
		upgradeBody.m_onUpgrade = EventObj("UpgradeMax", 0f, () => gm.OnUpgrade("angel"));
		// The extra critical heads the chain and hands on to the upgrade body's own critical.
		Crit(player, upgradeBody.transform, new Vector3(2.5f, 0f, 0f), 2f, 5f, 1, Critical.RegenMode.normal).m_next = upgradeBody.m_critical;
		upgradeBody.m_weaponAlt = Gun<Weapon>(player, upgradeBody.transform, new Vector3(0f, 0f, 3f), beam, 1, 0.3f, 0.3f, 10f);
		var upgrade = upgradeBody.m_weapon.gameObject.AddComponent<WeaponUpgrade>();
		upgrade.m_weapon = upgradeBody.m_weapon;
		upgrade.m_newRounds = 20;
		upgrade.m_newFireRate = 0.08f;
		upgrade.m_newReload = 0.6f;
		upgrade.m_newProjectile = heavy;
		upgrade.m_turretSpeedMultiplier = 1.5f;
		var booster = upgradeBody.m_engine.m_next = Obj("Booster", upgradeBody.m_engine.transform).AddComponent<AngelEngine>();
		booster.m_unit = player;
		booster.m_thrustOnBurn = 30f;
		// A booster that adds burn thrust only, without adding any turning.
		booster.m_rotation = booster.m_rotationOnBurn = 0f;
		booster.m_boostEffect = new ParticleSystem[0];
		var section = Obj("Section", playerGo.transform, new Vector3(0f, 0f, -15f), false).AddComponent<AngelSection>();
		section.m_target = upgradeBody.gameObject;
		section.m_next = EventObj("Upgraded", 0f, () => gm.OnEvent("upgraded"));
		section.m_camShake = "upgrade";
		// The first body's upgrade switches on the section object, which targets the upgrade body.
		body.m_onUpgrade = section.gameObject;

		// World: two maps with sections (and a rock the fighters avoid), a beacon to fly into, the zone limit
		var world = Root("World");
		var maps = new GameObject[2];
		for (int i = 0; i < maps.Length; i++)
		{
			// Both maps start inactive; the manager holds them in game.m_maps.
			maps[i] = Obj("Map" + i, world.transform, Vector3.zero, false);
			maps[i].AddComponent<Map>().m_fogColor = i == 0 ? new Color(0.4f, 0.5f, 0.6f) : new Color(0.6f, 0.45f, 0.35f);
			for (int j = 0; j < 2; j++)
			{
				// Two 200-wide sections per map, centred at z 0 and 400 and 2 below the flight
				// plane.
				var part = Obj("Section" + j, maps[i].transform, new Vector3(0f, -2f, 400f * j));
				part.AddComponent<MapSection>().m_mesh = Visual(part, new Vector3(200f, 1f, 200f));
			}
			// The rock sits on opposite sides in the two maps: x 60 in the first, -60 in the
			// second.
			var rock = Obj("Rock", maps[i].transform, new Vector3(i == 0 ? 60f : -60f, 0f, 60f));
			// Set after Obj, which had copied the World root's layer 0.
			rock.layer = 2;
			Visual(rock, Vector3.one * 20f);
			Box(rock, Vector3.one * 20f, true);
		}
		var beaconGo = Obj("Beacon", world.transform, new Vector3(0f, 0f, 150f));
		beaconGo.layer = 2;
		Box(beaconGo, Vector3.one * 10f, true);
		beacon = beaconGo.AddComponent<TriggerEnter>();
		beacon.m_onEnter = EventObj("Baptized", 0f, () => gm.OnEvent("baptized"));
		// The beacon switches itself off on first entry, so the event fires once per activation.
		beacon.m_deactivateOnEnter = beaconGo;
		beaconGo.AddComponent<Upgrade>();
		var blades = Obj("Blades", beaconGo.transform, new Vector3(0f, 2f, 0f));
		Visual(blades, new Vector3(8f, 0.2f, 1f));
		beaconGo.AddComponent<Fan>().m_fans = new[] { blades.transform };
		var zone = Obj("Zone", world.transform).AddComponent<TriggerRange>();
		zone.m_player = player;
		// Warns beyond 400 units, with 300 as the safe range.
		zone.m_range = 400f;
		zone.m_rangeSafe = 300f;
		zone.m_target = EventObj("ZoneWarning", 0f, () => gm.PrintWarning("RETURN TO THE COMBAT ZONE"));

		// Wings: inactive templates near the origin, spawned around the player
		var wings = Root("Wings").transform;
		jets = MakeWing(wings, "Jets", false);
		Jet(jets.transform, new Vector3(-10f, 0f, 80f));
		Jet(jets.transform, new Vector3(10f, 0f, 80f));
		var raptors = MakeWing(wings, "Raptors", false);
		Raptor(raptors.transform, new Vector3(0f, 0f, 100f));
		var bombers = MakeWing(wings, "Bombers", false);
		// The bomber's critical never regenerates, unlike the other fighters' normal mode.
		Fighter("BOMBER", bombers.transform, new Vector3(0f, 0f, 170f), 3, 1, 6f, s_enemyBeam, 1, 1f, 3f).m_critical.m_regenMode = Critical.RegenMode.disabled;
		miners = MakeWing(wings, "Miners", false);
		Miner(miners.transform, new Vector3(-20f, 0f, 100f));
		var scorpions = MakeWing(wings, "Scorpions", false);
		Scorpion(scorpions.transform, new Vector3(20f, 0f, 110f));
		// Only carriers spawn at the centre; the other wings use their members' offsets.
		carriers = MakeWing(wings, "Carriers", true);
		Carrier(carriers.transform, new Vector3(0f, 0f, 120f));

		// Waves: WaveSimple -> WaveRank -> WavesFixed -> WaveEndless
		var waves = Root("Waves").transform;
		// Chained by m_target: simple, then rank, then fixed, then endless.
		firstWave = MakeWave<WaveSimple>(waves, "WaveSimple", Wave.FireTarget.waitForBoth, 20f);
		firstWave.m_wings = new[] { jets, raptors };
		rankWave = MakeWave<WaveRank>(waves, "WaveRank", Wave.FireTarget.waitForClear, 10f);
		rankWave.m_wings = new[] { bombers, miners };
		rankWave.m_scoreLimit = 20;
		var fixedWaves = MakeWave<WavesFixed>(waves, "WavesFixed", Wave.FireTarget.waitForBoth, 15f);
		fixedWaves.m_waveScore = new[] { 10, 30 };
		fixedWaves.m_wings = new[] { Pick(jets, 3), Pick(raptors, 2), Pick(scorpions, 1), Pick(carriers, 1) };
		var endlessWave = MakeWave<WaveEndless>(waves, "WaveEndless", Wave.FireTarget.waitForBoth, 10f);
		// jets, raptors and scorpions form a loop through m_next; these same wings are also used
		// by the earlier waves.
		endlessWave.m_nextWing = jets;
		jets.m_next = raptors;
		raptors.m_next = scorpions;
		scorpions.m_next = jets;
		endlessWave.m_scoreIncrease = 2;
		endlessWave.m_maxWaveScore = 20;
		endlessWave.m_count = new WaveEndless.WaveCount[labels.Length];
		for (int i = 0; i < labels.Length; i++)
			endlessWave.m_count[i] = new WaveEndless.WaveCount { label = labels[i] };
		firstWave.m_target = rankWave.gameObject;
		rankWave.m_target = fixedWaves.gameObject;
		fixedWaves.m_target = endlessWave.gameObject;

		game.m_maps = maps;
		game.m_ships = new[] { body.gameObject, upgradeBody.gameObject };
		// Easy and hard both start the first wave; hard also switches ship and sends "armored".
		game.m_onStartEasy = Simple("StartEasy", s_events, TriggerSimple.Mode.allTargets, 0f, firstWave.gameObject);
		game.m_onStartHard = Simple("StartHard", s_events, TriggerSimple.Mode.allTargets, 0f, firstWave.gameObject,
			EventObj("HardStart", 0f, GameManager.SwitchShip, () => gm.OnEvent("armored")));

		// Switched on only after every field is set; roots built with activate false stay off.
		foreach (var root in s_roots)
			root.SetActive(true);
	}

	// --- units ---
	static AngelBody PlayerBody(string name, int hull, float mass, float health, BaseProjectile shot, float thrust, bool active)
	{
		// Parented under the player; only the body passed active true starts enabled.
		var go = Obj(name, player.transform, Vector3.zero, active);
		var b = go.AddComponent<AngelBody>();
		b.m_angel = player;
		b.m_hull = hull;
		b.m_mass = mass;
		b.m_drag = 2f;
		b.m_angularDrag = 3f;
		b.m_lift = 1f;
		b.m_rollAngle = 30f;
		b.m_rollAngleOnBurn = 45f;
		b.m_camForward = 20f;
		b.m_thrustOnFire = 0.5f;
		b.m_activateSound = Clip("activate");
		b.m_boostSound = Clip("boost");
		// The critical gets the body's hull value, so the upgrade body's 3 selects the explosion
		// shake and sound in Crit.
		b.m_critical = Crit(player, go.transform, Vector3.zero, 3f, health, hull, Critical.RegenMode.onTriggerHold);
		b.m_critical.m_warningSound = Clip("warning");
		b.m_engine = Obj("Engine", go.transform, new Vector3(0f, 0f, -2f)).AddComponent<AngelEngine>();
		b.m_engine.m_unit = player;
		b.m_engine.m_thrustNominal = 10f;
		b.m_engine.m_thrustOnBurn = thrust;
		b.m_engine.m_rotation = 270f;
		b.m_engine.m_rotationOnBurn = 180f;
		b.m_engine.m_boostEffect = new[] { b.m_engine.gameObject.AddComponent<ParticleSystem>() };
		b.m_weapon = Gun<Weapon>(player, go.transform, new Vector3(0f, 0f, 3f), shot, 10, 0.1f, 0.5f, 60f);
		return b;
	}

	static T Unit<T>(string label, Transform parent, Vector3 pos, int score, int hull, float mass) where T : BaseUnit
	{
		var go = Obj(label, parent, pos);
		// Turned 180° about Y, so units face -Z, back towards the origin from their positive-Z
		// offsets.
		go.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
		var rb = Rb(go, mass, 0f);
		// Only yaw stays free; pitch and roll are locked.
		rb.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;
		var unit = go.AddComponent<T>();
		unit.m_body = rb;
		unit.m_audio = go.AddComponent<AudioSource>();
		unit.m_label = label;
		unit.m_score = score;
		unit.m_hull = hull;
		unit.m_factionID = 1;
		return unit;
	}

	static AIAngel Fighter(string label, Transform parent, Vector3 pos, int score, int hull, float health, BaseProjectile shot, int rounds, float rate, float reload)
	{
		var ai = Unit<AIAngel>(label, parent, pos, score, hull, 1f);
		ai.m_thrust = 600f;
		ai.m_thrustAft = 1000f;
		ai.m_engageRange = 60f;
		ai.m_aimTime = 0.5f;
		ai.m_escapeTime = 1.5f;
		var unitBody = Obj("Body", ai.transform).AddComponent<UnitBody>();
		unitBody.m_drag = 1f;
		unitBody.m_angularDrag = 2f;
		// Inactive until death; it shows a 6-unit placeholder and destroys itself after a 1 s
		// wait.
		unitBody.m_onDeath = Simple("Explosion", unitBody.transform, TriggerSimple.Mode.none, 1f);
		unitBody.m_onDeath.GetComponent<TriggerSimple>().m_destroyAfter = true;
		Visual(unitBody.m_onDeath, Vector3.one * 6f);
		ai.m_critical = Crit(ai, unitBody.transform, Vector3.zero, 3f, health, 1, Critical.RegenMode.normal);
		ai.m_weapon = Gun<Weapon>(ai, ai.transform, new Vector3(0f, 0f, 5f), shot, rounds, rate, reload, 10f);
		ai.m_boostEffect = new[] { Obj("Boost", ai.transform, new Vector3(0f, 0f, -2f)).AddComponent<ParticleSystem>() };
		return ai;
	}

	static AIAngel Jet(Transform parent, Vector3 pos)
	{
		return Fighter("JET", parent, pos, 1, 1, 2f, s_enemyBullet, 3, 0.2f, 2f);
	}

	static void Raptor(Transform parent, Vector3 pos)
	{
		var ai = Fighter("RAPTOR", parent, pos, 2, 2, 3f, s_enemyBullet, 5, 0.12f, 2f);
		// The shield critical heads the chain and passes on to the main critical, the reverse of
		// Miner's order.
		Crit(ai, ai.m_critical.transform.parent, new Vector3(0f, 0f, -3f), 2.5f, 4f, 1, Critical.RegenMode.shield).m_next = ai.m_critical;
	}

	static void Miner(Transform parent, Vector3 pos)
	{
		var ai = Fighter("MINER", parent, pos, 3, 2, 10f, s_mine, 1, 0.5f, 3f);
		ai.m_critical.m_next = Crit(ai, ai.m_critical.transform.parent, new Vector3(0f, 0f, -2.5f), 1.5f, 2f, 2, Critical.RegenMode.normal);
		// Mounted 5 units behind and turned 180°, so mines are dropped backwards.
		ai.m_weapon.transform.localPosition = new Vector3(0f, 0f, -5f);
		ai.m_weapon.transform.localRotation = Quaternion.Euler(0f, 180f, 0f);
	}

	static void Scorpion(Transform parent, Vector3 pos)
	{
		var ai = Fighter("SCORPION", parent, pos, 5, 2, 6f, s_enemyBullet, 10, 0.08f, 1f);
		// The second body starts inactive and becomes the first critical's wreck.
		var second = Obj("Body2", ai.transform, Vector3.zero, false).AddComponent<UnitBody>();
		second.m_mass = 2f;
		second.m_drag = 1.5f;
		second.m_angularDrag = 2f;
		var wrecks = new[] { Obj("WreckA", second.transform, Vector3.left, false), Obj("WreckB", second.transform, Vector3.right, false) };
		foreach (var w in wrecks)
			Visual(w, Vector3.one * 2f);
		// One of the two wrecks is picked at random on death.
		second.m_onDeath = Simple("Debris", second.transform, TriggerSimple.Mode.oneAtRandom, 0f, wrecks);
		ai.m_critical.m_wreck = second.gameObject;
		ai.m_critical.m_next = Crit(ai, second.transform, Vector3.zero, 3f, 4f, 1, Critical.RegenMode.normal);
	}

	static void Carrier(Transform parent, Vector3 pos)
	{
		var cv = Unit<AICapital>("CARRIER", parent, pos, 20, 3, 100f);
		// Replaces the drag of 0 that Unit gave through Rb.
		cv.m_body.drag = 0.5f;
		cv.m_body.angularDrag = 1f;
		cv.m_isBoss = true;
		cv.m_thrust = 250f;
		cv.m_roll = 5f;
		cv.m_engageRange = 150f;
		cv.m_camTarget = Obj("CamTarget", cv.transform).transform;
		var debris = Obj("Debris", cv.transform, new Vector3(0f, 2f, 24f), false).AddComponent<Wreck>();
		Visual(debris.gameObject, Vector3.one * 4f);
		debris.m_unit = cv;
		debris.m_mass = 5f;
		debris.m_forwardDamageTo = new Critical[0];
		var core = Obj("Core", cv.transform, new Vector3(0f, 0f, -24f), false);
		core.layer = 2;
		Visual(core, Vector3.one * 3f);
		Box(core, Vector3.one * 3f, true);
		core.AddComponent<EnergyCore>();
		var cannon = Crit(cv, cv.transform, new Vector3(0f, 0f, 24f), 6f, 10f, 1, Critical.RegenMode.normal);
		cannon.m_wreck = debris.gameObject;
		// The reactor, at the rear (-24), is the main critical: 2 hull points and no regeneration.
		// The cannon sits at the front (+24).
		var reactor = cv.m_critical = Crit(cv, cv.transform, new Vector3(0f, 0f, -24f), 6f, 20f, 2, Critical.RegenMode.disabled);
		reactor.m_wreck = core;
		var hull = Obj("Hull", cv.transform).AddComponent<Wreck>();
		Visual(hull.gameObject, new Vector3(16f, 4f, 40f));
		Box(hull.gameObject, new Vector3(16f, 4f, 40f), false);
		hull.m_unit = cv;
		// Hits on the hull are passed on to both the cannon and the reactor.
		hull.m_forwardDamageTo = new[] { cannon, reactor };
		// Turret: yaw about its local Z (the mount turns Z up), pitch about the cannon's X, firing along the cannon's Y
		var mount = Obj("Mount", cannon.transform, new Vector3(0f, 3f, 0f));
		mount.transform.localRotation = Quaternion.Euler(-90f, 0f, 0f);
		var turret = Gun<Turret>(cv, mount.transform, Vector3.zero, s_missile, 2, 0.5f, 3f, 0f);
		turret.m_cannon = Obj("Cannon", turret.transform).transform;
		var muzzle = Obj("Muzzle", turret.m_cannon, new Vector3(0f, 5f, 0f));
		// Euler(-90, 0, 0) maps the muzzle's forward (Z) onto the cannon's +Y, where the muzzle
		// sits 5 units out.
		muzzle.transform.localRotation = Quaternion.Euler(-90f, 0f, 0f);
		turret.m_firePos = new[] { muzzle.transform };
		turret.m_pitchMax = 30f;
		turret.m_rotationSpeedThrust = 30f;
		cv.m_weapon = turret;
		var lift = Obj("Elevator", cv.transform, new Vector3(12f, 0f, 0f));
		var anim = lift.AddComponent<Animator>();
		// At 0.5 s into the launch animation a jet is launched, and at 3 s the lift is refilled.
		anim.AddEvent("launch", 0.5f, "Launch");
		anim.AddEvent("launch", 3f, "Refill");
		var elevator = lift.AddComponent<Elevator>();
		elevator.m_anim = anim;
		elevator.m_owner = cv;
		elevator.m_animTrigger = "launch";
		elevator.m_startAfter = 2f;
		elevator.m_launchRate = 10f;
		var dummy = Obj("Dummy", lift.transform);
		Visual(dummy, Vector3.one * 3f);
		elevator.m_units = new[] { new Elevator.Unit { m_dummy = dummy, m_prefab = s_jet } };
		var flak = Obj("Flak", cv.transform, new Vector3(-6f, 2f, 0f)).AddComponent<AIAA>();
		flak.m_target = player;
		flak.m_bullet = s_flak;
		flak.m_prediction = 0.5f;
		flak.m_fireRate = 2f;
		flak.m_warningRange = 150f;
		flak.m_lethalRange = 300f;
		flak.m_camShake = "flak";
		var marker = Obj("Marker", cv.transform).AddComponent<HUD3DTarget>();
		marker.m_mesh = Visual(Obj("Arrow", marker.transform), new Vector3(2f, 0.1f, 4f));
		marker.m_distFromClient = 40f;
	}

	static Critical Crit(BaseUnit unit, Transform parent, Vector3 pos, float size, float health, int hullPoints, Critical.RegenMode mode)
	{
		var go = Obj("Critical", parent, pos);
		var c = go.AddComponent<Critical>();
		c.m_unit = unit;
		c.m_health = health;
		c.m_hullPoints = hullPoints;
		c.m_regenMode = mode;
		c.m_mesh = new[] { Visual(go, Vector3.one * size) };
		c.m_material = s_mat;
		c.m_materialHit = s_hit;
		// More than one hull point gives the heavier shake and sound; a single point gives "hit"
		// and "wreck".
		c.m_camShake = hullPoints > 1 ? "explosion" : "hit";
		c.m_wreckSound = hullPoints > 1 ? "explosion" : "wreck";
		Box(go, Vector3.one * size, false);
		return c;
	}

	static W Gun<W>(BaseUnit unit, Transform parent, Vector3 pos, BaseProjectile shot, int rounds, float rate, float reload, float cone) where W : Weapon
	{
		var w = Obj("Weapon", parent, pos).AddComponent<W>();
		w.m_unit = unit;
		w.m_projectile = shot;
		w.m_rounds = rounds;
		w.m_fireRate = rate;
		w.m_reload = reload;
		w.m_lockCone = cone;
		// Every gun starts with one magazine; the player's first body raises its gun to 2.
		w.m_magazines = 1;
		// An empty array rather than null; Turret replaces it with its muzzle.
		w.m_firePos = new Transform[0];
		return w;
	}

	// --- projectiles ---
	static T Shot<T>(string name, float damage) where T : BaseProjectile
	{
		// Needs s_prefabs, so projectiles can only be made after the Prefabs root exists.
		var go = Obj(name, s_prefabs);
		var p = go.AddComponent<T>();
		p.m_damage = damage;
		p.m_force = 1f;
		// The fire sound clip is named after the projectile, such as "Missile".
		p.m_fireSound = Clip(name);
		p.m_mesh = Obj("Mesh", go.transform);
		Visual(p.m_mesh, Vector3.one * 0.5f);
		p.m_meshes = new GameObject[0];
		// The impact object starts inactive.
		p.m_impact = Obj("Impact", go.transform, Vector3.zero, false);
		return p;
	}

	static Bullet MakeBullet(string name, float speed, float range, float damage)
	{
		var b = Shot<Bullet>(name, damage);
		b.m_speed = speed;
		b.m_range = range;
		b.m_radius = 1f;
		return b;
	}

	static BulletBeam MakeBeam(string name, float range, float damage)
	{
		var b = Shot<BulletBeam>(name, damage);
		b.m_range = range;
		b.m_life = 0.5f;
		b.m_beam = Obj("Line", b.transform).AddComponent<LineRenderer>();
		return b;
	}

	// --- waves, wings, triggers ---
	static Wing MakeWing(Transform parent, string name, bool atCenter)
	{
		var wing = Obj(name, parent, Vector3.zero, false).AddComponent<Wing>();
		wing.m_spawnAtCenter = atCenter;
		return wing;
	}

	static WavesFixed.WaveWing Pick(Wing wing, int probability)
	{
		return new WavesFixed.WaveWing { wing = wing, probability = probability };
	}

	static T MakeWave<T>(Transform parent, string name, Wave.FireTarget fire, float wait) where T : Wave
	{
		var wave = Obj(name, parent, Vector3.zero, false).AddComponent<T>();
		wave.m_fireTarget = fire;
		wave.m_wait = wait;
		return wave;
	}

	static GameObject Simple(string name, Transform parent, TriggerSimple.Mode mode, float wait, params GameObject[] targets)
	{
		var go = Obj(name, parent, Vector3.zero, false);
		var t = go.AddComponent<TriggerSimple>();
		t.m_triggerMode = mode;
		t.m_wait = wait;
		t.m_targets = targets;
		return go;
	}

	static GameObject EventObj(string name, float wait, params UnityAction[] calls)
	{
		// Needs s_events, so no EventObj may be built before the Events root.
		var go = Obj(name, s_events, Vector3.zero, false);
		var t = go.AddComponent<TriggerEvent>();
		t.m_wait = wait;
		t.m_event = new UnityEvent();
		// Listeners are added in argument order.
		foreach (var call in calls)
			t.m_event.AddPersistentListener(call);
		return go;
	}

	// --- HUD ---
	static HUDElement Element(Transform parent, string name, float height)
	{
		var go = Obj(name, parent, Vector3.zero, false);
		var e = go.AddComponent<HUDElement>();
		e.m_plate = Visual(go, new Vector3(40f, 0.2f, height));
		e.m_text = Text(go.transform, "Text", new Vector3(-10f, 0.1f, 0f), out e.m_textMesh);
		e.m_textB = Text(go.transform, "TextB", new Vector3(8f, 0.1f, 0f), out e.m_textBMesh);
		e.m_textC = Text(go.transform, "TextC", new Vector3(14f, 0.1f, 0f), out e.m_textCMesh);
		e.m_marker = Visual(Obj("Marker", go.transform, new Vector3(-21f, 0.1f, 0f)), Vector3.one * 0.5f);
		// The marker is built but starts with its renderer off.
		e.m_marker.enabled = false;
		e.m_customHeight = height;
		e.m_transitionTime = 0.05f;
		return e;
	}

	static TextMesh Text(Transform parent, string name, Vector3 pos, out MeshRenderer mesh)
	{
		var go = Obj(name, parent, pos);
		mesh = Visual(go, new Vector3(10f, 0.1f, 1f));
		return go.AddComponent<TextMesh>();
	}

	static HUDSprite Sprite(GameObject go, int frames, bool play)
	{
		var s = go.AddComponent<HUDSprite>();
		Visual(go, Vector3.one * 2f);
		s.m_meshFilter = go.GetComponent<MeshFilter>();
		s.m_frames = new Mesh[frames];
		for (int i = 0; i < frames; i++)
			s.m_frames[i] = Shape(2f);
		s.m_play = play;
		return s;
	}

	static CamController.ShakeType Shake(string label, float dist, float life, bool accumulate)
	{
		// Fades over half its life: a 0.6 s shake fades over 0.3 s.
		return new CamController.ShakeType { m_label = label, m_dist = dist, m_life = life, m_fade = life * 0.5f, m_accumulate = accumulate };
	}

	static SoundManager.Sound Sound(string label, int variants, float pitchMin, float pitchMax)
	{
		// Clips are named label plus index: "explosion0", "explosion1".
		var s = new SoundManager.Sound { label = label, variants = new AudioClip[variants], m_pitchMin = pitchMin, m_pitchMax = pitchMax };
		for (int i = 0; i < variants; i++)
			s.variants[i] = Clip(label + i);
		return s;
	}

	// --- plain objects and placeholders ---
	/// <summary>A root, kept inactive while the scene is built so no message runs before its fields are set.</summary>
	static GameObject Root(string name, int layer = 0, bool activate = true)
	{
		var go = new GameObject(name);
		go.SetActive(false);
		go.layer = layer;
		// Only roots added here are switched on at the end of Build.
		if (activate)
			s_roots.Add(go);
		return go;
	}

	static GameObject Obj(string name, Transform parent, Vector3 pos = default(Vector3), bool active = true)
	{
		var go = new GameObject(name);
		// worldPositionStays false, so pos below is taken relative to the parent.
		go.transform.SetParent(parent, false);
		go.transform.localPosition = pos;
		// The layer is copied once, when the child is made; later changes to the parent's layer
		// don't follow.
		go.layer = parent.gameObject.layer;
		go.SetActive(active);
		return go;
	}

	static Rigidbody Rb(GameObject go, float mass, float drag)
	{
		var rb = go.AddComponent<Rigidbody>();
		rb.useGravity = false;
		rb.mass = mass;
		rb.drag = drag;
		return rb;
	}

	static BoxCollider Box(GameObject go, Vector3 size, bool trigger)
	{
		var box = go.AddComponent<BoxCollider>();
		box.size = size;
		box.isTrigger = trigger;
		return box;
	}

	static MeshRenderer Visual(GameObject go, Vector3 size)
	{
		// A placeholder mesh that carries only bounds of the given size.
		go.AddComponent<MeshFilter>().mesh = new Mesh { bounds = new Bounds(Vector3.zero, size) };
		var r = go.AddComponent<MeshRenderer>();
		r.material = s_mat;
		return r;
	}

	static Mesh Shape(float size)
	{
		return new Mesh { bounds = new Bounds(Vector3.zero, Vector3.one * size) };
	}

	static AudioClip Clip(string name, float seconds = 1f)
	{
		// Mono at 44100 Hz; the 60 s music track holds 2,646,000 samples, and fractions of a
		// sample are truncated.
		return AudioClip.Create(name, (int)(44100 * seconds), 1, 44100, false);
	}
}
