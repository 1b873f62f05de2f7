/*
 * Shows one popup for four main-menu moments: bonus challenges unlocked, endless mode unlocked,
 * first peak available, and a zone unlock that can't be paid for. Each handler fills the heading
 * and detail text, picks the button the popup's own button should press, and places the tap hint.
 * PopupDisplayed then fades the popup in and plays the hint animation.
 * Button_ExecuteLinkedSelectorButton closes the popup and invokes the chosen button's onClick, so
 * tapping the popup acts as tapping the highlighted control.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;


public class UIInfoPopup : UIGroup
{
	public delegate void InfoPopupAction();
	public static 	event InfoPopupAction 	OnPopupDisplayed;
	public static 	event InfoPopupAction 	OnPopupClosed;

	/// <summary>
	/// Taken from the tap-hint group in Awake. Its starting anchored position is stored so every
	/// variant can put the hint back before any variant moves it.
	/// </summary>
	private RectTransform m_RectTapHint;
	private Vector2 m_RectTapHintOriginalPos;
	/// <summary>
	/// The button the popup forwards its tap to. It is null until a popup has been shown.
	/// </summary>
	private Button m_ButtonRealSelector;

	[SerializeField] private Text m_TextInfoHeading;
	[SerializeField] private Text m_TextInfoDetail;
	[SerializeField] private Button m_ButtonFakeSelectorButton;
	[SerializeField] private Animator m_AnimatorTapHint;
	[SerializeField] private UIGroup m_UIGroupTapHint;
	[SerializeField] private UIGroup m_UIGroupEarnCoinsFasterButton;
	[SerializeField] private Button m_ButtonEarnCoinsFaster;
	[SerializeField] private Vector2 m_TapHintOffsetForPeak;

	#region Implementation of UIGroup

	protected override void Awake ()
	{
		base.Awake ();	

		Util.WarnIfObjectNull (() => m_TextInfoHeading);
		Util.WarnIfObjectNull (() => m_TextInfoDetail);
		Util.WarnIfObjectNull (() => m_UIGroupTapHint);
		Util.WarnIfObjectNull (() => m_UIGroupEarnCoinsFasterButton);

		m_RectTapHint = m_UIGroupTapHint.GetComponent<RectTransform> ();
		Util.WarnIfObjectNull (() => m_RectTapHint);
		m_RectTapHintOriginalPos = m_RectTapHint.anchoredPosition;
	}

	protected override void Start ()
	{
		base.Start ();

		// These are static events, so OnDestroy removes the handlers and a destroyed popup isn't
		// called.
		LevelMenu.OnShowBonusChallengeInfoPopup += HandleEventShowBonusChallengePopup;
		LevelMenu.OnShowEndlessModeInfoPopup += HandleEventShowEndlessModeInfoPopup;
		LevelMenu.OnShowFirstPeakAvailableInfoPopup += HandleEventShowPeakAvailablePopup;
		ZoneInfoPanel.OnTryingToUnlockZoneCantAfford += HandleEventTryingToUnlockZoneCantAfford;
	}

	void OnDestroy()
	{
		LevelMenu.OnShowBonusChallengeInfoPopup -= HandleEventShowBonusChallengePopup;
		LevelMenu.OnShowEndlessModeInfoPopup -= HandleEventShowEndlessModeInfoPopup;
		LevelMenu.OnShowFirstPeakAvailableInfoPopup -= HandleEventShowPeakAvailablePopup;
		ZoneInfoPanel.OnTryingToUnlockZoneCantAfford -= HandleEventTryingToUnlockZoneCantAfford;
	}

	#endregion

	private void DisplayPopupForEndlessModeUnlock(EndlessModeInfoPanel endlessModeInfoPanel)
	{
		m_UIGroupEarnCoinsFasterButton.SetActiveState (false);
		m_TextInfoHeading.text = ScriptLocalization.MainMenu_InfoPopup_EndlessModeUnlocked;
		m_TextInfoDetail.text = ScriptLocalization.LevelLauncher_EndlessMountainLevelDescription;
	    m_ButtonRealSelector = endlessModeInfoPanel.GetLevelSelectButton();
		m_RectTapHint.anchoredPosition = m_RectTapHintOriginalPos;
	}		

	private void DisplayPopupForBonusChallengeUnlock(LevelInfoPanel levelInfoPanel)
	{
		m_UIGroupEarnCoinsFasterButton.SetActiveState (false);
		m_TextInfoHeading.text =  ScriptLocalization.MainMenu_InfoPopup_BonusChallengesUnlocked;
		m_TextInfoDetail.text = ScriptLocalization.MainMenu_InfoPopup_BonusChallengesDescription;
	    m_ButtonRealSelector = levelInfoPanel.GetLevelSelectButton();
		m_RectTapHint.anchoredPosition = m_RectTapHintOriginalPos;

	}

	private void DisplayPopupForFirstPeakAvailable(ZoneInfoPanel zoneInfoPanel)
	{
		m_UIGroupEarnCoinsFasterButton.SetActiveState (false);
		m_TextInfoHeading.text =  ScriptLocalization.MainMenu_InfoPopup_FirstPeakAvailableToUnlock;
		m_TextInfoDetail.text = ScriptLocalization.MainMenu_InfoPopup_FirstPeakAvailableDescription;
		// The zone's unlock button is the target. The hint then moves by the peak offset; for
		// example, original (0, -100) plus (40, 20) gives (40, -80).
		m_ButtonRealSelector = zoneInfoPanel.GetZoneUnlockButton ();
		// Only this variant offsets the tap hint; the others put it back at its original place.
		m_RectTapHint.anchoredPosition = m_RectTapHintOriginalPos + m_TapHintOffsetForPeak;

	}

	private void DisplayPopupForTryingToUnlockZoneCantAfford(ZoneInfoPanel zoneInfoPanel)
	{
		// Only this variant shows the earn-coins-faster button, and it points the popup's tap at
		// that button instead of at a panel button.
		m_UIGroupEarnCoinsFasterButton.SetActiveState (true);
		zoneInfoPanel.SetActiveState (false);			// NB This is here so we can show an ad button coming up
		m_TextInfoHeading.text =  ScriptLocalization.MainMenu_NotEnoughFunds;
		m_TextInfoDetail.text = ScriptLocalization.MainMenu_InfoPopup_NotEnoughFundsToUnlockPeak;
		m_ButtonRealSelector = m_ButtonEarnCoinsFaster;
		m_RectTapHint.anchoredPosition = m_RectTapHintOriginalPos;
	}

	public void Button_ExecuteLinkedSelectorButton()
	{
		// Fades out over half a second while the linked button's listeners run straight away.
		// onClick.Invoke calls them directly, whatever the button's interactable state. The closed
		// event goes out last.
		SetActiveStateWithFade (false, 0.5f);
	    m_ButtonRealSelector.onClick.Invoke();
		SendEventPopupClosed ();
	}

	/// <summary>
	/// Every handler fills the content first and then calls PopupDisplayed, so the text is in place
	/// before the fade-in starts.
	/// </summary>
	private void HandleEventShowBonusChallengePopup(LevelInfoPanel levelInfoPanel)
	{
	    DisplayPopupForBonusChallengeUnlock(levelInfoPanel);
	    PopupDisplayed();
	}

	private void HandleEventShowEndlessModeInfoPopup(EndlessModeInfoPanel endlessModeInfoPanel)
	{
		DisplayPopupForEndlessModeUnlock (endlessModeInfoPanel);
		PopupDisplayed ();
	}

	private void HandleEventShowPeakAvailablePopup(ZoneInfoPanel zoneInfoPanel)
	{
		DisplayPopupForFirstPeakAvailable (zoneInfoPanel);
		PopupDisplayed ();
	}		

	private void HandleEventTryingToUnlockZoneCantAfford(ZoneInfoPanel zoneInfoPanel)
	{
		DisplayPopupForTryingToUnlockZoneCantAfford (zoneInfoPanel);
		PopupDisplayed ();
	}

	private void PopupDisplayed()
	{
		// The displayed event fires before the 1-second fade-in, and the hint animation restarts
		// each time the popup is shown.
		SendEventPopupDisplayed ();
		SetActiveStateWithFade (true, 1f);
		m_AnimatorTapHint.Play ("UITapHint");
	}

	public void SendEventPopupClosed()
	{
		if (OnPopupClosed != null)
		{
			OnPopupClosed ();
		}
	}		

	public void SendEventPopupDisplayed()
	{
		if (OnPopupDisplayed != null)
		{
			OnPopupDisplayed ();
		}
	}
}
