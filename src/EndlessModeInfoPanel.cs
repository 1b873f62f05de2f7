/*
 * Drives the info panel that hovers over the endless-mode zone on the map. Awake finds the
 * MapZoneEndless in the scene and points this object's UIFollowWorldObject at it. Start makes the
 * panel the zone's click handler. UpdateState uses the unlock flag to show or hide the panel, set
 * the zone's material, and show the best height. PlayCompletedAnim reveals the completed and
 * height groups and counts the height up from the previous best. The button methods raise static
 * events with a fixed level name or a request to show the level launcher.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Linq.Expressions;

public class EndlessModeInfoPanel : UIGroup
{

	public delegate void EndlessPanelAction( string levelName );
	public static event EndlessPanelAction OnLoadLevelRequest;
	public void SendEventLoadLevelRequest( string levelName )
	{
		if ( OnLoadLevelRequest != null )
		{
			OnLoadLevelRequest( levelName );
		}
	}

	public delegate void EndlessPanelLoadAction( );
	public static event EndlessPanelLoadAction OnDisplayLevelLauncher;
	public void SendEventDisplayLevelLauncher( )
	{
		if ( OnDisplayLevelLauncher != null )
		{
			OnDisplayLevelLauncher( );
		}
	}


	private MapZoneEndless m_MapZoneEndless;

	[SerializeField] private ParticleSystem m_LevelUnlockedParticleAnim;
	[SerializeField] private UIFoldOut m_GroupInaccessible;

	[SerializeField] private Button m_ButtonLevelSelect;

	[SerializeField] private Text m_TextButton;

	[SerializeField] private Text m_TextHeightClimbed;

	[SerializeField] private UIGroup m_UIGroupLevelCompleted;
	[SerializeField] private UIGroup m_UIGroupLevelHighlight;
	[SerializeField] private UIGroup m_UIGroupHeightClimbed;
	[SerializeField] private UIGroup m_UIGroupLevelSelector;

	[SerializeField] private int m_NumMetersToChangeByPerFrame = 2;


	protected override void Awake()
	{
		base.Awake( );

		Util.WarnIfObjectNull( ( ) => m_ButtonLevelSelect );
		Util.WarnIfObjectNull( ( ) => m_TextButton );
		Util.WarnIfObjectNull( ( ) => m_TextHeightClimbed );
		Util.WarnIfObjectNull( ( ) => m_UIGroupLevelCompleted );
		Util.WarnIfObjectNull( ( ) => m_UIGroupHeightClimbed );
		Util.WarnIfObjectNull( ( ) => m_GroupInaccessible );
		Util.WarnIfObjectNull( ( ) => m_UIGroupLevelSelector );
		Util.WarnIfObjectNull( ( ) => m_UIGroupLevelHighlight );

		// FindObjectOfType returns the first match, so the panel ties itself to one endless zone.
		m_MapZoneEndless = FindObjectOfType<MapZoneEndless>( );
		Util.WarnIfObjectNull( ( ) => m_MapZoneEndless );

		UIFollowWorldObject followWorldObjLevelInfo = GetComponent<UIFollowWorldObject>( );
		Util.WarnIfObjectNull( ( ) => followWorldObjLevelInfo );
		// The follow target is set in Awake, so the panel tracks the zone from its first frame.
		followWorldObjLevelInfo.m_WorldObjToFollow = m_MapZoneEndless.gameObject;

	}


	protected override void Start( )
	{
		base.Start( );

		// Plain assignment replaces any click handler already set on the zone instead of adding
		// this one to it.
		m_MapZoneEndless.Handler_OnZoneClicked = new MapZoneEndless.DelOnZoneClicked( DelegateZoneClicked );
	}


	public void DelegateZoneClicked( )
	{
		// A click while locked opens the inaccessible fold-out. In both cases the highlight is
		// hidden.
		if ( !P_GameManager.instance.m_GameData.m_EndlessMountainUnlocked )
		{
			m_GroupInaccessible.SetActiveState( true );
		}

		m_UIGroupLevelHighlight.SetActiveState( false );
	}


	public Button GetLevelSelectButton( )
	{
		return m_ButtonLevelSelect;
	}


	public void UpdateState( bool fadeIn )
	{
		if ( P_GameManager.instance.m_GameData.m_EndlessMountainUnlocked )
		{
			m_MapZoneEndless.UpdateMaterialBasedOnZoneStatus( ZoneStatus.Playable );

			if ( fadeIn )
			{
				SetActiveStateWithFade( true, 1.0f );
			}
			else
			{
				SetActiveState( true );
			}

			// A best height of 0 is taken as never played, so both height groups stay hidden.
			if ( P_GameManager.instance.m_GameData.m_EndlessModeMaxHeightClimbed == 0 )
			{
				m_UIGroupLevelCompleted.SetActiveState( false );
				m_UIGroupHeightClimbed.SetActiveState( false );
			}
			else
			{
				m_UIGroupLevelCompleted.SetActiveState( true );
				m_UIGroupHeightClimbed.SetActiveState( true );

				// "F0" prints no decimals, e.g. 123.6 becomes "124m".
				m_TextHeightClimbed.text = P_GameManager.instance.m_GameData.m_EndlessModeMaxHeightClimbed.ToString( "F0" ) + "m";
			}

			m_UIGroupLevelSelector.SetActiveState( true );
		}
		else
		{
			m_MapZoneEndless.UpdateMaterialBasedOnZoneStatus( ZoneStatus.Inaccessible );
			SetActiveState( false );
		}
	}


	public void Button_LoadEndlessMode( )
	{
		// The scene name sent with the request is fixed.
		SendEventLoadLevelRequest( "EB_EndlessBase" );
	}


	public void Button_DisplayLevelLauncher( )
	{
		SendEventDisplayLevelLauncher( );
	}


	public void Handler_PlayRevealAnimation( LevelData levelData )
	{
		// The unlock particles are skipped when this is the first scene loaded.
		if ( !Util.IsThisTheFirstSceneWeLoaded( ) )
		{
			m_LevelUnlockedParticleAnim.Play( );
		}
	}


	public void PlayCompletedAnim( bool completedForFirstTime, bool beatPreviousScore, float previousHeight )
	{
		StartCoroutine( CR_PlayCompletedAnim( completedForFirstTime, beatPreviousScore, previousHeight ) );
	}


	private IEnumerator CR_PlayCompletedAnim( bool completedForFirstTime, bool beatPreviousScore, float previousHeight )
	{
		if ( completedForFirstTime )
		{
			m_UIGroupLevelCompleted.SetActiveStateWithScale( true );

			yield return new WaitForSeconds( 0.6f );
		}
		else
		{
			m_UIGroupLevelCompleted.SetActiveState( true );
		}

		if ( beatPreviousScore )
		{
			// On a new best, the label first shows the old height, and the loop below then counts
			// it up.
			m_TextHeightClimbed.text = previousHeight.ToString( "F0" ) + "m";
		}

		m_UIGroupHeightClimbed.SetActiveStateWithScale( true );

		yield return new WaitForSeconds( 0.7f );

		if ( beatPreviousScore )
		{
			bool heightValuesAreTheSame = false;

			float currentHeightValue = previousHeight;
			float newHeightValue = P_GameManager.instance.m_GameData.m_EndlessModeMaxHeightClimbed;

			while ( !heightValuesAreTheSame )
			{
				// For example, going from a previous 40 to a new 45 with a step of 2 shows 42,
				// then 44, then 46 clamped to 45, then stops. A target hit exactly, such as 44,
				// repeats for one more frame before the clamp ends the loop.
				currentHeightValue += m_NumMetersToChangeByPerFrame;

				if ( currentHeightValue > newHeightValue )
				{
					currentHeightValue = newHeightValue;
					heightValuesAreTheSame = true;
				}

				m_TextHeightClimbed.text = currentHeightValue.ToString( "F0" ) + "m";

				yield return new WaitForEndOfFrame( );
			}
		}

	}
}
