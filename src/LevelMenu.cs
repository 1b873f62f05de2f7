/*
 * Drives the map menu. On Start it wires the endless panel's load and launcher requests, shows the
 * saved credits and sets the endless panel's state, then a frame later plays the one-off map
 * popups and animations. Button loads and panel loads both go through LoadNewScene. The game
 * manager keeps two in-memory flags, the just-unlocked level and the just-ended endless run, which
 * are read here and cleared so each shows once.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// The menu's controller.
/// </summary>
public class LevelMenu : MonoBehaviour
{
	public delegate void LevelMenuLevelInfoAction(LevelInfoPanel levelInfoPanel);
	public static event LevelMenuLevelInfoAction OnShowBonusChallengeInfoPopup;

	public delegate void LevelMenuEndlessAction(EndlessModeInfoPanel endlessModeInfoPanel);
	public static event LevelMenuEndlessAction OnShowEndlessModeInfoPopup;

	public delegate void LevelMenuZoneAction(ZoneInfoPanel zoneInfoPanel);
	public static event LevelMenuZoneAction OnShowFirstPeakAvailableInfoPopup;

	public delegate void LevelMenuAction();
	public static event LevelMenuAction OnShowLeaderboard;

	[SerializeField] private EndlessModeInfoPanel m_EndlessModeInfoPanel;
	[SerializeField] private UIGroup m_UIGroupLevelLauncher;
	[SerializeField] private CreditsDisplay m_CreditsDisplay;
	[SerializeField] private ZoneInfoPanel m_ZoneInfoPanelFirstPeak;

	void Awake()
	{
		Util.WarnIfObjectNull(() => m_EndlessModeInfoPanel);
		Util.WarnIfObjectNull(() => m_UIGroupLevelLauncher);
		Util.WarnIfObjectNull(() => m_CreditsDisplay);
		Util.WarnIfObjectNull(() => m_ZoneInfoPanelFirstPeak);
	}

	void Start()
	{
		// Removed again in OnDestroy, so the static events keep no handler of a destroyed menu.
		EndlessModeInfoPanel.OnLoadLevelRequest += HandleEventLoadLevelRequest;
		EndlessModeInfoPanel.OnDisplayLevelLauncher += HandleEventDisplayLevelLauncher;

		m_CreditsDisplay.Initialise(P_GameManager.instance.m_GameData.m_NumCredits);
		// A mountain just unlocked fades in, as part of its reveal.
		m_EndlessModeInfoPanel.UpdateState(P_GameManager.instance.m_LevelDataThatJustUnlockedEndlessMountain != null);

		StartCoroutine(CR_ShowMapEventsAfterStart());
	}

	private IEnumerator CR_ShowMapEventsAfterStart()
	{
		// One frame later, so that every object on the map has run Start and the popup has subscribed.
		yield return new WaitForEndOfFrame();

		P_GameManager gameManager = P_GameManager.instance;
		GameData gameData = gameManager.m_GameData;
		// Shown only before any zone is unlocked and once credits reach the peak's cost. With a
		// cost of 100, 100 credits is enough and 99 is not.
		if (gameData.m_UnlockedZones.Count == 0 && gameData.m_NumCredits >= m_ZoneInfoPanelFirstPeak.GetZoneUnlockCost())
		{
			SendEventShowFirstPeakAvailableInfoPopup(m_ZoneInfoPanelFirstPeak);
		}

		if (gameManager.m_LevelDataThatJustUnlockedEndlessMountain != null)
		{
			m_EndlessModeInfoPanel.Handler_PlayRevealAnimation(gameManager.m_LevelDataThatJustUnlockedEndlessMountain);
			SendEventShowEndlessModeInfoPopup(m_EndlessModeInfoPanel);
			// Cleared after use, so the reveal and its popup play only on the first map visit
			// after the unlock.
			gameManager.m_LevelDataThatJustUnlockedEndlessMountain = null;
		}

		// A best of 0 is the panel's rule for never climbed, so a first best completes the mountain.
		if (gameManager.m_JustEndedEndlessRun && gameData.m_EndlessModeMaxHeightClimbed > 0)
		{
			float previousHeight = gameManager.m_EndlessPreviousMaxHeightClimbed;
			bool beatPreviousScore = gameManager.m_EndlessRunBeatPreviousMaxHeight;
			// For example, a previous best of 0 now beaten gives (true, true, 0), while a best of
			// 40 that is beaten gives (false, true, 40).
			m_EndlessModeInfoPanel.PlayCompletedAnim(previousHeight == 0 && beatPreviousScore, beatPreviousScore, previousHeight);
		}
		// Reset whether or not the animation played, so later visits to the map show nothing.
		gameManager.m_JustEndedEndlessRun = false;
	}

	void OnDestroy()
	{
		EndlessModeInfoPanel.OnLoadLevelRequest -= HandleEventLoadLevelRequest;
		EndlessModeInfoPanel.OnDisplayLevelLauncher -= HandleEventDisplayLevelLauncher;
	}

	public void Button_ShowLeaderboard()
	{
		SendEventShowLeaderboard();
	}

	public void Button_LoadLevel(string levelName)
	{
		// Goes through the same handler as the endless panel's request, always with
		// isFirstSceneWeLoaded false.
		HandleEventLoadLevelRequest(levelName);
	}

	private void HandleEventLoadLevelRequest(string levelName)
	{
		P_GameManager.instance.LoadNewScene(levelName, false);
	}

	private void HandleEventDisplayLevelLauncher()
	{
		m_UIGroupLevelLauncher.SetActiveState(true);
	}

	public void SendEventShowBonusChallengeInfoPopup(LevelInfoPanel levelInfoPanel)
	{
		if (OnShowBonusChallengeInfoPopup != null)
		{
			OnShowBonusChallengeInfoPopup(levelInfoPanel);
		}
	}

	public void SendEventShowEndlessModeInfoPopup(EndlessModeInfoPanel endlessModeInfoPanel)
	{
		if (OnShowEndlessModeInfoPopup != null)
		{
			OnShowEndlessModeInfoPopup(endlessModeInfoPanel);
		}
	}

	public void SendEventShowFirstPeakAvailableInfoPopup(ZoneInfoPanel zoneInfoPanel)
	{
		if (OnShowFirstPeakAvailableInfoPopup != null)
		{
			OnShowFirstPeakAvailableInfoPopup(zoneInfoPanel);
		}
	}

	public void SendEventShowLeaderboard()
	{
		if (OnShowLeaderboard != null)
		{
			OnShowLeaderboard();
		}
	}
}
