/*
 * A map peak that stores its index and localised name term, then takes one of MapZoneManager's two
 * shared materials. The choice depends on whether the saved unlocked-zone list contains that
 * index.
 */
using I2.Loc;
using UnityEngine;

/// <summary>
/// A peak on the map.
/// </summary>
public class MapZone : MonoBehaviour
{
	[SerializeField] private Renderer m_Renderer;
	[SerializeField] private Localize m_LocalizeZoneName;

	public int m_ZoneIndex { get; private set; }

	void Awake()
	{
		Util.WarnIfObjectNull(() => m_Renderer);
	}

	public void InitialiseMapZone(string nameKey, int zoneIndex)
	{
		m_ZoneIndex = zoneIndex;
		m_LocalizeZoneName.SetTerm(nameKey);

		if (P_GameManager.instance.m_GameData.m_UnlockedZones.Contains(zoneIndex))
		{
			SetZoneVisuals(ZoneStatus.Playable);
		}
		else
		{
			SetZoneVisuals(ZoneStatus.Inaccessible);
		}
	}

	/// <summary>
	/// Any status other than Playable gets the unavailable material.
	/// </summary>
	public void SetZoneVisuals(ZoneStatus zoneStatus)
	{
		if (zoneStatus == ZoneStatus.Playable)
		{
			m_Renderer.material = MapZoneManager.instance.m_MaterialPeakAvailable;
		}
		else
		{
			m_Renderer.material = MapZoneManager.instance.m_MaterialPeakUnavailable;
		}
	}
}
