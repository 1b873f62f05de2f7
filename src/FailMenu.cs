/*
 * Fail screen that opens when LevelManager reports the player killed and closes when a level
 * starts. When it opens, it picks the groups for the current game mode. AllowRecoveryOption then
 * decides between offering an ad-funded resurrection with a countdown and moving straight on. The
 * countdown coroutine, the skip button and the ad result callback all lead back to SetActiveState
 * or Button_SkipCountdown, so the same decision runs each time the menu is switched on. Other
 * screens react through the static events instead of being called directly.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class FailMenu : UIGroup
{
	/// <summary>
	/// Shared signature for the three static events; they carry no data, and listeners just react
	/// to the action.
	/// </summary>
	public delegate void FailMenuAction();
	public static event FailMenuAction OnContinueToEndOfLevelScreen;
	public static event FailMenuAction OnLevelExitFromFailMenu;
	public static event FailMenuAction OnShowExternalLeaderboard;


	/// <summary>
	/// Callback handed to P_AdManager when a resurrection ad is requested; it is assigned in Start,
	/// so Resurrect relies on Start having run.
	/// </summary>
	public P_AdManager.DelOnAdFinished Handler_AdFinished;

	/// <summary>
	/// Found once in Awake by a scene search; its grapple supplies the distance from the top and
	/// the maximum distance climbed, which gate recovery.
	/// </summary>
	private PlayerController									m_PlayerController;

	// Variables to set in inspector
	[SerializeField] private UIGroup							m_UIGroup_Resurrect;
	[SerializeField] private UIGroup							m_UIGroupRecoveryCountdown;
	[SerializeField] private Text								m_TextRecoveryCountdown;
	[SerializeField] private UIGroup							m_UIGroupRecoveryButton;
	[SerializeField] private Text								m_TextAlmostReachedTop;

	// height climbed element
	[SerializeField] private Text								m_Text_HeightClimbed;
	[SerializeField] private Text								m_Text_HeightClimbedBest;

	[SerializeField] private Text								m_TextChallengeFailReason;

	// Different UI elements to show for different game modes
	[SerializeField] private UIGroup							m_UIGroup_EndlessOnly;
	[SerializeField] private UIGroup							m_UIGroup_ChallengeOnly;
	[SerializeField] private UIGroup							m_UIGroup_NormalModeOnly;

	/// <summary>
	/// Each unassigned inspector reference only logs a warning, so a missing one surfaces later as
	/// a null access when the menu opens.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();

		Util.WarnIfObjectNull(() => m_UIGroup_Resurrect);
		Util.WarnIfObjectNull(() => m_UIGroupRecoveryCountdown);
		Util.WarnIfObjectNull(() => m_TextRecoveryCountdown);
		Util.WarnIfObjectNull(() => m_UIGroupRecoveryButton);
		Util.WarnIfObjectNull(() => m_Text_HeightClimbed);
		Util.WarnIfObjectNull(() => m_Text_HeightClimbedBest);
		Util.WarnIfObjectNull(() => m_UIGroup_EndlessOnly);
		Util.WarnIfObjectNull(() => m_UIGroup_ChallengeOnly);
		Util.WarnIfObjectNull(() => m_UIGroup_NormalModeOnly);
		Util.WarnIfObjectNull(() => m_TextChallengeFailReason);
		Util.WarnIfObjectNull(() => m_TextAlmostReachedTop);
		m_PlayerController               = GameObject.FindObjectOfType<PlayerController>();
		Util.WarnIfObjectNull(() => m_PlayerController);
	}
	
	protected override void Start()
	{
		base.Start();
		// These are static events, so OnDestroy removes the handlers to stop a destroyed menu from
		// being called.
		LevelManager.OnPlayerKilled      += HandleEventPlayerKilled;
		LevelManager.OnPlayerStartingLevel += HandleEventPlayerStartingLevel;

		Handler_AdFinished = DelegateAdFinished;

	}
	
	void OnDestroy()
	{
		LevelManager.OnPlayerKilled			-= HandleEventPlayerKilled;
		LevelManager.OnPlayerStartingLevel	-= HandleEventPlayerStartingLevel;
	}
	
	/// <summary>
	/// Switching on and switching off both pass through here; the encouragement text is hidden
	/// every time and only re-enabled below when recovery is offered outside endless mode.
	/// </summary>
	public override void SetActiveState(bool switchOn)
	{
		base.SetActiveState(switchOn);

		m_TextAlmostReachedTop.enabled = false;

		if (switchOn)
		{
			if (LevelManager.instance.m_GameMode == GameMode.Endless)
			{
				m_UIGroup_EndlessOnly.SetActiveState(true);
				m_UIGroup_NormalModeOnly.SetActiveState(false);
				m_UIGroup_ChallengeOnly.SetActiveState(false);
			}
			else
			{
				m_UIGroup_EndlessOnly.SetActiveState(false);
				m_UIGroup_NormalModeOnly.SetActiveState(false);

				// The challenge group is shown only for a failed challenge of type Timed or
				// Injury, with the matching localized reason; type None just logs and leaves the
				// challenge group unchanged.
				if (ChallengeManager.instance.m_FailedChallenge)
				{
					switch (ChallengeManager.instance.m_CurrentChallenge.m_ChallengeType)
					{
					case ChallengeType.None:
						Debug.LogWarning("We failed a challenge but challenge type is none - something weird is going on");
						break;
					case ChallengeType.Timed:
						m_UIGroup_ChallengeOnly.SetActiveState(true);
						m_TextChallengeFailReason.text = I2.Loc.ScriptLocalization.FailMenu_OutOfTime;
						break;
					case ChallengeType.Injury:
						m_UIGroup_ChallengeOnly.SetActiveState(true);
						m_TextChallengeFailReason.text = I2.Loc.ScriptLocalization.FailMenu_TooManyInjuries;
						break;
					}
				}
				else
				{
					m_UIGroup_ChallengeOnly.SetActiveState(false);
				}
			}

			// When recovery is refused, endless mode goes on to the end screen, while other modes
			// show their retry options at once.
			if (AllowRecoveryOption())
			{
				m_UIGroup_Resurrect.SetActiveState(true);

				// For example, with an encouragement threshold of 10 and the grapple 6 from the
				// top, the almost-reached-top text appears.
				if (LevelManager.instance.m_GameMode != GameMode.Endless &&
					m_PlayerController.m_Grapple.m_DistanceFromTop < LevelManager.instance.m_DistanceFromEndUnderWhichShowEncouragementMessage)
				{
					m_TextAlmostReachedTop.enabled = true;
				}

				// Started by name so that the string-based StopCoroutine calls elsewhere can
				// cancel it.
				StartCoroutine("CR_RecoveryCountdown");
			}
			else
			{
				m_UIGroup_Resurrect.SetActiveState(false);

				if (LevelManager.instance.m_GameMode == GameMode.Endless)
				{
					StartCoroutine("CR_ContinueToEndScreenAfterDelay");
				}
				else
				{
					m_UIGroup_NormalModeOnly.SetActiveState(true);

				}
			}
		}
	}

	/// <summary>
	/// Checks run in order and the first one that fails refuses recovery: rewarded ads must be
	/// available; endless mode caps resurrect ads per level, while other modes refuse after a
	/// failed challenge; a recent resurrection ad refuses; finally a run that is both too short and
	/// too brief refuses.
	/// </summary>
	private bool AllowRecoveryOption()
	{
		if (!P_AdManager.instance.AreRewardedAdsAvailable())
		{
			return false;
		}

		if (LevelManager.instance.m_GameMode == GameMode.Endless)
		{
			if (P_AdManager.instance.m_NumResurrectAdsPlayedThisLevel >= P_AdManager.instance.m_NumTimesToAllowResurrectEndlessMode)
			{
				Debug.Log("Not allowing recovery: exceeded number of times we allow ads to be shown in endless mode. m_NumResurrectAdsPlayedThisLevel: " + P_AdManager.instance.m_NumResurrectAdsPlayedThisLevel + ", m_NumTimesToAllowResurrectEndlessMode: " + P_AdManager.instance.m_NumTimesToAllowResurrectEndlessMode);
				return false;
			}
		}
		else
		{
			// If we just failed a challenge then we're are not going to allow to resurrect,
			// as it gets a bit silly when attempting challenges to have ads every failure,
			// more so in challenge mode than endless mode.
			if (ChallengeManager.instance.m_FailedChallenge)
			{
				Debug.Log("Not allowing recovery: failed challenge");
				return false;
			}
		}

		if (P_AdManager.instance.WasLastAnotherResurrectionAdWatchedRecently())
		{
			Debug.Log("Not allowing recovery: another recovery ad was watched too recently");
			return false;
		}

        // The short-run test measures from the last recovery if one was used, otherwise from the
        // level start. It refuses only when distance and time are both below their thresholds; for
        // example, with thresholds of 50 and 60, climbing 30 in 70 seconds still allows recovery.
        if (LevelManager.instance.m_RecoveryUsedLastTimePlayerReset)
        {
            if (m_PlayerController.m_Grapple.m_MaxDistanceClimbedSoFar < P_AdManager.instance.m_DistBeyondWhichShouldShowRecoveryAdFromLastRecover &&
                LevelManager.instance.GetTimeSinceLastRecovery() < P_AdManager.instance.m_GameplayTimeAfterWhichAlwaysGiveRecoveryOption)
            {
                Debug.Log("Not allowing recovery: Time playing level since last recovery: " + LevelManager.instance.GetTimeSinceLastRecovery() + " is less than gameplay time after which always give recover ad: " + P_AdManager.instance.m_GameplayTimeAfterWhichAlwaysGiveRecoveryOption + ", and last reset was a recover, and dist climbed so far: " + m_PlayerController.m_Grapple.m_MaxDistanceClimbedSoFar + " < m_DistBeyondWhichShouldShowRecoveryAdFromLastRecover: " + P_AdManager.instance.m_DistBeyondWhichShouldShowRecoveryAdFromLastRecover);
                return false;
            }
        }
        else
        {
            if (m_PlayerController.m_Grapple.m_MaxDistanceClimbedSoFar < P_AdManager.instance.m_DistBeyondWhichShouldShowRecoveryAdFromStart &&
                LevelManager.instance.GetTimeBeenPlayingLevel() < P_AdManager.instance.m_GameplayTimeAfterWhichAlwaysGiveRecoveryOption)
            {
                Debug.Log("Not allowing recovery: Time playing level from start (or reset): " + LevelManager.instance.GetTimeBeenPlayingLevel() + " is less than gameplay time after which always give recover ad: " + P_AdManager.instance.m_GameplayTimeAfterWhichAlwaysGiveRecoveryOption + ", and" + " dist climbed so far: " + m_PlayerController.m_Grapple.m_MaxDistanceClimbedSoFar + " < m_DistBeyondWhichShouldShowRecoveryAdFromStart: " + P_AdManager.instance.m_DistBeyondWhichShouldShowRecoveryAdFromStart);
                return false;
            }
        }

		return true;
	}
	
	/// <summary>
	/// Hides the menu, waits until the end of the frame, then takes the same path as the skip
	/// button, which in endless mode raises the continue event.
	/// </summary>
	private IEnumerator CR_ContinueToEndScreenAfterDelay()
	{
		SetActiveState(false);
		yield return new WaitForEndOfFrame();
		Button_SkipCountdown();
	}
	
	private IEnumerator CR_RecoveryCountdown()
	{
		Debug.Log("Starting recovery countdown");

		// Counted once per offer, before the countdown starts, not once per tick.
		LevelManager.instance.m_NumRecoveriesOfferedThisLevel++;

		// With a value of 3, the text shows 3, 2, 1, one per wait, and then falls through to the
		// skip path; a value of 0 or less skips immediately.
		int timeLeft = LevelManager.instance.m_SecondsToAllowPressRecoveryButton;
		while (timeLeft > 0)
		{
			m_TextRecoveryCountdown.text = timeLeft.ToString();
			m_UIGroupRecoveryCountdown.SetActiveStateWithScale(true);
			m_UIGroupRecoveryButton.SetActiveStateWithScale(true);
			timeLeft--;
			// Each tick lasts the button's fade time multiplied by the level's time scale.
			yield return new WaitForSeconds(m_UIGroupRecoveryButton.m_FadeTimeScaleTransition * LevelManager.instance.GetTimeScale());
		}
		Button_SkipCountdown();
	}
	
	/// <summary>
	/// Cancels the countdown and hides the menu before the ad plays; the menu comes back only
	/// through DelegateAdFinished.
	/// </summary>
	public void Resurrect()
	{
		StopCoroutine("CR_RecoveryCountdown");
		SetActiveState(false);

		P_AdManager.instance.AttemptToPlayAd(Handler_AdFinished, AdType.Resurrect);
	}

	/// <summary>
	/// Only a fully watched ad restarts the level from the resurrection point. Each listed skip or
	/// failure reopens the menu, which re-runs AllowRecoveryOption and so may offer recovery again
	/// or fall back to the normal options. Any other value does nothing.
	/// </summary>
	public void DelegateAdFinished(AdResult result)
	{
		switch (result)
		{

		case AdResult.Watched:
			LevelManager.instance.ReStartLevelFromResurrection();
			break;

		case AdResult.Skipped:
		case AdResult.FailedAdAlreadyPlaying:
		case AdResult.FailedNoAdsAvailable:
		case AdResult.FailedNoInternet:
		case AdResult.FailedServerResponseFailed:
		case AdResult.FailedPlacementLimitReached:
		case AdResult.FailedUnknownReason:
			SetActiveState(true);
			break;
		}
	}
	
	/// <summary>
	/// Endless mode closes the menu and hands over to the end-of-level screen; other modes stay on
	/// the fail menu and swap the resurrect group for the normal-mode options.
	/// </summary>
	public void Button_SkipCountdown()
	{
		if (LevelManager.instance.m_GameMode == GameMode.Endless)
		{
			StopCoroutine("CR_RecoveryCountdown");
			SetActiveState(false);			
			SendEventContinueToEndOfLevelScreen();
		}
		else
		{
			StopCoroutine("CR_RecoveryCountdown");
			m_UIGroup_Resurrect.SetActiveState(false);
			m_UIGroup_NormalModeOnly.SetActiveState(true);
		}
	}
	
	/// <summary>
	/// Pauses the level before fading out and raising the exit event.
	/// </summary>
	public void Button_ReturnToMenu()
	{
		LevelManager.instance.SetPauseState(true);
		
		DeactivateAfterPressingButton();
		
		SendEventLevelExited();
	}

	public void Button_ShowExternalLeaderboard()
	{
		SendEventShowExternalLeaderboard();
	}

	/// <summary>
	/// Stops the countdown before fading, so it cannot reach the skip path during the restart.
	/// </summary>
	public void Button_RestartLevel()
	{
		StopCoroutine("CR_RecoveryCountdown");
				
		DeactivateAfterPressingButton();
		
		LevelManager.instance.ReStartLevel();
	}
	
	private void DeactivateAfterPressingButton()
	{
		// Fades out over one second.
		SetActiveStateWithFade(false, 1.0f);
	}
	
	/// <summary>
	/// The menu is opened before the endless height texts are filled in; the best height comes from
	/// saved game data.
	/// </summary>
	private void HandleEventPlayerKilled(CauseOfDeath causeOfDeath)
	{
		SetActiveState(true);
		
		// Set text field values
		if (LevelManager.instance.m_GameMode == GameMode.Endless)
		{
			// "F0" rounds to whole metres, so 123.6 becomes "124m".
			m_Text_HeightClimbed.text       = EndlessModeManager.instance.m_MaxHeightReachedThisAttempt.ToString("F0") + "m";
			m_Text_HeightClimbedBest.text   = P_GameManager.instance.m_GameData.m_EndlessModeMaxHeightClimbed.ToString("F0") + "m";
		}
	}
	
	private void HandleEventPlayerStartingLevel()
	{
		SetActiveState(false);
	}
	
	/// <summary>
	/// Each Send method null-checks its event, so raising one with no listeners does nothing.
	/// </summary>
	public void SendEventContinueToEndOfLevelScreen()
	{
		if (OnContinueToEndOfLevelScreen != null)
		{
			OnContinueToEndOfLevelScreen();
		}
	}

	public void SendEventLevelExited()
	{
		if (OnLevelExitFromFailMenu != null)
		{
			OnLevelExitFromFailMenu();
		}
	}

	public void SendEventShowExternalLeaderboard()
	{
		if (OnShowExternalLeaderboard != null)
		{
			OnShowExternalLeaderboard();
		}
	}
}
