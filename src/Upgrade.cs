using UnityEngine;

public class Upgrade : MonoBehaviour
{
	void OnEnable ()
	{
		BaseUnit player = ClientControls.clientUnit;
		Transform cam = player ? player.transform : transform;
		// Faces away from the player's position relative to the world origin, flattened to the
		// horizontal plane.
		Vector3 pos = -cam.position.normalized;
		pos.y = 0f;
		// Near the origin the direction is degenerate, so forward is used instead.
		if (pos.sqrMagnitude < 0.001f) pos = Vector3.forward;
		transform.rotation = Quaternion.LookRotation(pos);
	}
}
