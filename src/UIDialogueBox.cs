/*
 * Shows a "need more coins" dialogue when the currency shop closes after a zone unlock that still
 * can't be paid for, and offers a coin-earning ad button. The zone panel that failed is kept in
 * m_ZoneFailedToUnlock. When an ad reward arrives, the credits are awarded and saved, and that
 * panel's click is replayed to retry the unlock. Two static events let other UI react to the
 * dialogue opening or closing itself.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using I2.Loc;

public class UIDialogueBox : UIGroup
{
	public delegate void InfoDialogueAction();
	public static 	event InfoDialogueAction 	OnDialogueDisplayed;
	public static 	event InfoDialogueAction 	OnDialogueClosedAutomatically;

	/// <summary>
	/// Created from the prefab in Awake, so it exists before any dialogue is shown.
	/// </summary>
	private AdButton m_AdButtonEarnExtraCoins;
	/// <summary>
	/// Set by the shop-closed handler and cleared once its click is replayed. Null means no zone
	/// retry is pending.
	/// </summary>
	private ZoneInfoPanel m_ZoneFailedToUnlock;

	[SerializeField] private Text m_TextInfoHeading;
	[SerializeField] private Text m_TextInfoDetail;
	[SerializeField] private Localize m_LocalizeInfoHeading;
	[SerializeField] private LocalizationParamsManager m_ParamNumCoins;
	[SerializeField] private AdButton m_Prefab_AdButtonEarnExtraCoins;
	[SerializeField] private Transform m_AdButtonAnchor;

	#region Implementation of UIGroup

	protected override void Awake ()
	{
		base.Awake ();	

		Util.WarnIfObjectNull (() => m_TextInfoHeading);
		Util.WarnIfObjectNull (() => m_TextInfoDetail);
		Util.WarnIfObjectNull (() => m_Prefab_AdButtonEarnExtraCoins);
		Util.WarnIfObjectNull (() => m_AdButtonAnchor);
		Util.WarnIfObjectNull (() => m_LocalizeInfoHeading);
		Util.WarnIfObjectNull (() => m_ParamNumCoins);

		// Parented with worldPositionStays false, so the instance keeps its prefab layout under
		// the anchor.
		m_AdButtonEarnExtraCoins = Instantiate(m_Prefab_AdButtonEarnExtraCoins);
		m_AdButtonEarnExtraCoins.gameObject.transform.SetParent(m_AdButtonAnchor, false);
	}

	protected override void Start ()
	{
		base.Start ();

		// These handlers sit on static events, so OnDestroy must remove them or the events keep
		// calling a destroyed object.
		UICurrencyShop.OnClosedAfterTryingToUnlockZone += HandleEventCloseCurrencyShopAfterFailedZoneUnlock;
		AdButton.OnCoinEarnAdFinishedSuccessfully += HandleEventCoinEarnAdFinishedSuccessfully;
	}

	void OnDestroy()
	{
		UICurrencyShop.OnClosedAfterTryingToUnlockZone -= HandleEventCloseCurrencyShopAfterFailedZoneUnlock;
		AdButton.OnCoinEarnAdFinishedSuccessfully -= HandleEventCoinEarnAdFinishedSuccessfully;
	}

	#endregion

	/// <summary>
	/// Remembers the panel, while it is still short, so a later ad reward can retry the same zone.
	/// </summary>
	void HandleEventCloseCurrencyShopAfterFailedZoneUnlock (ZoneInfoPanel zoneInfoPanel, bool canNowAffordZone)
	{
		m_ZoneFailedToUnlock = zoneInfoPanel;

		if (canNowAffordZone) //Hack
		{
			zoneInfoPanel.DelegateZoneClicked ();
			m_ZoneFailedToUnlock = null;
		}
		else
		{			
			StartCoroutine ("CR_DisplayDialogueAfterDelay");
		}
	}

	private IEnumerator CR_DisplayDialogueAfterDelay()
	{
		// The rest runs at the end of the frame, after the handler that started this coroutine has
		// returned.
		yield return new WaitForEndOfFrame ();

		// The shortfall is cost minus current credits; for example, 500 - 320 = 180 coins shown in
		// the heading. A result of zero or less is clamped to 0.
		int numCoinsToUnlockZone = m_ZoneFailedToUnlock.GetZoneUnlockCost () - P_GameManager.instance.m_GameData.m_NumCredits;
		if (numCoinsToUnlockZone <= 0) 
		{
			Debug.LogWarning ("Something weird happened, saying we need negative coin value to unlock zone. Setting to zero.");
			numCoinsToUnlockZone = 0;
		}

		m_LocalizeInfoHeading.SetTerm (Constants.m_LKEY_MainMenu_Dialogue_NeedMoreCoins);
		m_ParamNumCoins.SetParameterValue (Constants.m_LOC_Param_NumCoins, numCoinsToUnlockZone.ToString (), true);

		m_TextInfoDetail.text = ScriptLocalization.MainMenu_InfoPopup_NotEnoughFundsToUnlockPeak;

		DialogueDisplayed ();
	}

	private void DialogueDisplayed()
	{
		SendEventDialogueDisplayed ();
		SetActiveStateWithFade (true, 1f);

		m_AdButtonEarnExtraCoins.Initialise (0);
	}		

	public void HandleEventCoinEarnAdFinishedSuccessfully(int credits)
	{
		// Hides at once, without a fade, and reports an automatic close even when the credit
		// amount is rejected below.
		SetActiveState (false);
		SendEventDialogueClosedAutomatically ();

		if (credits <= 0) 
		{
			Debug.LogWarning ("Something wrong - trying to earn: " + credits + " from watching an ad");
		}
		else
		{
			P_EconomyManager.instance.AwardCredits (credits, true);

			// Saved straight after the award, so the new balance persists before the zone unlock
			// is retried.
			P_GameManager.instance.SaveAllDataToFile ();

			Debug.Log ("Ad finished successfully. Num credits for watching ad: " + credits + ", num credits in game data now: " + P_GameManager.instance.m_GameData.m_NumCredits);

			// Now we need to unlock the zone
			if (m_ZoneFailedToUnlock != null) 
			{
				m_ZoneFailedToUnlock.DelegateZoneClicked ();
				m_ZoneFailedToUnlock = null;
			}
		}
	}

	public void SendEventDialogueClosedAutomatically()
	{
		// Invoking an event that has no subscribers would throw, so it is checked for null first.
		if (OnDialogueClosedAutomatically != null) 
		{
			OnDialogueClosedAutomatically ();
		}
	}

	public void SendEventDialogueDisplayed()
	{
		if (OnDialogueDisplayed != null) 
		{
			OnDialogueDisplayed ();
		}
	}

}
