/*
 * Watches the active challenge each frame during normal play and, when its limit is passed, raises
 * OnChallengeFailed with the grapple's furthest climb so far. The challenge is read from the saved
 * level data when LevelManager announces a level start, and that start also clears the failed
 * flag. Between a failure and the next start no further checks run, so the event fires once per
 * attempt.
 */
using UnityEngine;

/// <summary>
/// Runs the level's current challenge: a timed challenge fails when the play time passes its
/// limit, an injury challenge when the injury count does.
/// </summary>
public class ChallengeManager : MonoBehaviour
{
	public delegate void ChallengeAction(float maxDistClimbed);
	public static event ChallengeAction OnChallengeFailed;

	public static ChallengeManager instance
	{
		get
		{
			return _instance;
		}
	}

	private static ChallengeManager _instance = null;

	public bool m_FailedChallenge { get; private set; }
	public Challenge m_CurrentChallenge { get; private set; }

	private PlayerController m_Player;

	void Awake()
	{
		if (_instance == null)
		{
			_instance = this;
		}
		else if (_instance != this)
		{
			Destroy(gameObject);
		}

		// Until a level start replaces it, this default Challenge has type None, the enum's zero
		// value, which no case in Update checks, so it can never fail.
		m_CurrentChallenge = new Challenge();
		m_Player = FindObjectOfType<PlayerController>();
		Util.WarnIfObjectNull(() => m_Player);
	}

	void Start()
	{
		LevelManager.OnPlayerStartingLevel += HandleEventPlayerStartingLevel;
	}

	void OnDestroy()
	{
		LevelManager.OnPlayerStartingLevel -= HandleEventPlayerStartingLevel;
	}

	void Update()
	{
		if (m_FailedChallenge || LevelManager.instance.m_GameState != GameState.Normal)
		{
			return;
		}

		bool failed = false;
		switch (m_CurrentChallenge.m_ChallengeType)
		{
			case ChallengeType.Timed:
			{
				// Strictly greater: with a limit of 60, a play time of exactly 60 seconds still
				// passes and 60.01 fails.
				failed = LevelManager.instance.GetTimeBeenPlayingLevel() > m_CurrentChallenge.m_Limit;
			} break;

			case ChallengeType.Injury:
			{
				// With a limit of 3, the third impact still passes and the fourth fails.
				failed = LevelManager.instance.m_PlayerNumCollisionImpacts > m_CurrentChallenge.m_Limit;
			} break;
		}

		if (failed)
		{
			m_FailedChallenge = true;
			SendEventChallengeFailed(m_Player.m_Grapple.m_MaxDistanceClimbedSoFar);
		}
	}

	private void HandleEventPlayerStartingLevel()
	{
		LevelData levelData;
		// When the scene's key has no entry, the previous challenge stays in place and only the
		// failed flag is cleared.
		if (P_GameManager.instance.m_GameData.m_LevelDataDict.TryGetValue(Util.GetCurrentSceneNameKey(), out levelData))
		{
			m_CurrentChallenge = levelData.m_CurrentChallenge;
		}

		m_FailedChallenge = false;
	}

	public void SendEventChallengeFailed(float maxDistClimbed)
	{
		if (OnChallengeFailed != null)
		{
			OnChallengeFailed(maxDistClimbed);
		}
	}
}
