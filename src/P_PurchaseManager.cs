/*
 * Starts the billing store with every pack's product ID, polls it each frame until it is ready,
 * and only then accepts purchases. A paid purchase is matched back to its pack by product ID, and
 * that pack's coins are awarded with the particle animation. An unpaid purchase awards nothing. A
 * single persistent instance survives scene loads.
 */
using System;
using System.Collections;
using System.Linq;
using AppStore;
using UnityEngine;

/// <summary>
/// Sells the coin packs through the app store.
/// </summary>
public class P_PurchaseManager : MonoBehaviour
{
	[Serializable]
	public class CoinPack
	{
		public string m_ProductID;
		public int m_NumCoins;
		public int m_PercentageFree;
	}

	public static P_PurchaseManager instance
	{
		get
		{
			return _instance;
		}
	}

	private static P_PurchaseManager _instance = null;

	public CoinPack[] m_CoinPacks;

	public bool m_Initialised { get; private set; }

	private BillingStore m_Store;

	void Awake()
	{
		if (_instance != null && _instance != this)
		{
			Destroy(gameObject);
			return;
		}

		_instance = this;
		DontDestroyOnLoad(gameObject);
	}

	void Start()
	{
		m_Store = new BillingStore();
		m_Store.Initialise(m_CoinPacks.Select(p => p.m_ProductID));
		StartCoroutine(CR_WaitForStoreReady());
	}

	private IEnumerator CR_WaitForStoreReady()
	{
		while (!m_Store.m_Ready)
		{
			yield return null;
		}

		m_Initialised = true;
		Debug.Log("Store initialised");
	}

	public string GetLocalisedPriceString(string productID)
	{
		return m_Store.GetLocalisedPrice(productID);
	}

	public void BuyProductID(string productID)
	{
		// Requests made before the store is ready are dropped with a warning, not queued.
		if (!m_Initialised)
		{
			Debug.LogWarning("Trying to buy " + productID + " but the store isn't initialised");
			return;
		}

		Debug.Log("Buying product: " + productID);
		m_Store.Purchase(productID, HandlePurchaseFinished);
	}

	private void HandlePurchaseFinished(string productID, bool paid)
	{
		if (!paid)
		{
			Debug.LogWarning("Purchase of " + productID + " failed, nothing awarded");
			return;
		}

		// First throws InvalidOperationException when no pack has the ID, so every product sold
		// must appear in m_CoinPacks.
		CoinPack coinPack = m_CoinPacks.First(p => p.m_ProductID == productID);
		P_EconomyManager.instance.AwardCredits(coinPack.m_NumCoins, true);
	}
}
