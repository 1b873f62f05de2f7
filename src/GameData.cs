using System;
using System.Collections.Generic;

/// <summary>
/// Everything the game saves; P_GameManager writes it to and reads it from the save file.
/// </summary>
[Serializable]
public class GameData
{
	public int m_NumCredits;
	public bool m_EndlessMountainUnlocked;
	public float m_EndlessModeMaxHeightClimbed;
	public int m_NumTimesAttemptedEndlessMountain;
	public string m_LastPlayedLevelName;
	public List<int> m_UnlockedZones = new List<int>();
	public Dictionary<string, LevelData> m_LevelDataDict = new Dictionary<string, LevelData>();
}

[Serializable]
public class LevelData
{
	public string m_LevelName;
	public bool[] m_PickupsCollected;
	public Challenge m_CurrentChallenge = new Challenge();
}

[Serializable]
public class Challenge
{
	public ChallengeType m_ChallengeType;
	public int m_Difficulty;
	/// <summary>
	/// Seconds for a timed challenge, injuries for an injury challenge.
	/// </summary>
	public float m_Limit;
}
