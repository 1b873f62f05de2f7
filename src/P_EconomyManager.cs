/*
 * Applies credit changes to the saved GameData. AwardCredits adds credits and announces the new
 * balance, and SpendCredits deducts only when the balance covers the cost. Static events let other
 * code react to awards, purchases and refusals. The public fields are values for other code to
 * read, and a single persistent instance survives scene loads.
 */
using UnityEngine;

public class P_EconomyManager : MonoBehaviour
{
	public delegate void EconomyManagerAction(int value);
	public static event EconomyManagerAction OnSuccessfulPurchase;
	public static event EconomyManagerAction OnFailedPurchase;

	public delegate void EconomyManagerActionCredits(int newCreditsValue, bool showCoinParticleAnim);
	public static event EconomyManagerActionCredits OnCreditsAwarded;

	public static P_EconomyManager instance
	{
		get
		{
			return _instance;
		}
	}

	private static P_EconomyManager _instance = null;

	public int m_MinNumCreditsToAvoidAdMultiplierOption = 50;
	public float m_ChanceOfMultiplier = 0.3f;
	public int m_WatchAdCoinAdditional = 25;
	public int m_WatchAdCoinMultiplierFactor = 3;
	public int m_NumPickupsInEachLevelTotal = 3;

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

	public void AwardCredits(int numCredits, bool showCoinParticleAnim)
	{
		// Changes the in-memory data only; nothing here writes the save file.
		P_GameManager.instance.m_GameData.m_NumCredits += numCredits;
		SendEventCreditsAwarded(P_GameManager.instance.m_GameData.m_NumCredits, showCoinParticleAnim);
	}

	/// <summary>
	/// Takes the cost when the credits cover it; otherwise takes nothing. Tells whether it was
	/// taken.
	/// </summary>
	public bool SpendCredits(int cost)
	{
		GameData gameData = P_GameManager.instance.m_GameData;
		// An equal balance is enough: 50 credits cover a cost of 50 and leave 0. With 40 credits,
		// the failure event carries the cost of 50 and the balance is untouched.
		if (gameData.m_NumCredits < cost)
		{
			SendEventFailedPurchase(cost);
			return false;
		}

		gameData.m_NumCredits -= cost;
		// The success event carries the new balance, not the cost.
		SendEventSuccessfulPurchase(gameData.m_NumCredits);
		return true;
	}

	public void SendEventSuccessfulPurchase(int newCreditsValue)
	{
		if (OnSuccessfulPurchase != null)
		{
			OnSuccessfulPurchase(newCreditsValue);
		}
	}

	public void SendEventFailedPurchase(int creditsCost)
	{
		if (OnFailedPurchase != null)
		{
			OnFailedPurchase(creditsCost);
		}
	}

	public void SendEventCreditsAwarded(int newCreditsValue, bool showCoinParticleAnim)
	{
		if (OnCreditsAwarded != null)
		{
			OnCreditsAwarded(newCreditsValue, showCoinParticleAnim);
		}
	}
}
