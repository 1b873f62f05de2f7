/*
 * Scene singleton that sets up its zones in Awake, giving each a localisation key and its array
 * index, and can force one visual status onto every zone.
 */
using UnityEngine;

public class MapZoneManager : MonoBehaviour {

	public MapZone[] m_MapZones;

	//---MATERIALS---
	public Material m_MaterialPeakAvailable;
	public Material m_MaterialPeakUnavailable;

	// PREFABS
	public ParticleSystem m_PrefabParticleSystemUnlockCelebration;
	public float m_ParticleDurationForUnlockZoneEffect = 5.0F;

	private static MapZoneManager _instance = null; // static reference to the singleton instance

	public static MapZoneManager instance
	{
		get
		{
			return _instance;
		}
	}

	void Awake()
	{
		if (_instance == null)
		{
			_instance = this;
		}
		else if (_instance != this)
		{
			Destroy(gameObject);
		}

		Util.WarnIfObjectNull(() => m_MapZones);

		for (int i = 0; i < m_MapZones.Length; i++)
		{
			// Keys are one-based while indices are zero-based, e.g. the first zone gets the prefix
			// plus 1 and index 0.
			string LKEY_MapZoneName = Constants.m_LKEY_ZoneNamePreFix + (i + 1).ToString();
			m_MapZones[i].InitialiseMapZone(LKEY_MapZoneName, i);
		}
	}

	public void OverrideAllZoneVisuals(ZoneStatus zoneStatus)
	{
		for (int i = 0; i < m_MapZones.Length; i++)
		{
			m_MapZones[i].SetZoneVisuals(zoneStatus);
		}
	}
}
