/*
 * Sets the scene fog color to this map's color when enabled.
 */
using UnityEngine;

public class Map : MonoBehaviour
{
	public Color m_fogColor = Color.white;

	void OnEnable () {
		RenderSettings.fogColor = m_fogColor;
	}
}
