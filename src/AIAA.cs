using UnityEngine;

// Use for interceptor or gunboat unit.
public class AIAA : MonoBehaviour
{
    // Adjust to match target speed.
    public float m_prediction;

    public float m_damage = 1f;

    public float m_fireRate = 1f;

    public float m_warningRange = 500f;

    public float m_lethalRange = 1500f;

    public float m_warningScatterRange = 100f;

    public float m_lethalScatterRange = 10f;

    public string m_camShake = string.Empty;

    // To assign by the spawning routine.
    public BaseUnit m_target;

    public GameObject m_bullet;

    private float m_nextShot = 0f;

    private void Update()
    {
        float current = Time.time;
        // Shots start only when the target is outside the warning range; inside it the gun holds
        // fire and the cooldown is left as it is.
        if (!m_target || m_target.isDead || m_nextShot > current)
        {
            return;
        }

        Vector3 targetPos = m_target.position;
        Vector3 dif = targetPos - transform.position;
        float warnSqr = m_warningRange * m_warningRange;
        float sqrDist = dif.sqrMagnitude;
        if (sqrDist > warnSqr)
        {
            // Miss you!
            float limitSqr = m_lethalRange * m_lethalRange;
            // Beyond the lethal range the tighter lethal scatter is used, and that branch also
            // deals damage to the target's critical.
            float scatter = sqrDist > limitSqr ?
                m_lethalScatterRange : m_warningScatterRange;
            Vector3 pos = targetPos + m_target.velocity * m_prediction +
                Random.insideUnitSphere * scatter;
            // Shots are flattened onto the ground plane, so the bullet effect lands at y = 0
            // whatever the target's height.
            pos.y = 0f;
            GameObject go = Instantiate(m_bullet, pos, Quaternion.identity)
                as GameObject;
            if (go)
            {
                go.SetActive(true);
                if (sqrDist > limitSqr)
                {
                    m_target.critical.OnDamage(null, m_damage, 0);
                }

                CamController.Shake(m_camShake);

                // The bullet object is removed after one second whether or not it hit anything.
                Destroy(go, 1f);
            }

            // The cooldown is set even when instantiation fails, so a missing bullet prefab still
            // limits the gun to one try per m_fireRate seconds.
            m_nextShot = current + m_fireRate;
        }
    }
}
