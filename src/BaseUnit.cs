/*
 * Base behaviour for every unit: it holds hull points, faction and target, passes Unity's Start,
 * Update and FixedUpdate on to virtual hooks, and offers enemy searches over all units in the
 * scene. The Update and FixedUpdate hooks run only while the hull is above zero. One static field
 * marks the player's unit, and MakeClient must be called before isClient, IsClient and
 * IsClientAlly can report it. Damage comes in through OnDamage, which only records the attacker
 * and target, and through OnWreck, which lowers the hull and hands off to OnDeath and GameManager.
 */
using UnityEngine;

public class BaseUnit : MonoBehaviour
{
    public int m_score = 1;
    public int m_factionID;
    /// <summary>
    /// Current hull points. OnStart copies this value into m_hullMax, so the value at Start becomes
    /// the maximum.
    /// </summary>
    public int m_hull = 1;
    public string m_label = string.Empty;
    public bool m_stayAfterDeath;
    public bool m_isBoss;
    public Rigidbody m_body;
    public AudioSource m_audio;
    public BaseUnit m_target;

    static BaseUnit s_client = null;

    int m_hullMax;
    float m_damageTime;
    BaseUnit m_lastAttacker;
    float m_audioPitch = 1.0f;

    #region PUBLIC INTERFACE

    // client properties
    public bool isClient { get { return this == s_client; } }

    // health properties:
    public bool isAlive { get { return m_hull > 0; } }
    public bool isDead { get { return m_hull < 1; } }
    public virtual bool isShredded { get { return false; } }
    public virtual bool isRammed { get { return false; } }
    public virtual bool isInvulnerable { get { return false; } }
    public virtual int upgraded { get { return 0; } }
    /// <summary>
    /// Ratio of current to starting hull, so 3 of 4 gives 0.75. It stays 0 until OnStart has
    /// recorded a nonzero maximum.
    /// </summary>
    public float hullNormalized { get { return m_hullMax > 0 ? (float)m_hull / (float)m_hullMax : 0.0f; } }

    // transform properties:
    public virtual Vector3 position { get { return transform.position; } }
    public virtual Vector3 forward { get { return transform.forward; } }
    public Quaternion rotation { get { return transform.rotation; } }
    public Vector3 velocity { get { return m_body ? m_body.velocity : Vector3.zero; } }
    public float angularDrag { get { return m_body ? m_body.angularDrag : 0.0f; } }

    // weapon properties:
    public virtual bool isThrusting { get { return false; } }
    public virtual bool isFiring { get { return false; } }
    public virtual bool hasFired { get { return false; } }

    // damage properties
    public BaseUnit lastAttacker { get { return m_damageTime + 5.0f > Time.time ? m_lastAttacker : null; } }

    // derived classes
    public virtual Vector3 aimPos { get { return transform.TransformPoint(0.0f, 0.0f, 100.0f); } }
    public virtual Vector3 aimDir { get { return transform.forward; } }
    public virtual Weapon weapon { get { return null; } }
    public virtual IDamageable critical { get { return null; } set { } }
    public virtual IDamageable targetLock { get { return null; } set { } }
    public Vector3 criticalPos { get { var mine = critical; return mine == null ? transform.position : mine.GetCenter(); } }

    #endregion

    #region MONOBEHAVIOUR
    //====================================================================================
    // monobehaviour
    void Start()
    {
        OnStart();
    }

    void Update()
    {
        if (isAlive)
            OnUpdateAlive();
    }

    void FixedUpdate()
    {
        if (m_body && isAlive)
            OnBodyUpdateAlive();
    }
    #endregion

    #region PUBLIC STATIC
    //====================================================================================
    // public static methods
    public static BaseUnit client { get { return s_client; } }
    /// <summary>
    /// Overwrites the single shared client slot, so the last unit to call this becomes the client.
    /// </summary>
    public void MakeClient() { s_client = this; }
    public static bool IsClient(BaseUnit unit) { return unit && unit == s_client; }
    /// <summary>
    /// True when both the unit and a client exist and they share a faction id. The client counts as
    /// its own ally.
    /// </summary>
    public static bool IsClientAlly(BaseUnit unit) { return unit && s_client && unit.m_factionID == s_client.m_factionID; }
    #endregion

    #region PUBLIC MONOBEHAVIOUR REIMPLEMENTATION
    //====================================================================================
    // physics actions
    public void AddForce(Vector3 force, ForceMode forceMode)
    {
        if (m_body)
            m_body.AddForce(force, forceMode);
    }

    public void AddForce(Vector3 force, ForceMode forceMode, Vector3 pos)
    {
        if (m_body)
            m_body.AddForceAtPosition(force, pos, forceMode);
    }

    public void RotateBody(Quaternion newRot)
    {
        if (m_body)
            m_body.MoveRotation(newRot);
    }

    public void PlaySound(AudioClip sound, float pitch = 1.0f)
    {
        if (sound == null || m_audio == null)
            return;
        // The pitch is not applied to the source here; OnUpdateAlive eases the source toward it
        // over the next frames.
        m_audioPitch = pitch;
        m_audio.PlayOneShot(sound);
    }
    #endregion

    #region PUBLIC VIRTUAL INTERFACE
    //====================================================================================
    // public monobehaviour virtuals
    public virtual void OnInput(Vector3 lookAt, Vector3 moveAt, bool thrust, bool fire) { }
    /// <summary>
    /// Records the starting hull as the maximum for hullNormalized. An override that skips this
    /// base call leaves the ratio at 0.
    /// </summary>
    public virtual void OnStart() { m_hullMax = m_hull; }
    public virtual void OnUpdateAlive()
    {
        // The target pitch follows Time.timeScale, so slow motion lowers the pitch; each frame
        // closes 60% of the remaining gap.
        var timePitch = m_audioPitch * Time.timeScale;
        if (m_audio && !Mathf.Approximately(m_audio.pitch, timePitch))
        {
            m_audio.pitch = Mathf.Lerp(m_audio.pitch, timePitch, 0.6f);
        }
    }
    public virtual void OnBodyUpdateAlive() { }

    public virtual void OnDamage(BaseUnit shooter)
    {
        if (isDead)
            return;

        if (shooter)
        {
            // OnDamage leaves the hull unchanged. It records who hit and when, and lets an
            // untargeted non-client unit take a shooter of another faction as its target.
            var sameFaction = (shooter.m_factionID == m_factionID);

            m_damageTime = Time.time;
            m_lastAttacker = shooter;

            if (m_target == null && !sameFaction && !isClient)
                m_target = shooter;
        }
    }

    public virtual void OnWreck(int points, BaseUnit shooter, int damageType)
    {
        if (isDead)
            return;

        m_damageTime = Time.time;
        m_lastAttacker = shooter;

        // With hull 3, a hit for 2 leaves 1 and reports a wreck to GameManager. A hit for 3 or
        // more drops the hull below 1 and runs OnDeath.
        if ((m_hull -= points) < 1)
            OnDeath(shooter);
        else
            GameManager.OnDestroy(this, shooter, "WRECK");
    }

    public virtual void OnDeath(BaseUnit killer)
    {
        m_lastAttacker = killer;
        GameManager.OnKill(this, killer);
        // Unless m_stayAfterDeath is set, the object stays in the scene for 10 seconds and is then
        // destroyed.
        if (!m_stayAfterDeath)
            Destroy(gameObject, 10.0f);
    }

    public virtual void OnScore(int scored, int scoredRaw) { }
    #endregion

    #region PUBLIC NONVIRTUAL INTERFACE
    //====================================================================================
    // get closest opponent
    public BaseUnit GetClosestEnemy(float range)
    {
        return GetClosestEnemy(range, position);
    }
    public BaseUnit GetClosestEnemy(float range, Vector3 from)
    {
        // Distances are compared squared, so no square roots are taken. The test is strict, so a
        // unit exactly at the range limit is not picked.
        var shortest = range * range;
        BaseUnit closest = null;

        foreach (var unit in FindObjectsOfType<BaseUnit>())
        {
            // Skips the own faction, negative faction ids and dead units.
            if (unit.m_factionID == m_factionID || unit.m_factionID < 0 || unit.isDead)
                continue;
            var sqrDist = (unit.position - from).sqrMagnitude;
            if (sqrDist < shortest) { shortest = sqrDist; closest = unit; }
        }

        return closest;
    }

    // get random opponent
    public BaseUnit GetRandomEnemy(float range)
    {
        return GetRandomEnemy(range, position);
    }
    public BaseUnit GetRandomEnemy(float range, Vector3 from)
    {
        var shortest = range * range;
        var units = FindObjectsOfType<BaseUnit>();

        // Starts at a random index and walks the array once with wrap-around, returning the first
        // living enemy in range. Only the starting point is random. With no units the loop never
        // runs and the method returns null.
        var index = Random.Range(0, units.Length);
        for (var i = 0; i < units.Length; i++)
        {
            var unit = units[index];
            if (unit.m_factionID != m_factionID && unit.m_factionID > -1 && unit.isAlive)
            {
                var sqrDist = (unit.position - from).sqrMagnitude;
                if (sqrDist < shortest)
                    return unit;
            }
            index = (index + 1) % units.Length;
        }

        return null;
    }

    // get highest scoring enemy
    public BaseUnit GetBestEnemy()
    {
        var bestScore = 0;
        var nearest = float.PositiveInfinity;
        BaseUnit best = null;
        foreach (var unit in FindObjectsOfType<BaseUnit>())
        {
            if (unit.m_factionID == m_factionID || unit.m_factionID < 0 || unit.isDead)
                continue;

            // A boss negates scores, so lower-value units rank higher. Because bestScore starts at
            // 0, only a signed score of at least 0 can win, and equal scores go to the nearer
            // unit. With two scores of 3 at squared distances 100 and 400, the first is chosen.
            var score = m_isBoss ? -unit.m_score : unit.m_score;
            var sqrDist = (unit.position - position).sqrMagnitude;
            if (score > bestScore)
            {
                bestScore = score;
                nearest = sqrDist;
                best = unit;
            }
            else if (score == bestScore && sqrDist < nearest)
            {
                nearest = sqrDist;
                best = unit;
            }
        }
        return best;
    }
    #endregion
}
