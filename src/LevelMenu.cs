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

	void Awake()
	{
		Util.WarnIfObjectNull(() => m_EndlessModeInfoPanel);
		Util.WarnIfObjectNull(() => m_UIGroupLevelLauncher);
		Util.WarnIfObjectNull(() => m_CreditsDisplay);
	}

	void Start()
	{
		EndlessModeInfoPanel.OnLoadLevelRequest += HandleEventLoadLevelRequest;
		EndlessModeInfoPanel.OnDisplayLevelLauncher += HandleEventDisplayLevelLauncher;

		m_CreditsDisplay.Initialise(P_GameManager.instance.m_GameData.m_NumCredits);
		m_EndlessModeInfoPanel.UpdateState(false);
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
