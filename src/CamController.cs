/*
 * Drives the main camera in LateUpdate. It keeps the camera's tilt while sliding it so the view
 * ray meets the target's position, and eases the field of view toward a requested world width. It
 * also adds Perlin-noise shakes triggered by label. Post-processing and shake-strength settings
 * are read from PlayerPrefs on enable and changed through the static cycle methods, which act on
 * the single instance in s_me. Target following and shakes apply only while GameManager reports
 * the game active.
 */
using UnityEngine;

public class CamController : MonoBehaviour
{
    public Transform m_target;
    public GameObject m_black;
    public float m_camAccel = 1.0f;
    public float m_fovAccel = 1.0f;
    public UnityStandardAssets.ImageEffects.Antialiasing m_AA;
    public UnityStandardAssets.ImageEffects.VignetteAndChromaticAberration m_vignette;
    public UnityStandardAssets.ImageEffects.Bloom m_bloom;
    public UnityStandardAssets.ImageEffects.ColorCorrectionLookup m_grading;

    /// <summary>
    /// A shake preset set in the inspector and looked up by label in Shake. Its m_timeLeft counts
    /// down in LateUpdate.
    /// </summary>
    [System.Serializable]
    public class ShakeType
    {
        public string m_label = string.Empty;
        public float m_dist;
        public float m_frequency = 30.0f;
        public float m_life = 1.0f;
        public float m_fade;
        public bool m_accumulate;

        [HideInInspector]
        public float m_timeLeft;
    }
    public ShakeType[] m_shakes;

    static Camera s_mainCamera;

    static CamController s_me = null;

    float m_targetSize = 100.0f;    //meters in width
    Vector3 m_targetPos = Vector3.zero;
    Vector3 m_centerOnPlane = Vector3.zero;

    bool m_firstFrame;
    int m_camShake;

    #region PUBLIC INTERFACE
    public static Camera mainCamera
    {
        get
        {
            // Caches Camera.main and looks it up again once the cached camera is destroyed.
            return s_mainCamera ? s_mainCamera : s_mainCamera = Camera.main;
        }
    }

    public static Vector3 centerOnPlane
    {
        get {
            var xForm = mainCamera.transform;
            var currPos = xForm.position;
            var forward = xForm.forward;
            var upwards = Mathf.Abs(forward.y);
            // Distance along the view ray to the y = 0 plane: a camera at height 50 whose
            // forward.y is -0.5 travels 100 units. A level camera gets 0 and returns its own
            // position.
            var zDepth = upwards > 0.001f ? currPos.y / upwards : 0.0f;
            return currPos + forward * zDepth;
        }
    }

    void SetPP(int val)
    {
        // Levels: 0 is min (bloom only), 2 is medium (bloom and antialiasing), 3 is off, and 1 or
        // any unknown value is full.
        switch (val)
        {
            default: // full
                if (m_bloom) m_bloom.enabled = true;
                if (m_AA) m_AA.enabled = true;
                if (m_vignette) m_vignette.enabled = true;
                if (m_grading) m_grading.enabled = true;
                break;
            case 0: // min
                if (m_bloom) m_bloom.enabled = true;
                if (m_AA) m_AA.enabled = false;
                if (m_vignette) m_vignette.enabled = false;
                if (m_grading) m_grading.enabled = false;
                break;
            case 2: // med
                if (m_bloom) m_bloom.enabled = true;
                if (m_AA) m_AA.enabled = true;
                if (m_vignette) m_vignette.enabled = false;
                if (m_grading) m_grading.enabled = false;
                break;
            case 3: // off
                if (m_bloom) m_bloom.enabled = false;
                if (m_AA) m_AA.enabled = false;
                if (m_vignette) m_vignette.enabled = false;
                if (m_grading) m_grading.enabled = false;
                break;
        }
    }

    void OnEnable()
    {
        s_me = this;

        SetPP(PlayerPrefs.GetInt("pp", 1));
        m_camShake = PlayerPrefs.GetInt("camShake", 0);
    }

    void LateUpdate()
    {
        var active = GameManager.isActive;
        var timeScale = Time.timeScale;
        var currTime = Time.time;
        var deltaTime = Time.deltaTime;

        //get camera positioning data:
        var cam = mainCamera;
        var xForm = cam.transform;
        var currPos = xForm.position;
        var forward = xForm.forward;

        //cache target x/z position:
        m_targetPos = (m_target && active) ? m_target.position : m_targetPos;

        //calc point that the camera is pointing at on intended target plane:
        var upwardsAlpha = Mathf.Abs(forward.y);
        var delta = currPos.y - m_targetPos.y;
        var zDepth = upwardsAlpha > 0.001f ? delta / upwardsAlpha : 0.0f;

        //adjusting dx and dz so we travel along the camera x and z planes (to the target location position).
        //   - keep cam aimed at same spot, down the same slope.
        var camAccel = (m_firstFrame ? 1 : m_camAccel * deltaTime);
        // On the first frame after SetTarget the lerp factor is 1, so the camera snaps straight to
        // the new target instead of easing.
        xForm.position = Vector3.Lerp(currPos, m_targetPos - forward * zDepth, camAccel);

        //update fov:
        var fovAccel = m_fovAccel * deltaTime;
        // The wanted width is divided by the aspect, clamped to 1.25..16/9, to get a height. Width
        // 100 at 16:9 gives 56.25, and at a depth of 100 the target vertical FOV is
        // 2·atan(0.28125), about 31.4 degrees.
        var horzSize = m_targetSize / Mathf.Clamp(cam.aspect, 1.25f, 16.0f / 9.0f);
        var targetFOV = 2.0f * Mathf.Atan(horzSize * 0.5f / zDepth) * Mathf.Rad2Deg;
        cam.fieldOfView = Mathf.Lerp(cam.fieldOfView, targetFOV, fovAccel);

        //cam shake:
        if (active)
        {
            // Setting 0 is half strength (0.6), 1 is full and 2 is off, matching the labels in
            // GetCamShake.
            var globalMod = m_camShake == 2 ? 0.0f : m_camShake == 0 ? 0.6f : 1.0f;

            for (int i = 0, imax = m_shakes.Length; i < imax; ++i)
            {
                var shake = m_shakes[i];
                if (shake.m_timeLeft < 0.001f)
                    continue;

                var dist = shake.m_dist * globalMod;
                var freq = shake.m_frequency;
                // Inside the fade window the amplitude shrinks linearly: with a fade of 0.5 and
                // 0.25 seconds left it is halved.
                if (shake.m_timeLeft < shake.m_fade)
                    dist *= (shake.m_timeLeft / shake.m_fade);

                Vector3 shakeMovement = xForm.rotation * new Vector3(
                    dist * (Mathf.PerlinNoise(currTime * freq, 0.0f) - 0.5f),
                    dist * (Mathf.PerlinNoise(0.0f, currTime * freq) - 0.5f),
                    0.0f);
                // The noise gives offsets of about ±dist/2 in camera space. Zeroing y keeps the
                // camera at its height.
                shakeMovement.y = 0.0f;
                xForm.position += shakeMovement;

                shake.m_timeLeft -= deltaTime;
            }
        }

        m_firstFrame = false;
    }

    public void SetTarget(Transform target)
    {
        // The assignment sits inside the test: a non-null target also asks for a snap on the next
        // frame, and null just clears the target.
        if ((m_target = target))
            m_firstFrame = true;
    }

    public static void GoBlack(bool activate)
    {
        if (s_me && s_me.m_black)
            s_me.m_black.SetActive(activate);
    }

    public static string GetPostProcess()
    {
        switch (PlayerPrefs.GetInt("pp", 1))
        {
            case 0: return "POSTPROCESS:MIN";
            default: return "POSTPROCESS:FULL";
            case 2: return "POSTPROCESS:MED";
            case 3: return "POSTPROCESS:OFF";
        }
    }

    public static void CyclePostProcess()
    {
        if (s_me == null)
            return;
        var currPP = PlayerPrefs.GetInt("pp", 1);
        switch (currPP)
        {
            // The cycle order is full(1), off(3), min(0), med(2), then back to full. Any unknown
            // value resets to full.
            case 3: currPP = 0; break;
            case 0: currPP = 2; break;
            default: currPP = 1; break;
            case 1: currPP = 3; break;
        }
        s_me.SetPP(currPP);
        PlayerPrefs.SetInt("pp", currPP);
    }

    public static string GetCamShake()
    {
        // With no instance the label reads NORMAL, although OnEnable falls back to 0 (HALF) when
        // nothing is stored.
        var currCS = s_me ? s_me.m_camShake : 1;
        switch (currCS)
        {
            case 0: default: return "CAMSHAKE:HALF";
            case 1: return "CAMSHAKE:NORMAL";
            case 2: return "CAMSHAKE:OFF";
        }
    }

    public static void CycleCamShake()
    {
        if (s_me == null)
            return;
        if (++s_me.m_camShake > 2)
            s_me.m_camShake = 0;
        PlayerPrefs.SetInt("camShake", s_me.m_camShake);
    }

    public static bool InFrustum(Vector3 point)
    {
        var test = mainCamera.WorldToViewportPoint(point);
        // Only the viewport x and y are checked, so a point behind the camera can still count as
        // inside.
        return test.x > 0.0f && test.x < 1.0f && test.y > 0.0f && test.y < 1.0f;
    }

    public static bool InFrustum(Bounds bounds)
    {
        return GeometryUtility.TestPlanesAABB(GeometryUtility.CalculateFrustumPlanes(mainCamera), bounds);
    }

    public static void Zoom(float sizeTarget)
    {
        if (s_me)
            s_me.m_targetSize = sizeTarget;
    }

    public static void Shake(string label)
    {
        if (s_me == null || label.Length < 1)
        {
            return;
        }
        for (int i = 0, imax = s_me.m_shakes.Length; i < imax; ++i)
        {
            var shake = s_me.m_shakes[i];
            if (shake.m_label == label)
            {
                if (shake.m_accumulate)
                    shake.m_timeLeft = Mathf.Min(shake.m_timeLeft + shake.m_life, 6.0f);
                else
                    shake.m_timeLeft = shake.m_life;
            }
        }
    }
    #endregion
}
