/*
 * Fills one currency-pack row in the shop and sends its buy button to the purchase manager.
 * Initialise must run first: it writes the coin count, bonus percentage and price into the row,
 * and it keeps the product ID that Button_BuyConsumable later passes to
 * P_PurchaseManager.BuyProductID.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class UICurrencyShopEntry : UIGroup
{
	[SerializeField]	private Text 		m_TextConsumableNumCoinsAwarded;
	[SerializeField]	private Text 		m_TextPercentageFree;
	[SerializeField]	private Localize 	m_LocalizeConsumablePercentageFree;
	[SerializeField]	private LocalizationParamsManager m_ParamsManagerPercentageFree;
	[SerializeField]	private Text 		m_TextConsumableCashCost;
	[SerializeField]	private Button 		m_ButtonBuyConsumable;
						/// <summary>
						/// Until Initialise runs, a buy press sends this default ID.
						/// </summary>
						private string 		m_ProductID = "NoProductIDSet";

	protected override void Awake ()
	{
		base.Awake();

		Util.WarnIfObjectNull (() => m_TextConsumableNumCoinsAwarded);
		Util.WarnIfObjectNull (() => m_LocalizeConsumablePercentageFree);
		Util.WarnIfObjectNull (() => m_ParamsManagerPercentageFree);
		Util.WarnIfObjectNull (() => m_TextConsumableCashCost);
		Util.WarnIfObjectNull (() => m_ButtonBuyConsumable);
	}

	public void Initialise(string productID, int coinsAwarded, int percentageFree)
	{
		Debug.Log ("Attempting to initialise shop entry: " + name + " with productID: " + productID + ", coinsAwarded: " + coinsAwarded + ", percentageFree: " + percentageFree);

		// If the purchase manager is not initialised, this only logs a warning. The row is still
		// filled, using the fallback price text below.
		if (!P_PurchaseManager.instance.m_Initialised) 
		{
			Debug.LogWarning ("Trying to initialise a currency shop entry but the Purchase manager isn't initialised");
		}

		m_ProductID = productID;

		// Do the actual setting
		m_TextConsumableNumCoinsAwarded.text = "+" + coinsAwarded.ToString ();

		// A pack with no bonus hides the percentage text, so no earlier or placeholder bonus shows.
		if (percentageFree == 0) 
		{
			m_TextPercentageFree.enabled = false;
		}
		else 
		{
			m_TextPercentageFree.enabled = true;
			m_LocalizeConsumablePercentageFree.SetTerm (Constants.m_LKEY_MainMenu_CurrencyShop_PercentFree);
			// The bonus goes in as a localization parameter, so 20 is passed as "20" and the
			// translated term decides where it appears.
			m_ParamsManagerPercentageFree.SetParameterValue (Constants.m_LOC_Param_PercentageExtra, percentageFree.ToString (), true);
		}

		// Without an initialised purchase manager no localized price can be asked for, so a fixed
		// label stands in. The button is enabled in both branches.
		if (!P_PurchaseManager.instance.m_Initialised) 
		{
			m_TextConsumableCashCost.text = "购买";
			m_ButtonBuyConsumable.enabled = true;
		}				 
		else 
		{
			m_TextConsumableCashCost.text = P_PurchaseManager.instance.GetLocalisedPriceString(productID);
			m_ButtonBuyConsumable.enabled = true;
		}							

		Debug.Log ("Just initialised shop entry: " + name + " with productID: " + productID + ", coinsAwarded: " + coinsAwarded + ", percentageFree: " + percentageFree);
	}

	public void Button_BuyConsumable()
	{
		P_PurchaseManager.instance.BuyProductID (m_ProductID);
	}
}
