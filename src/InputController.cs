/*
 * Turns keyboard, mouse and gamepad input into aim, thrust and fire commands for the client unit
 * each frame. It also drives HUD button navigation, the cursor sprite, and the restart, pause and
 * screenshot keys. Update reads the raw axes and maps them onto the ground relative to the camera.
 * It then decides whether the mouse or the stick is in charge, and either steers the HUD or calls
 * the unit's OnInput. Options and axis bindings are static: OnEnable loads them from PlayerPrefs,
 * and the Cycle and Bind methods write them back. s_me points at the last enabled instance.
 */
using UnityEngine;

public class InputController : MonoBehaviour
{    
	public HUDSprite m_cursor;
	public string m_joyThrustH = "joyAxisX";
	public string m_joyThrustV = "joyAxisY";
	public string m_joyFireH = "joyAxis4";
	public string m_joyFireV = "joyAxis5";
	bool m_HUDSelect;
	int m_HUDUpDown;
	Vector3 m_lastMousePos = Vector3.zero;
	Vector2 m_mousePosScreen = Vector2.zero;
	Vector3 m_lastStick = Vector3.zero;
	Vector3 m_cursorPos = Vector3.zero;
	bool m_mouseActive;
	bool m_mouseThrust;
	bool m_wasFire;
	Collider m_cursorCollider;
	ICursorCollider m_cursorColliderI;
	/// <summary>
	/// Cursor style index from 0 to 2. The sprite shows frame s_cursor*2, and s_cursor*2+1 as its
	/// blinking variant.
	/// </summary>
	static int s_cursor;
	static int s_camTarget;
	static int s_zoom;
	static InputController s_me;
	static bool s_gamepad = true;
	static bool s_showCursor = true;

	public static bool mouseActive { get { return s_me ? s_me.m_mouseActive : false; } }
	public static bool mouseThrust { get { return s_me ? s_me.m_mouseThrust : false; } }
	public static int camTarget { get { return s_camTarget; } }
	public static int zoom { get { return s_zoom; } }
	public static Vector3 cursorPos { get { return s_me ? s_me.m_cursorPos : Vector3.zero; } }
	public static Vector2 mousePosScreen { get { return s_me ? s_me.m_mousePosScreen : Vector2.zero; } }

	/// <summary>
	/// An unchanged collider is ignored, so hover callbacks fire only on transitions. Equals(null)
	/// skips a previous listener whose Unity object is already destroyed.
	/// </summary>
	void SetCursorCollider ( Collider collider ) {
		if ( collider == m_cursorCollider )
			return;
		if ( m_cursorColliderI != null && !m_cursorColliderI.Equals(null) )
			m_cursorColliderI.OnCursorHit(false);
		m_cursorColliderI = collider ? collider.GetComponent<ICursorCollider>() : null;
		if ( m_cursorColliderI != null )
			m_cursorColliderI.OnCursorHit(true);
		m_cursorCollider = collider;
	}

	void OnEnable () {
		s_me = this;
		RuntimePlatform platform = Application.platform;
		bool osx = platform == RuntimePlatform.OSXDashboardPlayer || platform == RuntimePlatform.OSXEditor || platform == RuntimePlatform.OSXPlayer;
		m_joyThrustH = PlayerPrefs.GetString("joyThrustH","joyAxisX");
		m_joyThrustV = PlayerPrefs.GetString("joyThrustV","joyAxisY");
		// The fire-axis defaults differ on macOS; saved bindings override both.
		m_joyFireH = PlayerPrefs.GetString("joyFireH",osx?"joyAxis3":"joyAxis4");
		m_joyFireV = PlayerPrefs.GetString("joyFireV",osx?"joyAxis4":"joyAxis5");
		s_gamepad = PlayerPrefs.GetInt("gamepad",1) != 0;
		s_cursor = PlayerPrefs.GetInt("cursor",2);
		if ( m_cursor )
			m_cursor.frame = s_cursor * 2;
		s_showCursor = PlayerPrefs.GetInt("showCursor",1) != 0;
		s_camTarget = PlayerPrefs.GetInt("camTarget",2);
		s_zoom = PlayerPrefs.GetInt("zoom",0);
		m_mouseActive = false;
		m_lastMousePos = Input.mousePosition;
	}

	void Update () {
		Cursor.visible = false;
		Cursor.lockState = CursorLockMode.Confined;

		if ( SteamInterface.steamOverlay || HUDBind.isListening )
			return;
		bool game = GameManager.isActive;
		BaseUnit unit = BaseUnit.client;
		Weapon weapon = unit ? unit.weapon : null;
		Camera cam = CamController.mainCamera;
		Transform cam_tr = cam.transform;
		// Crossing with world up keeps both vectors horizontal. For an unrolled camera looking
		// along +z, cam_right is (0,0,-1) and cam_forward is (1,0,0).
		Vector3 cam_right = -Vector3.Cross(cam_tr.right,Vector3.up);
		Vector3 cam_forward = Vector3.Cross(cam_right,Vector3.up);

		Vector2 keyboard = new Vector2(Input.GetAxisRaw("keyboardX"),Input.GetAxisRaw("keyboardY"));
		Vector2 stick, stickFire;
		if ( s_gamepad ) {
			stick.x = Input.GetAxisRaw(m_joyThrustH);
			stick.y = Input.GetAxisRaw(m_joyThrustV);
			stickFire.x = Input.GetAxisRaw(m_joyFireH);
			stickFire.y = Input.GetAxisRaw(m_joyFireV);
		}
		else {
			stick = Vector2.zero;
			stickFire = Vector2.zero;
		}
		// Keyboard and stick add up, so the raw length can exceed 1. thrust keeps that raw length
		// for the 0.67 thresholds.
		Vector3 thrustDir = (cam_forward*(keyboard.x+stick.x)) + (cam_right*(keyboard.y+stick.y));
		Vector3 fireDir = (cam_forward*stickFire.x) + (cam_right*stickFire.y);
		float thrust = thrustDir.magnitude;
		if ( thrust > 0.001f )
			thrustDir /= thrust;
		float fire = fireDir.magnitude;
		if ( fire > 0.001f )
			fireDir /= fire;
		bool stickActive = stick.sqrMagnitude > 0.001f || stickFire.sqrMagnitude > 0.001f;
		bool firing = fire > 0.67f || Input.GetButton("shoot");
		bool thrustDirect = Input.GetButton("thrust");
		// Stick thrust counts only when it points partly along the unit's facing; the thrust
		// button always counts.
		bool thrusting = thrustDirect || (thrust > 0.67f && unit && Vector3.Dot(thrustDir,unit.transform.forward) > 0f);

		// In a game, any stick movement hands control to the gamepad, and any mouse motion hands
		// it back.
		if ( stickActive && game )
			m_mouseActive = false;
		else {
			Vector3 deltaMouse = m_lastMousePos - Input.mousePosition;
			if ( deltaMouse.sqrMagnitude > 0.001f )
				m_mouseActive = true;
		}
		m_lastMousePos = Input.mousePosition;
		// Directional thrust cancels mouse thrust. The thrust button with no direction turns it on
		// until directional input returns.
		if ( thrust > 0.001f )
			m_mouseThrust = false;
		else if ( thrustDirect )
			m_mouseThrust = true;
		
		Vector3 cursor = Vector3.zero;
		if ( m_mouseActive ) {
			Plane gameplane_mouse = new Plane(Vector3.up,Vector3.zero);
			Ray ray = cam.ScreenPointToRay(m_lastMousePos);
			float hitdist = 0f;
			if ( gameplane_mouse.Raycast(ray,out hitdist) )
				cursor = ray.GetPoint(hitdist);
			RaycastHit mouseHit;
			// Only outside a running game does the ray test colliders, so menu items get hover
			// calls and the cursor snaps to the hit point.
			if ( !game && Physics.Raycast(ray,out mouseHit,(cursor-cam_tr.position).magnitude+25f,game?GameManager.bulletsLayerMask:GameManager.UILayerMask) ) {
				SetCursorCollider(mouseHit.collider);
				cursor = mouseHit.point;
			}
			else
				SetCursorCollider(null);
			
			float halfScreenWidth = Screen.width * 0.5f;
			float halfScreenHeight = Screen.height * 0.5f;
			m_mousePosScreen = Input.mousePosition;
			// Maps the pointer to -1..1 around the screen centre, with y growing downward. On
			// 1920x1080, (1440,270) gives (0.5,0.5).
			m_mousePosScreen.x = -(halfScreenWidth - m_mousePosScreen.x) / halfScreenWidth;
			m_mousePosScreen.y = (halfScreenHeight - m_mousePosScreen.y) / halfScreenHeight;
		}
		else
			m_mousePosScreen = Vector2.zero;

		if ( HUDElement.isButtonActive ) {
			bool s = Input.GetButton("shoot");
			// Selection moves only when ud leaves zero, so a held direction steps once until it
			// returns to rest.
			int ud = Mathf.RoundToInt((Input.GetAxisRaw("keyboardY")+stick.y)*10f);
			if ( ud != m_HUDUpDown ) {
				if ( m_HUDUpDown == 0 ) {
					if ( ud > 0 )
						HUDElement.SelectNext();
					else if ( ud < 0 )
						HUDElement.SelectPrev();
				}
				m_HUDUpDown = ud;
			}
			else if ( s != m_HUDSelect ) {
				if ( ! m_HUDSelect )
					HUDElement.ClickSelected();
				m_HUDSelect = s;
			}
		}
		else if ( game && unit ) {
			Vector3 newTarget;
			// The aim source is the mouse cursor first, then the fire stick, then the last fire
			// stick direction, then 100 units ahead of the unit.
			if ( m_mouseActive ) {
				newTarget = cursor;

				if ( m_mouseThrust )
					thrustDir = (newTarget-unit.position).normalized;
			}
			else if ( fire > 0.001f ) {
				newTarget = unit.position + fireDir*100f;
				m_lastStick = fireDir;
			}
			else if ( m_lastStick.sqrMagnitude > 0.001f ) 
				newTarget = unit.position + m_lastStick*100f;
			else
				newTarget = unit.transform.TransformPoint(0f,0f,100f);

			// determine target lock
			IDamageable target = (weapon && newTarget.sqrMagnitude > 0.001f) ? Angel.GetBestTarget(weapon.range) : null;
			if ( target!=null && !target.Equals(null) ) {
				Vector3 fire_origin = unit.position;
				Vector3 fire_dir = newTarget-fire_origin;
				Vector3 target_pos = target.GetCenter();
				// Lifts the aim by the height of fire_dir projected toward the target. For
				// fire_dir (5,0,0) and a target at (10,5,0), y rises by 2.
				newTarget.y = newTarget.y + Vector3.Project(fire_dir,(target_pos-fire_origin).normalized).y;
				unit.targetLock = target;
				Debug.DrawLine(fire_origin,target_pos,Color.green);
			}
			else
				unit.targetLock = null;
			unit.OnInput(newTarget,thrustDir,thrusting,firing);

			m_cursorPos = newTarget;
		}
		else if ( thrusting ) {
			// Thrust outside a running game starts it; without a client unit there is nothing to steer.
			GameManager.StartGame();
			if ( unit )
				unit.OnInput(Vector3.zero,thrustDir,thrusting,firing);
		}

		m_wasFire = firing;

		if ( Input.GetButtonDown("restart") )
			GameManager.RestartGame();
		else if ( Input.GetButtonDown("escape") )
			GameManager.PauseGame();
		else if ( Input.GetKeyDown(KeyCode.F5) ) {
			// Picks the first free name, screenshot0.jpg, screenshot1.jpg and so on, so earlier
			// captures are kept.
			int num = 0;
			string fileBase = Application.persistentDataPath + "/screenshot";
			string fileName;
			while ( System.IO.File.Exists(fileName = fileBase + num + ".jpg") )
				num ++;
			Application.CaptureScreenshot(fileName);
		}
		
		// cursor
		if ( m_cursor ) {
			Vector3 playerFire = unit ? unit.aimDir : Vector3.zero;
			bool showCursor = m_mouseActive || (s_showCursor && playerFire.sqrMagnitude > 0.001f);
			if ( m_cursor.active = showCursor ) {
				// Rounding Time.time*5 flips parity every 0.2 s, so the sprite blinks while a
				// secondary weapon is ready: the alt frame shows at 1.2 s, the base frame at 1.0
				// s.
				if ( Mathf.RoundToInt(Time.time*5f)%2==0 && weapon && weapon.isSecondaryReadyAny )
					m_cursor.frame = s_cursor*2+1;
				else
					m_cursor.frame = s_cursor*2;
				Transform cursorTr = m_cursor.transform;
				cursorTr.position = m_mouseActive || unit == null ? cursor : unit.position +  playerFire*40f;
				cursorTr.rotation = Quaternion.Euler(270f,180f,0f);
			}
		}
	}

	// OPTIONS
	public static string GetGamepad () { return s_gamepad ? "GAMEPAD:ENABLED" : "GAMEPAD:DISABLED"; }
	public static void CycleGamepad () {
		s_gamepad = ! s_gamepad;
		PlayerPrefs.SetInt("gamepad",s_gamepad?1:0);
	}
	public static string GetShowCursor () { return s_showCursor ? "GAMEPAD CURSOR:ON" : "GAMEPAD CURSOR:OFF"; }
	public static void CycleShowCursor () {
		s_showCursor = ! s_showCursor;
		PlayerPrefs.SetInt("showCursor",s_showCursor?1:0);
	}
	public static string GetCursor ()
	{
		switch ( s_cursor ) {
		    case 0: return "CURSOR:DOT";
		    case 1: return "CURSOR:PREDATOR";
		    default: return "CURSOR:CROSS";
		}
	}
	public static void CycleCursor () {
		// Cycles 0, 1, 2 and updates the live sprite frame at once.
		s_cursor = (s_cursor+1)%3;
		HUDSprite cursor = s_me ? s_me.m_cursor : null;
		if ( cursor )
			cursor.frame = s_cursor*2;
		PlayerPrefs.SetInt("cursor",s_cursor);
	}
	public static string GetCamTarget ()
	{
		switch ( s_camTarget ) {
		    case 0: return "CAMTARGET:DIRECTION";
		    case 1: return "CAMTARGET:CURSOR";
		    default: return "CAMTARGET:MIXED";
		}
	}
	public static void CycleCamTarget () {
		s_camTarget = (s_camTarget+1)%3;
		PlayerPrefs.SetInt("camTarget",s_camTarget);
	}
	public static string GetZoom () {
		switch ( s_zoom ) {
		    case 1: return "ZOOM:STATIC";
		    default: return "ZOOM:CINEMATIC";
		}
	}
	public static void CycleZoom () {
		if ( s_zoom == 0 )
			s_zoom = 1;
		else
			s_zoom = 0;
		PlayerPrefs.SetInt("zoom",s_zoom);
	}

	// BIND
	public static bool CheckAxis ( string axis ) {
		float val = Input.GetAxisRaw(axis);
		// Comparing squares lets a deflection past 0.67 count in either direction.
		if ( val*val > 0.67f*0.67f ) {
			Debug.Log(axis);
			return true;
		}
		else
			return false;
	}
	public static void BindAxis ( string label, string axis ) {
		switch ( label ) {
		    case "THRUST HORIZONTAL": s_me.m_joyThrustH = axis; PlayerPrefs.SetString("joyThrustH",axis); break;
		    case "THRUST VERTICAL": s_me.m_joyThrustV = axis; PlayerPrefs.SetString("joyThrustV",axis); break;
		    case "FIRE HORIZONTAL": s_me.m_joyFireH = axis; PlayerPrefs.SetString("joyFireH",axis); break;
		    case "FIRE VERTICAL": s_me.m_joyFireV = axis; PlayerPrefs.SetString("joyFireV",axis); break;
		}
		Debug.Log(label+" bound to "+axis+"!");
	}
	public static void HUDPrintAxes () {
		if ( s_me == null )
			return;
		// Each row is a big HUD text with a HUDBind attached, using the labels BindAxis matches
		// on.
		HUD.PrintBig(string.Empty).gameObject.AddComponent<HUDBind>().Set("THRUST HORIZONTAL",s_me.m_joyThrustH);
		HUD.PrintBig(string.Empty).gameObject.AddComponent<HUDBind>().Set("THRUST VERTICAL",s_me.m_joyThrustV);
		HUD.PrintBig(string.Empty).gameObject.AddComponent<HUDBind>().Set("FIRE HORIZONTAL",s_me.m_joyFireH);
		HUD.PrintBig(string.Empty).gameObject.AddComponent<HUDBind>().Set("FIRE VERTICAL",s_me.m_joyFireV);
	}
}
