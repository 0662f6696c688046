/*
 * On enable, rewrites the linked weapon: mode and projectile always, and rounds, fire rate and
 * reload only when the new value is positive. It delays the next shot by m_upgradeDelay and scales
 * the turret speeds, which the base Weapon reads as 0 and ignores writes to.
 */
using UnityEngine;

public class WeaponUpgrade : MonoBehaviour
{
	public Weapon.Mode m_newMode;
	public int m_newRounds;
	public float m_newFireRate;
	public float m_newReload;
	public BaseProjectile m_newProjectile;
	public Weapon m_weapon;
	public float m_turretSpeedMultiplier = 1f;
	public float m_upgradeDelay = 1f;

	void OnEnable ()
	{
		if (m_weapon == null)
			return;

		m_weapon.m_mode = m_newMode;
		if (m_newRounds > 0)
			m_weapon.m_rounds = m_newRounds;
		if (m_newFireRate > 1e-3f)
			m_weapon.m_fireRate = m_newFireRate;
		if (m_newReload > 1e-3f)
			m_weapon.m_reload = m_newReload;
		// A null new projectile leaves the weapon without one, and OnUpdateAlive then keeps
		// clearing m_fire.
		m_weapon.m_projectile = m_newProjectile;
		m_weapon.nextShot = m_upgradeDelay;

		m_weapon.turretSpeed *= m_turretSpeedMultiplier;
		m_weapon.turretSpeedFire *= m_turretSpeedMultiplier;
		m_weapon.turretSpeedThrust *= m_turretSpeedMultiplier;
	}
}
