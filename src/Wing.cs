/*
 * Template for a group of enemies whose children are the units. Enabling it instantiates a copy of
 * each child, placed and turned relative to the player or the world centre. Each copy targets the
 * player, and the player's target moves to the highest-scoring new unit. It then deactivates
 * itself so that enabling it again spawns another copy. The unit array and score are filled from
 * the children on the first read of units or score.
 */
using UnityEngine;

public class Wing : MonoBehaviour 
{
	public bool m_spawnAtCenter;
	public int m_score;
	public Wing m_next;
	public BaseUnit[] m_units = new BaseUnit[0];

	public int units
	{
		get
		{
			if (m_units.Length < 1) CountUnits();
			return m_units.Length;
		}
	}

	public int score
	{
		get
		{
			if (m_units.Length < 1) CountUnits();
			return m_score;
		}
	}

	void CountUnits ()
	{
		if (m_units.Length < 1 && transform.childCount > 0)
		{
			System.Array.Resize<BaseUnit>(ref m_units, transform.childCount);
			// Child scores are summed only when no score was set, so a preset score is kept as is.
			bool sum = m_score < 1; // Workaround, make sure we do not sum more than once.

			for (int i = 0, imax = transform.childCount; i < imax; ++i)
			{
				var unit = m_units[i] = transform.GetChild(i).GetComponent<BaseUnit>();
				if (unit && sum) m_score += unit.m_score;
			}
		}
	}

	void OnEnable ()
	{
		var player = ClientControls.clientUnit;
		var origin = player ? player.transform : transform;
		// Centre spawns sit at the origin facing away from the player's position; otherwise the
		// group uses the player's position and facing.
		var position = m_spawnAtCenter ? Vector3.zero : origin.position;
		var forward = m_spawnAtCenter ? -origin.position.normalized : origin.forward;

		position.y = 0f;
		forward.y = 0f;

		// Falls back to world forward when the flattened direction is near zero, as when the
		// player stands at the centre.
		if (forward.sqrMagnitude < 0.001f) forward = Vector3.forward;

		var rotation = Quaternion.LookRotation(forward);

		for (int i = 0, imax = transform.childCount; i < imax; ++i)
		{
			var trans = transform.GetChild(i);
			// Each child's position is rotated by the spawn rotation and added to the spawn point,
			// keeping the group's layout.
			var unitObj = Instantiate(trans.gameObject, position + rotation * trans.position, Quaternion.LookRotation(rotation * trans.forward)) as GameObject;
			if (unitObj)
			{
				unitObj.SetActive(true);
				var unit = unitObj.GetComponent<BaseUnit>();
				if (unit)
				{
					// Spawned units default to attacking the player.
					if (unit.m_target == null) unit.m_target = player;

					if (player && !unit.m_isBoss)
					{
						// Aim towards the most dangerous target,
						// and if scores are even, towards the closest one.
						// Skip for bosses.

						var playerTarget = player.m_target;
						bool changeTarget = false;
						if (playerTarget == null) changeTarget = true;
						else if (playerTarget.m_score < unit.m_score) changeTarget = true;
						else
						{
							var playerPos = player.position;
							// On equal scores the closer unit wins. Example: both at 5, with the
							// new unit 10 away and the current target 20 away, so the target
							// switches.
							if (playerTarget.m_score == unit.m_score
								&& (playerPos - unit.position).sqrMagnitude 
								< (playerPos - playerTarget.position).sqrMagnitude)
							{
								changeTarget = true;
							}
						}

						if (changeTarget) player.m_target = unit;
					}
				}
			}
		}

		// Deactivating here lets the next enable run the spawn again.
		gameObject.SetActive(false);
	}

	public string GetUnitLabel (int index)
	{
		// Out-of-range indices and missing units give an empty label.
		var unit = index > -1 && index < m_units.Length ? m_units[index] : null;
		return unit ? unit.m_label : string.Empty;
	}
}
