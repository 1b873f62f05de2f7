/*
 * Connects the game to the Google Play Games social platform. It activates the platform in Awake,
 * logs the user in once game data is initialised, and opens the platform's leaderboard UI when a
 * menu asks. When an endless run finishes above the stored best height, it reports that height as
 * a whole-number score and then logs the leaderboard scores and friend list. Each platform call is
 * asynchronous, and its callback only logs success or failure.
 */
using UnityEngine;    
using UnityEngine.SocialPlatforms;    
using UnityEngine.SocialPlatforms.GameCenter;
using GooglePlayGames;
using ArabicSupport;

public class LeaderboardManager : MonoBehaviour
{
    public static LeaderboardManager instance
    {
        get
        {
            return _instance;
        }
    }

    [SerializeField]
    private string m_LeaderBoardIdIOS = "EndlessHeightClimbed";
    [SerializeField]
    private string m_LeaderBoardIdAndroid = "YOUR_ANDROID_LEADERBOARD_ID";
    private string m_LeaderBoardId;

    private IScore[] m_Scores;
    private static LeaderboardManager _instance = null;

    /// <summary>
    /// The first instance becomes the static instance, and any later instance destroys its
    /// GameObject.
    /// </summary>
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

        // The Android id is the one every score report and score load uses. Activating Play Games
        // routes the Social calls below to that platform.
        m_LeaderBoardId = m_LeaderBoardIdAndroid;
        Debug.Log( "SOCIAL: Running on android, so initialising google play games platform..." );
        GooglePlayGames.PlayGamesPlatform.Activate();
    }

    void Start()
    {
        // These are static events, so the handlers stay registered until OnDestroy removes them.
        P_GameManager.OnGameDataInitialised += HandleEventGameDataInitialised;
        LevelMenu.OnShowLeaderboard += HandleEventShowLeaderboard;
        FailMenu.OnShowExternalLeaderboard += HandleEventShowLeaderboard;
        EndlessModeManager.OnFinishedLevelBeatingPreviousBestHeight += HandleEventBeatPreviousBestHeight;
    }

    void OnDestroy()
    {
        P_GameManager.OnGameDataInitialised -= HandleEventGameDataInitialised;
        LevelMenu.OnShowLeaderboard -= HandleEventShowLeaderboard;
        FailMenu.OnShowExternalLeaderboard -= HandleEventShowLeaderboard;
        EndlessModeManager.OnFinishedLevelBeatingPreviousBestHeight -= HandleEventBeatPreviousBestHeight;
    }

    /// <summary>
    /// Does nothing but log a warning when no user is signed in, so a menu button fails quietly
    /// offline.
    /// </summary>
    private void ShowExternalLeaderboard()
    {
        if ( Social.localUser.authenticated )
        {
            Debug.Log( "SOCIAL: Showing leaderboard UI" );
            Social.ShowLeaderboardUI();
        }
        else
        {
            Debug.LogWarning( "SOCIAL: Local user not authenticated. Cannot populate leaderboard. Username: " + Social.localUser.userName );
        }
    }

    private void Login()
    {
        Debug.Log( "SOCIAL: Logging into social platform. Yipeedoodah!" );

        // Authentication is started only when the user is not already signed in, so repeated
        // game-data initialisation does not prompt again.
        if ( Social.localUser.authenticated == false )
        {
            Debug.Log( "SOCIAL: User not yet authenticated. Authenticating..." );

            Social.localUser.Authenticate( ( bool success ) =>
            {
                if ( success )
                {
                    Debug.Log( "SOCIAL: Successfull authenticated as: " + name );
                }
                else
                {
                    Debug.LogWarning( "SOCIAL: Authentication failed! " + 
                        "Name: " + Social.localUser.userName + 
                        ", state: " + Social.localUser.state + 
                        ", authenticated: " + Social.localUser.authenticated + 
                        ", id: " + Social.localUser.id );
                }
            } );
        }
        else
        {
            Debug.Log( "SOCIAL: User already authenticated as: " + Social.localUser.userName );
        }
    }

    private void ReportNewScore( float newScore )
    {
        // The cast drops the fraction toward zero, so a height of 123.9 is reported as 123.
        long newScoreLong = (long)newScore;
        Debug.Log( "SOCIAL: Reporting score " + newScoreLong + " on leaderboard " + m_LeaderBoardId );

        Social.ReportScore( newScoreLong, m_LeaderBoardId, ( bool success ) =>
        {
            if ( success )
            {
                Debug.Log( "SOCIAL: Reported score successfully" );
            }
            else
            {
                Debug.LogWarning( "SOCIAL: Failed to report score" );
            }
        } );
    }

    /// <summary>
    /// Scores are only loaded for a signed-in user. The callback builds one tab-indented line per
    /// score (user id, formatted value, date) and logs the whole block.
    /// </summary>
    private void PopulateInternalLeaderboard()
    {
        if ( Social.localUser.authenticated )
        {
            Social.LoadScores( m_LeaderBoardId, (IScore[] m_Scores) =>
            {
                if ( m_Scores.Length > 0 )
                {
                    Debug.Log( "SOCIAL: Got " + m_Scores.Length + " scores" );
                    string text = "Leaderboard:\n";
                    foreach ( IScore score in m_Scores )
                    {
                        text += "\t" + score.userID + " " + score.formattedValue + " " + score.date + "\n";
                    }
                    Debug.Log( "SOCIAL: " + text );
                }
                else
                {
                    Debug.LogWarning( "SOCIAL: Could not load any scores, length of scorelist was zero." );
                }
            } );
        }
        else
        {
            Debug.LogWarning( "SOCIAL: Local user not authenticated. Cannot populate leaderboard. Username: " + Social.localUser.userName );
        }
    }

    private void GetFriendList()
    {
        // The friends array is read only inside the success callback, after the platform has
        // filled it.
        Social.localUser.LoadFriends(success =>
        {
            if ( success )
            {
                Debug.Log( "SOCIAL: Loaded " + Social.localUser.friends.Length + " friends. Now listing them..." );
                foreach ( IUserProfile friend in Social.localUser.friends )
                {
                    Debug.Log( "SOCIAL: Friend name: " + friend.userName + ", id: " + friend.id + ", isFriend state: " + friend.isFriend );
                }
            }
            else
            {
                Debug.LogWarning( "SOCIAL: Loading friends failed" );
            }
        } );
    }

    /// <summary>
    /// Reflects the platform's current authentication state at the moment of the call.
    /// </summary>
    public bool GetLoggedInStatus()
    {
        bool loggedIn = false;
        if ( Social.localUser.authenticated )
        {
            loggedIn = true;
        }
        return loggedIn;
    }

    private void HandleEventGameDataInitialised()
    {
        Login();
    }

    private void HandleEventShowLeaderboard()
    {
        ShowExternalLeaderboard();
    }

    /// <summary>
    /// The three calls run back to back without waiting for each other's callbacks. This handler
    /// only runs on the end-of-level event, which fires when the best height has just been beaten
    /// and stored.
    /// </summary>
    private void HandleEventBeatPreviousBestHeight( float bestHeightClimbed )
    {
        ReportNewScore( bestHeightClimbed );
        PopulateInternalLeaderboard();
        GetFriendList();
    }
}
