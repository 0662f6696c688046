/*
 * Runs the player's HUD from under the player's unit. Each LateUpdate it marks that unit as the
 * client again, places the HUD text and hides it when its time runs out, and shows an edge arrow
 * toward the unit's target while the target is off screen. It also eases a reticle onto the best
 * critical point from Angel. Other code shows messages through the static ShowText, which goes
 * through the single instance in s_me.
 */
using UnityEngine;

public class ClientControls : MonoBehaviour
{
    public Mesh m_arrowSmall, m_arrowMed, m_arrowBig;
    public Mesh[] m_arrowFrames;
    public MeshRenderer m_arrowMesh;
    public MeshRenderer m_targetReticle;
    public TextMesh m_HUDText;
    public TextMesh m_HUDLabel;

    MeshFilter m_arrowMeshFilter;
    Vector3 m_HUDTextOffset = Vector3.zero;

    static ClientControls s_me = null;
    float m_showText;
    float m_getNextTarget;

    BaseUnit m_myUnit;
    IDamageable m_currTarget;

    #region PUBLIC INTERFACE
    public static float textTimeLeft { get { return s_me ? s_me.m_showText - Time.time : 0.0f; } }
    public static BaseUnit clientUnit { get { return s_me ? s_me.m_myUnit : null; } }

    void OnEnable()
    {
        s_me = this;

        // The controlled unit is found on this object or its parents. Without one, LateUpdate does
        // nothing.
        m_myUnit = GetComponentInParent<BaseUnit>();

        if (m_HUDText)
        {
            m_HUDTextOffset = m_HUDText.transform.localPosition;
            m_HUDText.gameObject.SetActive(false);
        }

        m_arrowMeshFilter = m_arrowMesh ? m_arrowMesh.GetComponent<MeshFilter>() : null;
    }

    void TakeoffMessage()
    {
        if (m_myUnit && !m_myUnit.isThrusting)
        {
            ShowText("[MOUSE 2] OR [W] TO TAKEOFF", string.Empty, true);
        }
    }

    void LateUpdate()
    {
        if (m_myUnit == null)
            return;

        // Called every frame so the client slot in BaseUnit keeps pointing at this unit.
        m_myUnit.MakeClient();

        //update HUD
        if (m_HUDText && m_HUDText.gameObject.activeInHierarchy)
        {
            var xForm = m_HUDText.transform;
            // Lays the text flat and facing downward whatever the unit's rotation. The stored
            // local offset is applied in world space.
            xForm.rotation = Quaternion.Euler(90.0f, 0.0f, 0.0f);
            xForm.position = transform.position + m_HUDTextOffset;
            if (m_showText < Time.time)
            {
                m_HUDText.gameObject.SetActive(false);
            }
        }

        var target = m_myUnit.m_target;
        if (m_arrowMesh != null && target)
        {
            if (!CamController.InFrustum(target.position))
            {
                var myPos = m_myUnit.position;
                var toTarget = (target.position - myPos).normalized;
                var arrowXForm = m_arrowMesh.transform;

                if (m_arrowFrames.Length > 0)
                {
                    // Animated frames advance six times a second. Without frames, the arrow blinks
                    // about five times a second and its size follows the target's score: above 9
                    // big, above 2 medium, otherwise small.
                    m_arrowMeshFilter.mesh = m_arrowFrames[Mathf.RoundToInt(Time.time * 6.0f) % m_arrowFrames.Length];
                }
                else
                {
                    if (Mathf.RoundToInt(Time.time * 5.0f) % 2 == 0)
                        m_arrowMeshFilter.mesh = null;
                    else if (target.m_score > 9)
                        m_arrowMeshFilter.mesh = m_arrowBig;
                    else if (target.m_score > 2)
                        m_arrowMeshFilter.mesh = m_arrowMed;
                    else
                        m_arrowMeshFilter.mesh = m_arrowSmall;
                }

                // The arrow sits 50 units from the unit toward the target, turned so the mesh
                // points that way.
                arrowXForm.position = myPos + toTarget * 50.0f;
                arrowXForm.rotation = Quaternion.LookRotation(toTarget) * Quaternion.Euler(90.0f, 0.0f, 0.0f);
                m_arrowMesh.enabled = true;
            }
            else
            {
                m_arrowMesh.enabled = false;
            }
        }
        else if (m_arrowMesh != null)
        {
            m_arrowMesh.enabled = false;
        }

        if (m_targetReticle)
        {
            var currTime = Time.time;
            if (m_getNextTarget < currTime)
            {
                // The best critical is looked up only every 0.1 seconds, while the reticle moves
                // every frame.
                m_currTarget = Angel.bestCritical;
                m_getNextTarget = currTime + 0.1f;
            }
            // Equals(null) also catches implementations whose equality reports a destroyed object
            // as null, which a plain reference check misses.
            if (m_currTarget != null && !m_currTarget.Equals(null))
            {
                var xForm = m_targetReticle.transform;
                xForm.position = Vector3.Lerp(xForm.position, m_currTarget.GetCenter(), 0.6f);
                m_targetReticle.enabled = true;
            }
            else
            {
                m_targetReticle.enabled = false;
            }
        }
    }

    public static void ShowText(string text, string label = "", bool stay = false)
    {
        if (s_me == null || s_me.m_HUDText == null || !GameManager.showHUD)
            return;
        var active = s_me.m_HUDText.gameObject.activeInHierarchy;
        if (text.Length > 0)
        {
            s_me.m_HUDText.text = text;
            // Messages shown with stay remain until replaced or cleared with empty text. Others
            // are hidden by LateUpdate after 3 seconds.
            s_me.m_showText = Time.time + (stay ? float.PositiveInfinity : 3.0f);
            if (s_me.m_HUDLabel)
                s_me.m_HUDLabel.text = label;
            if (!active)
                s_me.m_HUDText.gameObject.SetActive(true);
        }
        else if (active)
        {
            s_me.m_HUDText.gameObject.SetActive(false);
        }
    }
    #endregion
}
