/*
 * When enabled, detaches from its parent and gets its own drifting physics body that keeps the
 * parent body's velocity. It is destroyed when any collider belonging to an Angel enters its
 * trigger.
 */
using UnityEngine;

public class EnergyCore : MonoBehaviour
{
	void OnEnable ()
	{
		Rigidbody parentRB = GetComponentInParent<Rigidbody>();
		transform.SetParent(null, true);

		Rigidbody rb = gameObject.AddComponent<Rigidbody>();

		if (rb)
		{
			rb.mass = 50f;
			rb.drag = 1f;
			rb.useGravity = false;
			rb.constraints = RigidbodyConstraints.FreezePositionY;
			rb.interpolation = RigidbodyInterpolation.Interpolate;

			if (parentRB)
				rb.velocity = parentRB.velocity;
		}
	}

	void OnTriggerEnter (Collider other)
	{
		Angel a = other.gameObject.GetComponentInParent<Angel>();

		if (a)
			Object.Destroy(gameObject);
	}
}
