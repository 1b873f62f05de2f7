/*
 * Runs a coin shop panel: opening it fills its entries from the purchase manager's coin packs and
 * shows it. From Start to OnDestroy it listens for a zone panel's failed unlock and keeps that
 * panel, only the latest one. Closing then compares the player's credits with that panel's cost,
 * forgets the panel and raises OnClosedAfterTryingToUnlockZone with the panel and the answer.
 */
using UnityEngine;

/// <summary>
/// The coin shop. It remembers a peak that could not be afforded, so that closing it can say
/// whether the peak can now be bought.
/// </summary>
public class UICurrencyShop : UIGroup
{
	public delegate void CurrencyShopAction(ZoneInfoPanel zoneInfoPanel, bool canNowAffordZone);
	public static event CurrencyShopAction OnClosedAfterTryingToUnlockZone;

	[SerializeField] private UICurrencyShopEntry[] m_ShopEntries;

	private ZoneInfoPanel m_ZoneTryingToUnlock;

	protected override void Awake()
	{
		base.Awake();

		Util.WarnIfObjectNull(() => m_ShopEntries);
	}

	protected override void Start()
	{
		base.Start();

		ZoneInfoPanel.OnTryingToUnlockZoneCantAfford += HandleEventTryingToUnlockZoneCantAfford;
	}

	void OnDestroy()
	{
		ZoneInfoPanel.OnTryingToUnlockZoneCantAfford -= HandleEventTryingToUnlockZoneCantAfford;
	}

	public void Button_OpenShop()
	{
		P_PurchaseManager.CoinPack[] coinPacks = P_PurchaseManager.instance.m_CoinPacks;
		// Pairs entries with packs by index up to the shorter array, so 4 entries and 3 packs
		// leave the fourth entry untouched.
		for (int i = 0; i < m_ShopEntries.Length && i < coinPacks.Length; i++)
		{
			m_ShopEntries[i].Initialise(coinPacks[i].m_ProductID, coinPacks[i].m_NumCoins, coinPacks[i].m_PercentageFree);
		}

		SetActiveState(true);
	}

	public void Button_CloseShop()
	{
		SetActiveState(false);

		if (m_ZoneTryingToUnlock != null)
		{
			bool canNowAffordZone = P_GameManager.instance.m_GameData.m_NumCredits >= m_ZoneTryingToUnlock.GetZoneUnlockCost();
			ZoneInfoPanel zoneInfoPanel = m_ZoneTryingToUnlock;
			// Cleared before the event goes out, so a handler that closes the shop again raises
			// nothing more.
			m_ZoneTryingToUnlock = null;
			SendEventClosedAfterTryingToUnlockZone(zoneInfoPanel, canNowAffordZone);
		}
	}

	private void HandleEventTryingToUnlockZoneCantAfford(ZoneInfoPanel zoneInfoPanel)
	{
		m_ZoneTryingToUnlock = zoneInfoPanel;
	}

	public void SendEventClosedAfterTryingToUnlockZone(ZoneInfoPanel zoneInfoPanel, bool canNowAffordZone)
	{
		if (OnClosedAfterTryingToUnlockZone != null)
		{
			OnClosedAfterTryingToUnlockZone(zoneInfoPanel, canNowAffordZone);
		}
	}
}
