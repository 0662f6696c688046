/*
 * Contract for anything that can take damage and report its faction, score, object, centre and
 * velocity.
 */
using UnityEngine;

public interface IDamageable
{
	bool IsDead();
	int GetFactionID();
	int GetScore();
	GameObject GetGameObject();
	BaseUnit GetAsUnit();
	Vector3 GetCenter();
	Vector3 GetVelocity();
	bool OnDamage(BaseUnit shooter, float damage, int damageType = 0);
}
