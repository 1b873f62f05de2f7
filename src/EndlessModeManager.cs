using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

//This script is responsible for keeping track of how high the player is going in endless mode, and loading new scenes.
//Whenever the next scene is one scene away from the player's scene, a new one will get loaded in. It will continue to be
//unloaded and loaded in this fashion.
//Everytime a new scene is loaded, it will check whether there is an EndlessEndMarker present. If there is, it will grab the
//position and move the newly loaded scene by this distance, such that the end marker positions overlap.

public class EndlessModeManager : MonoBehaviour
{
    public delegate void EndlessModeAction(string sceneName);
    public static event EndlessModeAction OnSubSceneLoaded;
    public void SendEventSubSceneLoaded(string sceneName)
    {
        if (OnSubSceneLoaded != null)
        {
            OnSubSceneLoaded(sceneName);
        }
    }

    public delegate void EndlessModeScoreAction(float heightClimbed);
    public static event EndlessModeScoreAction OnFinishedLevelBeatingPreviousBestHeight;
    public void SendEventFinishedLevelOnBeatingPreviousHeight(float heightClimbed)
    {
        if (OnFinishedLevelBeatingPreviousBestHeight != null)
        {
            OnFinishedLevelBeatingPreviousBestHeight(heightClimbed);
        }
    }

    public static event EndlessModeScoreAction OnBeatPreviousHeight;
    public void SendEventBeatPreviousHeight(float heightClimbed)
    {
        if (OnBeatPreviousHeight != null)
        {
            OnBeatPreviousHeight(heightClimbed);
        }
    }

    public delegate void EndlessModeStageAction(int stageNum);
    public static event EndlessModeStageAction OnMovedToNextStage;
    public void SendEventMovedToNextStage(int stageNum)
    {
        if (OnMovedToNextStage != null)
        {
            OnMovedToNextStage(stageNum);
        }
    }
    public static EndlessModeManager instance
    {
        get
        {
            return _instance;
        }
    }

    private OutOfBoundsCheck m_OutOfBoundsCheckVolume;

    public float m_CurrentHeight { get; private set; }
    public float m_MaxHeightReachedThisAttempt { get; private set; }
    private PlayerController m_Player;

    private string m_SceneNext;
    private string m_SceneCurrent;
    private string m_ScenePrevious;

    private Vector3 m_SceneAnchorNext = new Vector3( 0f, 0f, 0f );
    private Vector3 m_SceneAnchorCurrent = new Vector3( 0f, 0f, 0f );
    private Vector3 m_SceneAnchorPrevious = new Vector3( 0f, 0f, 0f );
    private bool m_SpawnedAllPreDefinedStages = false;
    private int m_LevelsPlayedThisStageAfterFinishedAllPredefinedStages = 0;

    private int m_NumSubScenesLoadedThisSession = 0;
    private int m_NumSubScenesPlayedThisSession = 0;
    private int m_NumLevelsSpawnedThisConfig = 0;
    private int m_StageIndexCurrent = 0;
    private int m_StagesPlayed = 0;
    private int m_LevelConfigIndexCurrent = 0;

    private static EndlessModeManager _instance = null;

    [SerializeField]
    private float m_DistUnderPlayerWherebyObjectIsTidiedUp = 15.0f;
    [SerializeField]
    private float m_DistAtWhichAwardedBonusForAttemptingLevel = 100.0f;

    [SerializeField]
    private GameObject m_BottomOfMountain;
    [SerializeField]
    private Transform m_BottomOfMountainAnchor;

    [SerializeField]
    private EndlessLevelSet[] m_EndlessLevelDifficultySets;

    [SerializeField]
    public EndlessStage[] m_EndlessLevelStages;

    private Vector3 m_PlayerStartPos;
    private bool m_StartedClimbingMountainAtLeastOnce = false;
    private bool m_BeatPreviousBestThisAttempt = false;

    void Awake()
    {
        if ( _instance == null )
        {
            _instance = this;
        }
        else if ( _instance != this )
        {
            Destroy( gameObject );
        }

        Util.WarnIfObjectNull( () => m_BottomOfMountain );

        m_Player = FindObjectOfType<PlayerController>();
        Util.WarnIfObjectNull( () => m_Player );
    }
    
    void Start()
    {
        LevelManager.OnStartedClimbingMountain += HandleEventStartedClimbingMountain;
        EndlessEndMarker.OnReachedEnd += HandleEventReachedEndMarker;

        m_OutOfBoundsCheckVolume = FindObjectOfType<OutOfBoundsCheck>();
        Util.WarnIfObjectNull( () => m_OutOfBoundsCheckVolume );

        for( int i = 0; i < m_EndlessLevelDifficultySets.Length; i++ )
        {
            Util.Shuffle( m_EndlessLevelDifficultySets[ i ].m_LevelNames );
        }

        //Set the anchors, ready to be moved around when new scenes are loaded in.
        m_SceneAnchorPrevious = transform.position;
        m_SceneAnchorCurrent = transform.position;
        m_SceneAnchorNext = transform.position;

        m_ScenePrevious = "NoPreviousScene";
        m_SceneCurrent = GetNextUniqueScene();
        m_SceneNext = GetNextUniqueScene();

        m_MaxHeightReachedThisAttempt = 0;

        StartCoroutine( LoadFirstAndSecondScenes( m_SceneCurrent, m_SceneNext ) );
    }

    void OnDestroy()
    {
        LevelManager.OnStartedClimbingMountain -= HandleEventStartedClimbingMountain;
        EndlessEndMarker.OnReachedEnd -= HandleEventReachedEndMarker;
    }

    void Update()
    {
        // Height is measured from where climbing first started and clamped at zero. Before any
        // climb starts, the start position is the zero vector.
        float playerHeight = m_Player.m_RigidBody.position.y - m_PlayerStartPos.y;
        if ( playerHeight < 0 )
        {
            playerHeight = 0;
        }

        if( playerHeight > m_MaxHeightReachedThisAttempt )
        {
            m_MaxHeightReachedThisAttempt = playerHeight;

            if ( !m_BeatPreviousBestThisAttempt )
            {
                // A stored best of 0 means no previous run, so the first run never raises the
                // beat-previous-best event. The event fires at most once per attempt.
                if ( m_MaxHeightReachedThisAttempt > P_GameManager.instance.m_GameData.m_EndlessModeMaxHeightClimbed && 
                    P_GameManager.instance.m_GameData.m_EndlessModeMaxHeightClimbed != 0 )
                {
                    m_BeatPreviousBestThisAttempt = true;
                    SendEventBeatPreviousHeight( P_GameManager.instance.m_GameData.m_EndlessModeMaxHeightClimbed );
                }
            }
        }

        m_CurrentHeight = playerHeight;
    }

    public string GetCurrentSubSceneName()
    {
        return m_SceneCurrent;
    }

    public bool ShouldThisObjectBeTidiedUp( GameObject gameObj )
    {
        if( gameObj.transform.position.y < m_Player.m_RigidBody.position.y - m_DistUnderPlayerWherebyObjectIsTidiedUp )
        {
            return true;
        }
        return false;
    }

    public bool ShouldWeAwardBonusForReachingMinHeight()
    {
        if ( m_MaxHeightReachedThisAttempt > m_DistAtWhichAwardedBonusForAttemptingLevel )
        {
            return true;
        }
        return false;
    }

    public void StoreNewMaxHeightIfBeatBest()
    {
        // Only the in-memory game data is updated here. Listeners such as the leaderboard react to
        // the event.
        if ( m_MaxHeightReachedThisAttempt > P_GameManager.instance.m_GameData.m_EndlessModeMaxHeightClimbed )
        {
            P_GameManager.instance.m_GameData.m_EndlessModeMaxHeightClimbed = m_MaxHeightReachedThisAttempt;

            SendEventFinishedLevelOnBeatingPreviousHeight( m_MaxHeightReachedThisAttempt );
        }
    }


    IEnumerator LoadFirstAndSecondScenes( string firstScene, string secondScene )
    {
        //Not using the parallel version as we only use a small scene, so the 'lag' caused isn't perceptible to the player, it just means we 
        //get some assurance that the scene is completely loaded when we start using it.
        yield return StartCoroutine( LoadAndRepositionScene( m_SceneCurrent ) );
        yield return StartCoroutine( LoadAndRepositionScene( m_SceneNext ) );
    }

    /// <summary>
    /// Maps a count of played sub-scenes to a stage index by summing NumLevelsToSpawn over every
    /// config in order. Example: stage 0 with configs of 2 and 3 levels and stage 1 with 4 gives 5
    /// played = stage 0 and 6 played = stage 1. If the count is past the total, it logs an error
    /// and returns 0.
    /// </summary>
    int GetCurrentStageNumber( int numSubScenesPlayedThisSession )
    {
        bool foundStageNumber = false;
        int sumOfLevelsSpawnedFromStagesSoFar = 0;
        int currentStageNumber = 0;

        //We're looping through the stages, whereby we keep adding the total number of levels spawned by stage so far. 
        //As we keep looping through adding them together, once the sum is at least the passed in numSubScenesPlayedThisSession,
        //we know we're up to that stage, because we iterate through the stages in order.
        //This is because our stages are set up in a subset of levels -> stage -> set of stages,
        for ( int i = 0; i < m_EndlessLevelStages.Length; i++ )
        {
            for ( int j = 0; j < m_EndlessLevelStages[ i ].m_EndlessLevelConfigs.Length; j++ )
            {
                sumOfLevelsSpawnedFromStagesSoFar += m_EndlessLevelStages[ i ].m_EndlessLevelConfigs[ j ].m_NumLevelsToSpawn;
                if ( sumOfLevelsSpawnedFromStagesSoFar >= numSubScenesPlayedThisSession )
                {
                    foundStageNumber = true;
                    currentStageNumber = i;
                    break;
                }
            }
            if( foundStageNumber == true )
            {
                break;
            }
        }

        if ( foundStageNumber == false )
        {
            Debug.LogError( "Could not find stage number that we're up to even though looped through the stage array" );
        }

        return currentStageNumber;
    }

    IEnumerator LoadAndRepositionScene( string sceneName )
    {
        AsyncOperation _async = SceneManager.LoadSceneAsync( sceneName, LoadSceneMode.Additive );

        while ( !_async.isDone )
        {
            yield return null;
        }

        Scene newScene = SceneManager.GetSceneByName( sceneName );
        if ( newScene.IsValid() )
        {
            m_NumSubScenesLoadedThisSession++;
            // The first loaded scene is where the player starts, so it does not count as played.
            // From the second load on, each load counts as one scene played.
            if( m_NumSubScenesLoadedThisSession > 1 )
            {
                m_NumSubScenesPlayedThisSession++;
            }

            bool incrementedStage = false;
            // Once the predefined stages have run out, the last stage repeats. A new stage number
            // is then raised every time that config's NumLevelsToSpawn levels have loaded, as for
            // the predefined stages.
            if ( m_SpawnedAllPreDefinedStages == true )
            {
                m_LevelsPlayedThisStageAfterFinishedAllPredefinedStages++;
                if ( m_LevelsPlayedThisStageAfterFinishedAllPredefinedStages >= 
                    m_EndlessLevelStages[ m_StageIndexCurrent ].m_EndlessLevelConfigs[ m_LevelConfigIndexCurrent ].m_NumLevelsToSpawn )
                {
                    m_LevelsPlayedThisStageAfterFinishedAllPredefinedStages = 0;
                    incrementedStage = true;
                    m_StagesPlayed++;
                }
            }
            else
            {
                int currentStageNumber = GetCurrentStageNumber( m_NumSubScenesPlayedThisSession );
                // Only a higher stage number raises the event, so the same stage is never
                // announced twice.
                if ( currentStageNumber > m_StagesPlayed )
                {
                    m_StagesPlayed = currentStageNumber;
                    incrementedStage = true;
                }
            }

            if ( incrementedStage == true )
            {
                SendEventMovedToNextStage( m_StagesPlayed );
            }
            

            //Once we load the scene, we use the end marker of the previous scene as the anchor to move the scene's contents into position.
            GameObject[] rootObjects = newScene.GetRootGameObjects();

            // The anchors shift down by one slot, previous to current to next, before the new
            // scene is placed. The oldest anchor is kept so the volumes below can move by the same
            // step.
            Vector3 lastSceneAnchorBeforePrevious = m_SceneAnchorPrevious;

            m_SceneAnchorPrevious = m_SceneAnchorCurrent;
            m_SceneAnchorCurrent = m_SceneAnchorNext;
            bool gotNewAnchor = false;

            bool flipLevelOnX = false;
            // The first scene is never mirrored, so the player's start area keeps its authored
            // layout. Each later scene has a one-in-two chance of being mirrored on X.
            if ( m_NumSubScenesLoadedThisSession > 1 )
            {
                int randomNum = Util.Random( 0, 2 );
                if( randomNum == 0 )
                {
                    flipLevelOnX = true;
                }
            }

            for ( int i = 0; i < rootObjects.Length; i++ )
            {
                EndlessEndMarker endMarker = rootObjects[ i ].GetComponentInChildren<EndlessEndMarker>();

                ActionTrigger levelTeleporter = null;
                if ( endMarker != null )
                {
                    levelTeleporter = endMarker.GetComponentInChildren<ActionTrigger>();
                    if ( levelTeleporter != null )
                    {
                        //So that the scene doesn't teleport the player back immediatelyon being moved as the player doesn't exist in this scene
                        levelTeleporter.enabled = false;
                    }
                }

                // Mirroring scales each root object about its own pivot. The end marker is read
                // after this, so the next anchor follows the mirrored layout.
                if( flipLevelOnX == true )
                {
                    rootObjects[ i ].transform.localScale = new Vector3( -rootObjects[ i ].transform.localScale.x, rootObjects[ i ].transform.localScale.y, rootObjects[ i ].transform.localScale.z );
                }

                //Move the root object back up to zero and then up to the new anchor.
                rootObjects[ i ].transform.position = rootObjects[ i ].transform.position + ( m_SceneAnchorCurrent - transform.position );

                if ( endMarker != null )
                {
                    if ( levelTeleporter != null )
                    {
                        levelTeleporter.enabled = true;
                    }
                    // If several root objects hold an end marker, the last one found sets the next
                    // anchor.
                    m_SceneAnchorNext = endMarker.transform.position;
                    gotNewAnchor = true;
                }
            }

            if ( gotNewAnchor == false )
            {
                Debug.LogError( "Couldn't find a new anchor in the scene, so won't be able to position next scene" );
            }

            // The out-of-bounds volume starts trailing only from the third load. It moves by the
            // same step the previous anchor just made, so it stays one scene behind.
            if( m_NumSubScenesLoadedThisSession > 2 )
            {
                m_OutOfBoundsCheckVolume.transform.position += m_SceneAnchorPrevious - lastSceneAnchorBeforePrevious;
            }

            // From the fourth load, the bottom of the mountain is moved so that its anchor sits at
            // the anchor two scenes back.
            if( m_NumSubScenesLoadedThisSession > 3 )
            {
                m_BottomOfMountain.transform.position += lastSceneAnchorBeforePrevious - m_BottomOfMountainAnchor.position;
            }
            
            //Need this to give the scenes enough time to be moved before the tidyup scipts pick them up as artefacts to be tidied.
            yield return new WaitForSeconds( 0.1f );

            SendEventSubSceneLoaded( sceneName );

            Debug.Log( Time.time.ToString( "F2" ) + ": finished loading and repositioning scene: " + sceneName + ", num scenes loaded so far: " + m_NumSubScenesLoadedThisSession );
        }
    }

    IEnumerator ManageSceneSwitch()
    {
        Debug.Log( Time.time.ToString( "F2" ) + ": Unloading scene: " + m_ScenePrevious );
        // The string overload is used so the argument matches the UnloadScene signature. Scene
        // names then rotate only after the old scene has fully unloaded.
        yield return StartCoroutine( "UnloadScene", m_ScenePrevious );

        m_ScenePrevious = m_SceneCurrent;
        m_SceneCurrent = m_SceneNext;
        m_SceneNext = GetNextUniqueScene();

        Debug.Log( Time.time.ToString( "F2" ) + ": About to load scene: " + m_SceneNext );
        // This is not awaited, so reaching another end marker during the load can start a second
        // switch.
        StartCoroutine( LoadAndRepositionScene( m_SceneNext ) );
    }

    IEnumerator UnloadScene( string sceneName )
    {
        // The first switch has no previous scene and uses this placeholder instead.
        if( sceneName != "NoPreviousScene" )
        {
            AsyncOperation _async = SceneManager.UnloadSceneAsync( sceneName );

            while ( !_async.isDone )
            {
                yield return null;
            }
        }        
    }

    void HandleEventReachedEndMarker()
    {
        StartCoroutine( ManageSceneSwitch() );
    }

    /// <summary>
    /// Takes the next name in order from the shuffled set chosen by the current config. When the
    /// set runs out, the index goes back to 0 and the set is reshuffled, so every name is used once
    /// per pass.
    /// </summary>
    string GetNextExactScene()
    {
        int setIndex = m_EndlessLevelStages[ m_StageIndexCurrent ].m_EndlessLevelConfigs[ m_LevelConfigIndexCurrent ].m_SetToSpawnFromIndex;
        int levelIndex = m_EndlessLevelDifficultySets[ setIndex ].m_CurrentLevelIndex;
        string levelName = m_EndlessLevelDifficultySets[ setIndex ].m_LevelNames[ levelIndex ];
        m_EndlessLevelDifficultySets[ setIndex ].m_CurrentLevelIndex++;

        if ( m_EndlessLevelDifficultySets[ setIndex ].m_CurrentLevelIndex >= m_EndlessLevelDifficultySets[ setIndex ].m_LevelNames.Length )
        {
            Debug.Log( "Reached end of levels for this level sets, returning to scene index 0 and reshuffling. " +
                "setToSpawnFromIndex: " + setIndex + ", m_CurrentLevelIndex: " + m_EndlessLevelDifficultySets[ setIndex ].m_CurrentLevelIndex );
            m_EndlessLevelDifficultySets[ setIndex ].m_CurrentLevelIndex = 0;
            Util.Shuffle( m_EndlessLevelDifficultySets[ setIndex ].m_LevelNames );
        }

        return levelName;
    }

    /// <summary>
    /// Avoids repeating a scene that is still loaded, because the same scene loaded twice
    /// additively would clash. It gives up after 10 tries and returns the last draw anyway. The
    /// config and stage counters always advance, even when a draw was skipped.
    /// </summary>
    string GetNextUniqueScene()
    {
        string next = "NoSceneFound";
        int i = 0;
        int failSafe = 10;
        for (; i < failSafe; i++ )
        {
            next = GetNextExactScene();

            //No need to loop in this case if we don't have to.
            if ( next != m_ScenePrevious && next != m_SceneCurrent )
            {
                break;
            }
        }

        if ( i >= failSafe )
        {
            Debug.LogError ( "Did not find a unique scene after " + i + " loops. Using a scene that already exists in the main scene. Game will explode." );
        }

        Debug.Log( "Got new scene: " + next + ", m_StageIndexCurrent: " + m_StageIndexCurrent + 
            ", m_NumLevelsSpawnedThisConfig: " + m_NumLevelsSpawnedThisConfig + ", m_LevelConfigIndexCurrent: " + m_LevelConfigIndexCurrent );
        m_NumLevelsSpawnedThisConfig++;

        int numLevelsToSpawnInThisStage = m_EndlessLevelStages[ m_StageIndexCurrent ].m_EndlessLevelConfigs[ m_LevelConfigIndexCurrent ].m_NumLevelsToSpawn;
        if ( m_NumLevelsSpawnedThisConfig >= numLevelsToSpawnInThisStage )
        {
            m_LevelConfigIndexCurrent++;

            if ( m_LevelConfigIndexCurrent >= m_EndlessLevelStages[ m_StageIndexCurrent ].m_EndlessLevelConfigs.Length )
            {
                    m_StageIndexCurrent++;
                    m_LevelConfigIndexCurrent = 0;

                    // After the last stage, the index stays on the final stage and its configs
                    // cycle from index 0.
                    if ( m_StageIndexCurrent >= m_EndlessLevelStages.Length )
                    {
                        Debug.Log( "No more stages left, re-using the last one to spawn levels from. m_levelConfigIndexCurrent: " + 
                            m_LevelConfigIndexCurrent + ", m_StageIndexCurrent: " + m_StageIndexCurrent );
                        m_SpawnedAllPreDefinedStages = true;
                        m_StageIndexCurrent = m_EndlessLevelStages.Length - 1;
                    }
            }
            m_NumLevelsSpawnedThisConfig = 0;
        }

        return next;
    }

    private void HandleEventStartedClimbingMountain()
    {
        // Only the first climb fixes the start position; later attempts keep measuring from it.
        // The attempt counter still increases on every climb.
        if( m_StartedClimbingMountainAtLeastOnce == false )
        {
            m_PlayerStartPos = m_Player.m_RigidBody.position;
            m_StartedClimbingMountainAtLeastOnce = true;
        }

        P_GameManager.instance.m_GameData.m_NumTimesAttemptedEndlessMountain++;
    }
}
