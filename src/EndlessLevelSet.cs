using System;

/// <summary>
/// The sub-scenes of one difficulty, taken in shuffled order.
/// </summary>
[Serializable]
public class EndlessLevelSet
{
	public string[] m_LevelNames;
	public int m_CurrentLevelIndex;
}

/// <summary>
/// A stage of the endless mountain: its configs run in order.
/// </summary>
[Serializable]
public class EndlessStage
{
	public EndlessLevelConfig[] m_EndlessLevelConfigs;
}

/// <summary>
/// How many sub-scenes to spawn, and from which level set.
/// </summary>
[Serializable]
public class EndlessLevelConfig
{
	public int m_NumLevelsToSpawn;
	public int m_SetToSpawnFromIndex;
}
