/*
 * Declares a single cursor-hit callback that takes an enter flag and returns a bool.
 */
using UnityEngine;

public interface ICursorCollider
{
	bool OnCursorHit (bool onEnter);
}
