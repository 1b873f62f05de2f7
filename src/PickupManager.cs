/*
 * Tracks the pickups in the current level. Start gathers every Pickup in the scene and subscribes
 * to three events. On a normal level start, it restores each pickup's collected state from saved
 * level data and counts the collected ones. Each later collection adds to that count, marks the
 * pickup's index in the save data and writes it to file. Outside Endless mode, reaching the
 * per-level total raises AllPickupsCollected. A resurrection sets a flag so the next level start
 * keeps the current count instead of resetting it.
 */
using UnityEngine;

public class PickupManager : MonoBehaviour
{
    public delegate void PickupManagerAction ();
    public static event PickupManagerAction AllPickupsCollected;

    public static PickupManager instance
    {
        get
        {
            return _instance;
        }
    }           

    public int m_NumLevelPickupsCollectedEver { get; private set;}
    public Pickup[] m_LevelPickups { get; private set; }
    
    /// <summary>
    /// One pickup in each block of this many calls to ShouldNextPickupBeActive is active; values
    /// below 1 are raised to 1 in Awake.
    /// </summary>
    [SerializeField] int m_EndlessModePickupActiveStateChance = 3;

    static PickupManager _instance = null;
    bool m_LastResetPlayerWasResurrected;
    bool[] m_RandomPickupActiveState;
    int m_CurrentPickupActiveChanceIndex;

    void Awake ()
    {
        if (_instance == null)
        {
            _instance = this;  
        }
        else if(_instance != this)
        {               
            Destroy(gameObject);
        }

        if (m_EndlessModePickupActiveStateChance < 1)
        {
            Debug.LogError("Cannot have pickup active state chance less than 1. Setting to 1.");
            m_EndlessModePickupActiveStateChance = 1;
        }
        // Exactly one slot is true, so a value of 3 shuffles into one of [T,F,F], [F,T,F] or
        // [F,F,T].
        m_RandomPickupActiveState = new bool[m_EndlessModePickupActiveStateChance];
        m_RandomPickupActiveState[0] = true;    // At least one must be true.
        Util.Shuffle(m_RandomPickupActiveState);
    }

    void Start ()
    {
        // Each pickup's position in this array becomes its saved index, so the order must line up
        // with m_PickupsCollected in the save data.
        m_LevelPickups = FindObjectsOfType<Pickup>();

        if (m_LevelPickups == null)
        {
            Debug.LogWarning("Current level has no pickup objects, yet each level should contain " + 
                P_EconomyManager.instance.m_NumPickupsInEachLevelTotal);
        }
        else if (LevelManager.instance.m_GameMode != GameMode.Endless && 
            m_LevelPickups.Length != P_EconomyManager.instance.m_NumPickupsInEachLevelTotal)
        {
            Debug.LogWarning("Current level has " + m_LevelPickups.Length + " pickups, yet each level should contain " +
            P_EconomyManager.instance.m_NumPickupsInEachLevelTotal);
        }
       
        // Paired with the removals in OnDestroy, so a destroyed manager stops receiving these
        // events.
        Pickup.PickupCollected += HandleEventPickupCollected;
        LevelManager.OnResurrectSequenceStarting += HandleEventResurrectSequenceStarting;
        LevelManager.OnPlayerStartingLevel += HandleEventPlayerStartingLevel;
    }

    void OnDestroy ()
    {
        Pickup.PickupCollected -= HandleEventPickupCollected;
        LevelManager.OnResurrectSequenceStarting -= HandleEventResurrectSequenceStarting;
        LevelManager.OnPlayerStartingLevel -= HandleEventPlayerStartingLevel;
    }

    void HandleEventPickupCollected(Pickup pickupCollected)
    {
        // Counted in every mode, but Endless mode returns before the completion check and the
        // save.
        m_NumLevelPickupsCollectedEver++;

        if (LevelManager.instance.m_GameMode == GameMode.Endless)
            return;

        // Equality fires the event once, on the collection that reaches the total, not on any
        // later ones.
        if (m_NumLevelPickupsCollectedEver == P_EconomyManager.instance.m_NumPickupsInEachLevelTotal)
        {
            SendEventAllPickupsCollected();
        }

        if (m_NumLevelPickupsCollectedEver > P_EconomyManager.instance.m_NumPickupsInEachLevelTotal)
        {
            Debug.LogError("m_NumPickupsCollected: " + m_NumLevelPickupsCollectedEver + 
                " is greater than num pickups in the level total : " + P_EconomyManager.instance.m_NumPickupsInEachLevelTotal);
        }    

        // Kept at the index this manager gave the pickup, and saved, so a restart or a later visit
        // shows it collected.
        P_GameManager.instance.m_GameData.m_LevelDataDict[Util.GetCurrentSceneNameKey()].m_PickupsCollected[pickupCollected.m_PickupIndex] = true;
        P_GameManager.instance.SaveAllDataToFile();
    }       

    void HandleEventResurrectSequenceStarting()
    {
        m_LastResetPlayerWasResurrected = true;
    }

    void HandleEventPlayerStartingLevel ()
    {
        // A resurrection continues the same run, so the flag is cleared and the count and pickup
        // states are left as they are.
        if (m_LastResetPlayerWasResurrected)
        {
            m_LastResetPlayerWasResurrected = false;
            return;
        }

        // Reset here and then recounted from the save. For example, with 2 of 5 already saved,
        // AllPickupsCollected fires after 3 more collections.
        m_NumLevelPickupsCollectedEver = 0;
       
        if (LevelManager.instance.m_GameMode == GameMode.Endless)
            return;

        string sceneNameKey = Util.GetCurrentSceneNameKey();
        LevelData levelData;
        bool sceneExists = P_GameManager.instance.m_GameData.m_LevelDataDict.TryGetValue(sceneNameKey, out levelData);
        if (sceneExists)
        {
            // Assumes the saved m_PickupsCollected has at least as many entries as the scene has
            // pickups.
            for (int i = 0; i < m_LevelPickups.Length; ++i)
            {
                if (levelData.m_PickupsCollected[i])
                {                  
                    m_LevelPickups[i].Initialise(i, PickupState.Collected);
                    m_NumLevelPickupsCollectedEver++;
                }
                else
                {
                    m_LevelPickups[i].Initialise(i, PickupState.NotCollected);
                }
            }
        }
        else
        {
            Debug.LogWarning("Cannot setup pickup data as level " + sceneNameKey +
            " doesn't exist in the level list. Not in editor so this is very bad!!");
        }
    }
    public bool ShouldNextPickupBeActive()
    {
        bool nextPickupShouldBeActive = false;

        // The current slot is read before the index advances. When the index passes the end, it
        // wraps to 0 and the array is reshuffled, so [F,T,F] yields false, true, false, and a new
        // order follows.
        if (m_RandomPickupActiveState[m_CurrentPickupActiveChanceIndex])
        {
            nextPickupShouldBeActive = true;
        }

        m_CurrentPickupActiveChanceIndex++;
        if (m_CurrentPickupActiveChanceIndex >= m_RandomPickupActiveState.Length)
        {
            m_CurrentPickupActiveChanceIndex = 0;
            Util.Shuffle(m_RandomPickupActiveState);
        }

        return nextPickupShouldBeActive;
    }

    public void SendEventAllPickupsCollected()
    {
        // The null check skips the call when nothing has subscribed.
        if (AllPickupsCollected != null)
        {
            AllPickupsCollected();
        }
    }
}
