/*
 * On enable, turns the object to face flatly from the client unit toward the world origin, or from
 * itself when there is no client unit.
 */
using UnityEngine;

public class Upgrade : MonoBehaviour
{
	void OnEnable ()
	{
		BaseUnit player = ClientControls.clientUnit;
		Transform origin = player ? player.transform : transform;
		Vector3 dir = -origin.position.normalized;
		dir.y = 0f;
		if (dir.sqrMagnitude < 0.001f) dir = Vector3.forward;
		transform.rotation = Quaternion.LookRotation(dir);
	}
}
