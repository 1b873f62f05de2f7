/*
 * Reads the JSON save in Awake, or builds fresh data with one LevelData per configured level name.
 * It writes the data back when a level's end marker is reached or when an endless run goes on to
 * the end screen. Both of those paths, and the fail menu's exit, return to the menu scene through
 * LoadNewScene. It also carries flags across that load for the menu to show, and raises
 * OnGameDataInitialised a frame after Start.
 */
using System.Collections;
using System.IO;
using System.Text.Json;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The game's start: one instance kept across scene loads. It holds the saved game data and moves
/// between scenes.
/// </summary>
public class P_GameManager : MonoBehaviour
{
	public delegate void GameManagerAction();
	public static event GameManagerAction OnGameDataInitialised;

	public static P_GameManager instance
	{
		get
		{
			return _instance;
		}
	}

	private static P_GameManager _instance = null;

	public GameData m_GameData { get; private set; }

	public bool m_HighFrameRateMode = true;
	public int m_FrameRateHighMode = 60;
	public int m_FrameRateLowMode = 30;

	[HideInInspector]
	public Vector2 m_LastPlaceConnectedGrappleTo;

	public bool m_IsFirstSceneWeLoaded { get; private set; }

	// Kept in memory only, until the map has shown them: the level whose top just unlocked the
	// endless mountain, and the results of the endless run that just ended.
	[HideInInspector]
	public LevelData m_LevelDataThatJustUnlockedEndlessMountain;
	[HideInInspector]
	public bool m_JustEndedEndlessRun;
	[HideInInspector]
	public float m_EndlessPreviousMaxHeightClimbed;
	[HideInInspector]
	public bool m_EndlessRunBeatPreviousMaxHeight;

	[SerializeField] private string[] m_LevelNames;
	[SerializeField] private string m_MenuSceneName = "MainMenu";
	[SerializeField] private string m_SaveFileName = "GameData.json";

	private float m_TimeLoadedLastGameLevel;

	/// <summary>
	/// Fields are included because GameData and its parts expose public fields, which
	/// System.Text.Json skips by default.
	/// </summary>
	private static readonly JsonSerializerOptions m_JsonOptions = new JsonSerializerOptions { IncludeFields = true };

	void Awake()
	{
		if (_instance != null && _instance != this)
		{
			Destroy(gameObject);
			return;
		}

		_instance = this;
		DontDestroyOnLoad(gameObject);

		m_IsFirstSceneWeLoaded = true;
		m_TimeLoadedLastGameLevel = Time.time;

		// Loaded here so that the data is there for every other object's Awake.
		LoadAllDataFromFile();
	}

	void Start()
	{
		FailMenu.OnLevelExitFromFailMenu += HandleEventLevelExitFromFailMenu;
		FailMenu.OnContinueToEndOfLevelScreen += HandleEventContinueToEndOfLevelScreen;
		LevelEnd.OnReachingEndMarker += HandleEventReachedEndMarker;

		StartCoroutine(CR_SendEventGameDataInitialisedAfterStart());
	}

	void OnDestroy()
	{
		FailMenu.OnLevelExitFromFailMenu -= HandleEventLevelExitFromFailMenu;
		FailMenu.OnContinueToEndOfLevelScreen -= HandleEventContinueToEndOfLevelScreen;
		LevelEnd.OnReachingEndMarker -= HandleEventReachedEndMarker;
	}

	private IEnumerator CR_SendEventGameDataInitialisedAfterStart()
	{
		// One frame later, so that every object has run Start and subscribed.
		yield return new WaitForEndOfFrame();
		SendEventGameDataInitialised();
	}

	private string GetSaveFilePath()
	{
		return Path.Combine(Application.persistentDataPath, m_SaveFileName);
	}

	private void LoadAllDataFromFile()
	{
		string path = GetSaveFilePath();
		if (File.Exists(path))
		{
			// An existing file replaces all data with what it holds, so level names missing from
			// the file get no entry on this path.
			m_GameData = JsonSerializer.Deserialize<GameData>(File.ReadAllText(path), m_JsonOptions);
			Debug.Log("Loaded game data from " + path);
		}
		else
		{
			m_GameData = new GameData();
			foreach (string levelName in m_LevelNames)
			{
				LevelData levelData = new LevelData();
				levelData.m_LevelName = levelName;
				// Sizes each pickup array from P_EconomyManager.instance, so that instance must
				// already be set when this Awake runs.
				levelData.m_PickupsCollected = new bool[P_EconomyManager.instance.m_NumPickupsInEachLevelTotal];
				m_GameData.m_LevelDataDict[levelName] = levelData;
			}
			Debug.Log("No save file at " + path + ", starting new game data");
		}
	}

	public void SaveAllDataToFile()
	{
		// Creates the folder if it is missing, then overwrites the whole file with the current
		// data.
		Directory.CreateDirectory(Application.persistentDataPath);
		File.WriteAllText(GetSaveFilePath(), JsonSerializer.Serialize(m_GameData, m_JsonOptions));
	}

	public float GetTimeScale()
	{
		return Time.timeScale;
	}

	public float GetTimeSinceLoadedLastGameLevel()
	{
		return Time.time - m_TimeLoadedLastGameLevel;
	}

	public void LoadNewScene(string sceneName, bool isFirstSceneWeLoaded)
	{
		// Time scale is reset first, so a slowed or paused scene does not pass its scale on to the
		// next one.
		Time.timeScale = 1.0f;

		m_IsFirstSceneWeLoaded = isFirstSceneWeLoaded;
		// Restarts the clock read by GetTimeSinceLoadedLastGameLevel.
		m_TimeLoadedLastGameLevel = Time.time;

		SceneManager.LoadScene(sceneName);
	}

	private void HandleEventLevelExitFromFailMenu()
	{
		LoadNewScene(m_MenuSceneName, false);
	}

	private void HandleEventContinueToEndOfLevelScreen()
	{
		// Only endless runs are handled here; in normal mode this class does nothing on this
		// event.
		if (LevelManager.instance.m_GameMode == GameMode.Endless)
		{
			m_JustEndedEndlessRun = true;
			// The old best is read before StoreNewMaxHeightIfBeatBest may raise it, so the check
			// after it shows whether it rose. An old best of 120 and a run of 150 store 150 and
			// set the flag true.
			m_EndlessPreviousMaxHeightClimbed = m_GameData.m_EndlessModeMaxHeightClimbed;
			EndlessModeManager.instance.StoreNewMaxHeightIfBeatBest();
			m_EndlessRunBeatPreviousMaxHeight = m_GameData.m_EndlessModeMaxHeightClimbed > m_EndlessPreviousMaxHeightClimbed;
			SaveAllDataToFile();
			LoadNewScene(m_MenuSceneName, false);
		}
	}

	private void HandleEventReachedEndMarker()
	{
		// The top of the last level in the list unlocks the endless mountain.
		string levelName = Util.GetCurrentSceneNameKey();
		// Compared with the last entry of m_LevelNames, which must hold at least one name. The
		// unlock happens once, because the flag stays set in the saved data.
		if (levelName == m_LevelNames[m_LevelNames.Length - 1] && !m_GameData.m_EndlessMountainUnlocked)
		{
			m_GameData.m_EndlessMountainUnlocked = true;
			m_LevelDataThatJustUnlockedEndlessMountain = m_GameData.m_LevelDataDict[levelName];
		}

		SaveAllDataToFile();
		LoadNewScene(m_MenuSceneName, false);
	}

	public void SendEventGameDataInitialised()
	{
		if (OnGameDataInitialised != null)
		{
			OnGameDataInitialised();
		}
	}
}
