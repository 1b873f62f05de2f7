/*
 * Runs the unlock button of one map zone: a click on an already unlocked zone does nothing, and
 * otherwise it tries to spend the cost. Success updates the zone's look, plays a timed
 * celebration, records the zone and saves; failure raises OnTryingToUnlockZoneCantAfford, which
 * the coin shop listens for.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The panel of a locked peak, with the button that buys it.
/// </summary>
public class ZoneInfoPanel : UIGroup
{
	public delegate void ZoneInfoPanelAction(ZoneInfoPanel zoneInfoPanel);
	public static event ZoneInfoPanelAction OnTryingToUnlockZoneCantAfford;

	[SerializeField] private MapZone m_MapZone;
	[SerializeField] private Button m_ButtonZoneUnlock;
	[SerializeField] private int m_ZoneUnlockCost = 100;

	protected override void Awake()
	{
		base.Awake();

		Util.WarnIfObjectNull(() => m_MapZone);
		Util.WarnIfObjectNull(() => m_ButtonZoneUnlock);

		m_ButtonZoneUnlock.onClick.AddListener(DelegateZoneClicked);
	}

	public Button GetZoneUnlockButton()
	{
		return m_ButtonZoneUnlock;
	}

	public int GetZoneUnlockCost()
	{
		return m_ZoneUnlockCost;
	}

	public void DelegateZoneClicked()
	{
		if (P_GameManager.instance.m_GameData.m_UnlockedZones.Contains(m_MapZone.m_ZoneIndex))
		{
			return;
		}

		// The cost is the serialized m_ZoneUnlockCost, 100 unless set otherwise.
		if (P_EconomyManager.instance.SpendCredits(m_ZoneUnlockCost))
		{
			m_MapZone.SetZoneVisuals(ZoneStatus.Playable);

			ParticleSystem celebration = Instantiate(MapZoneManager.instance.m_PrefabParticleSystemUnlockCelebration, m_MapZone.transform.position, Quaternion.identity);
			celebration.Play();
			Destroy(celebration.gameObject, MapZoneManager.instance.m_ParticleDurationForUnlockZoneEffect);

			// Recording the index makes the Contains check above return early on any later click.
			P_GameManager.instance.m_GameData.m_UnlockedZones.Add(m_MapZone.m_ZoneIndex);
			P_GameManager.instance.SaveAllDataToFile();
		}
		else
		{
			SendEventTryingToUnlockZoneCantAfford(this);
		}
	}

	public void SendEventTryingToUnlockZoneCantAfford(ZoneInfoPanel zoneInfoPanel)
	{
		if (OnTryingToUnlockZoneCantAfford != null)
		{
			OnTryingToUnlockZoneCantAfford(zoneInfoPanel);
		}
	}
}
