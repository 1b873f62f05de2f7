/*
 * Runs one level's lifecycle as a scene singleton. It picks normal or endless mode, moves the game
 * state from the wait before the start sequence through the intro, ready-to-start, normal play,
 * death and end-marker stages, and rebroadcasts what it hears as its own static events. Start
 * subscribes to player, intro, level-end and challenge events and launches CR_RunStartSequence;
 * OnDestroy removes the same handlers. Coroutines poll flags set by public methods such as
 * StartedClimbingMountain and the two Skip methods, so those calls only act while the matching
 * coroutine is waiting. It also owns time scale and pause, and samples frame rate for analytics.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

// -----------------------------------------

public class LevelManager : MonoBehaviour
{
	// singleton stuff
	private static LevelManager _instance = null; // static reference to the singleton instance

	/// <summary>
	/// Returns the first LevelManager to run Awake; a later copy destroys its own GameObject, and
	/// the property is null until that first Awake.
	/// </summary>
	public static LevelManager instance
	{
		get
		{
			return _instance;
		}
	}

	// game state
	public GameState m_GameState { get; private set; } // use this to get the current state

	// game mode
	public GameMode m_GameMode { get; private set; }

	// other game state
	[HideInInspector]
	public int m_NumRecoveriesOfferedThisLevel;

	/// <summary>
	/// Counts injury collisions reported by the player; ReStartLevel clears it in normal mode,
	/// while ReStartLevelFromResurrection keeps it.
	/// </summary>
	public int m_PlayerNumCollisionImpacts { get; private set; }
	public int m_NumDeathsThisLevel { get; private set; }
	public int m_NumRecoveriesTakenThisLevel { get; private set; }

	private bool m_GamePaused;

	/// <summary>
	/// Stamped from scaled Time.time when CR_ReadyToStart sees the first climb, not from the game
	/// timer.
	/// </summary>
	public float m_TimeFirstFiredGrappleOntoMountain { get; private set; } // time when the player first connects a grapple - add 1.0f to get the
                                                                             // time to display the time, because it starts off at 0.0f
	public float m_TimeLastUsedRecovery { get; private set; }
	public bool	 m_RecoveryUsedLastTimePlayerReset { get; private set; } // true if we crashed and used recovery to get back on the mountain

	// time scale changing
	private float m_CurrentTimeScale = 1.0f;
	/// <summary>
	/// Physics step used at time scale 1; SetTimeScale multiplies it by the new scale, e.g.
	/// 0.01666667 * 0.65 gives about 0.0108 s.
	/// </summary>
	private float m_DefaultFixedDeltaTime = 0.01666667f;

	// sequences
	[SerializeField]
	private float m_TimeTakenForDeathSequence = 7.0f;
	/// <summary>
	/// Time.time when CR_DeathSequence began; both the sequence's timeout and the unskippable
	/// window in SkipDeathSequence are measured from it.
	/// </summary>
	private float m_TimeStartedLastDeathSequence = 0.0f;
	/// <summary>
	/// Set by SkipDeathSequence to end the wait early; the coroutine clears it after its loop so
	/// the next death sequence does not end at once.
	/// </summary>
	private bool m_SkipDeathSequence = false;

	/// <summary>
	/// Longest time, in scaled seconds, that CR_RunStartSequence waits for
	/// SkipWaitBeforeStartSequence before starting the intro anyway.
	/// </summary>
	[SerializeField]
	private float m_TimeTakenForStartSequence = 999999.0f;
	private float m_TimeStartedLastWaitBeforeStartSequence = 0.0f;
	/// <summary>
	/// Same pattern as the death-sequence skip flag: set by SkipWaitBeforeStartSequence, cleared by
	/// CR_RunStartSequence after its wait.
	/// </summary>
	private bool m_SkipWaitBeforeStartSequence = false;

	// setting up the level
	public Transform m_PlayerSpawnPosition;
	public Transform m_CameraInitialPlayerFocusPos;

	/// <summary>
	/// Begun and paused at load, resumed when climbing starts, paused on death and on reaching the
	/// end marker; it is also the clock behind the analytics getters.
	/// </summary>
	[SerializeField]
	private GameTimer m_GameTimer;

	[SerializeField]
	private IntroSequence m_IntroSequence;

	/// <summary>
	/// When false, CR_RunStartSequence starts the intro straight away instead of waiting for a skip
	/// or the timeout.
	/// </summary>
	[SerializeField]
	private bool m_TapToStartIntroSequence = true;

	/// <summary>
	/// Polled each frame end by CR_ReadyToStart, which clears it when it begins; only
	/// StartedClimbingMountain sets it.
	/// </summary>
	private bool m_StartedClimbingMountain;

	// other values
	[SerializeField]
	private float m_TimeDeathSequenceIsNotSkippableFor = 0.5f;
	/// <summary>
	/// Skip requests inside these windows, measured from the start of each wait, are dropped rather
	/// than queued, so the player must tap again after the window.
	/// </summary>
	[SerializeField]
	private float m_TimeWaitBeforeStartSequenceIsNotSkippableFor = 0.5f;

	/// <summary>
	/// CR_DeathSequence applies this time scale; a value of zero or less leaves the time scale
	/// untouched for the whole death sequence.
	/// </summary>
	public float m_DeathSequenceSlowMotionFactor = 0.65f;

	public float m_MassAboveWhichObjectConsideredHeavy = 200.0f;
	public float m_MassAboveWhichPlayHeavyImpactSounds = 8000.0f;
	public float m_MassAboveWhichCollapserUseLargeAnim = 10000.0f;
	public float m_MassOfANormalObject = 100.0f;

	// Time Scale
	[SerializeField]
	private bool m_UseSlowMotionSmoothing = true;

	/// <summary>
	/// Applied in Awake and whenever ReturnToDefaultTimeScale runs, including after each death
	/// sequence and level reset.
	/// </summary>
	[SerializeField]
	private float m_DefaultTimeScale = 1.0f;

	// DEBUG
	public bool m_DebugKeyCommandsAllowed = true;
	/// <summary>
	/// These flags only stop HandleEventOnPlayerKilled from broadcasting OnPlayerKilled for
	/// matching causes; the death count, analytics, sound and death sequence still run, and the
	/// state still becomes DeathSequence.
	/// </summary>
	[SerializeField]
	private bool m_DebugIgnoreHazards = false;
	[SerializeField]
	private bool m_DebugIgnoreCrashes = false;
	[SerializeField]
	private bool m_DebugIgnoreCollapsingObjects = false;
	[SerializeField]
	private bool m_DebugIgnoreAnimals = false;
	[SerializeField]
	private bool m_DebugIgnoreExplosions = false;
	[SerializeField]
	private bool m_DebugIgnoreLava = false;
	public bool m_DebugPreventEscapeFromCats = false;

	// Layers
	public int m_LayerIgnoredFromGrappleRaycasts = 9;
	public int m_LayerUngrappleableSurface = 10;
	public int m_LayerSurfaceHardIce = 11; // player can continue to grapple, but won't stay on
	public int m_LayerForStalactiteShatterFragments = 12; // to prevent the stalactite shatters from flinging pieces upwards
	public int m_LayerForCollapsingPanelShatterFragments = 15;

	public LayerMask m_LayersToIgnoreFromGrappleRaycasts;
	public LayerMask m_LayersToIgnoreFromExplosionBlockingRaycast;
	public LayerMask m_LayersToIgnoreFromCatAttackRaycast;

	// Heat
	public float m_LavaPatchHeatTransferRate = 350.0f;

	// Falling
	public float m_XTeleportOffsetForObjectsFallenOutOfLevel = 1000.0f;

	// Collisions
	public float m_MinTimeBetweenSurfaceImpactSounds = 0.3f;

	// Recovery
	public int m_SecondsToAllowPressRecoveryButton = 5;

	// Particles
	public ParticleSystem m_Prefab_CollapserRubbleParticles;
	public ParticleSystem m_Prefab_IceCollapserRubbleParticles;
	public ParticleSystem m_Prefab_CollapsingPanelRubbleParticles;

	// End of level
	public float m_DistanceFromEndUnderWhichShowEncouragementMessage = 50.0f;

	// Avalanche collisions
	public float m_MinTimeBetweenAvalancheCollisionsOnObjects = 0.2f;

	// FPS tracking
	// Tracks current and average FPS, so that it can be logged for crash tracking

	// must be greater than 0
	[SerializeField]
	private float m_FpsMeasurePeriod = 0.5f;	// period in which FPS is calculated
	private int m_FpsAccumulator = 0;			// amount of frames during the period
	/// <summary>
	/// Seeded in Awake at two measure periods after startup, so the first period counts frames
	/// across exactly one period after sampling begins.
	/// </summary>
	private float m_FpsNextPeriod = 0.0f;		// moment of time in which period should be ended
	/// <summary>
	/// Frames before this real time are not counted, keeping the load frames out of the averages.
	/// </summary>
	private float m_TimeToStartSamplingFPS = 0.0f;

	private float m_CurrentFps; // result
	private float m_AverageFps;
	/// <summary>
	/// Number of completed periods, used as the weight of the old mean in the running average.
	/// </summary>
	private int m_NumTimesSampledFrameRate = 0;


	/// <summary>
	/// Runs before any Start: registers the singleton, detects endless mode by whether an
	/// EndlessModeManager exists in the scene, applies the default time scale and zeroes the
	/// per-level counters.
	/// </summary>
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

		Util.WarnIfObjectNull(() => m_PlayerSpawnPosition);
		Util.WarnIfObjectNull(() => m_CameraInitialPlayerFocusPos);
		Util.WarnIfObjectNull(() => instance.m_Prefab_CollapserRubbleParticles);

		// With a 0.5 s period, frames are counted from 0.5 s to 1.0 s of real time after this
		// call, and the first rate is produced at 1.0 s.
		m_TimeToStartSamplingFPS = Time.realtimeSinceStartup + m_FpsMeasurePeriod;
		m_FpsNextPeriod = Time.realtimeSinceStartup + m_FpsMeasurePeriod * 2;

		EndlessModeManager endlessModeManager = FindObjectOfType<EndlessModeManager>();
		if (endlessModeManager != null)
		{
			m_GameMode = GameMode.Endless;
		}
		else
		{
			m_GameMode = GameMode.Normal;
		}

		// Time.timeScale is global, so this also clears any scale or physics step still set when
		// the level loads.
		ReturnToDefaultTimeScale();

		m_RecoveryUsedLastTimePlayerReset = false;
		m_TimeLastUsedRecovery = 0.0f;
		m_NumDeathsThisLevel = 0;
		m_NumRecoveriesTakenThisLevel = 0;
		m_NumRecoveriesOfferedThisLevel = 0;
	}

	/// <summary>
	/// The static events hold references to this instance, so every handler added here must be
	/// removed in OnDestroy or a destroyed manager stays subscribed.
	/// </summary>
	void Start()
	{
		// setup delegates for events
		PlayerController.OnPlayerKilled += HandleEventOnPlayerKilled;
		PlayerController.OnPlayerInjuryCollision += HandleEventOnPlayerInjuryCollision;
		IntroSequence.OnFinishedIntroSequence += HandleEventFinishedIntroSequence;
		LevelEnd.OnConnectedToEndMarker += HandleEventConnectedToEndMarker;
		LevelEnd.OnReachingEndMarker += HandleEventReachedEndMarker;
		ChallengeManager.OnChallengeFailed += HandleEventChallengeFailed;

		StartCoroutine("CR_RunStartSequence");
	}

	void OnDestroy()
	{
		PlayerController.OnPlayerKilled -= HandleEventOnPlayerKilled;
		PlayerController.OnPlayerInjuryCollision -= HandleEventOnPlayerInjuryCollision;
		IntroSequence.OnFinishedIntroSequence -= HandleEventFinishedIntroSequence;
		LevelEnd.OnConnectedToEndMarker -= HandleEventConnectedToEndMarker;
		LevelEnd.OnReachingEndMarker -= HandleEventReachedEndMarker;
		ChallengeManager.OnChallengeFailed -= HandleEventChallengeFailed;
	}

	// FPS CALCULATION
	void Update()
	{
		// Real time is used so that pause and slow motion do not distort the measured rate.
		if (Time.realtimeSinceStartup > m_TimeToStartSamplingFPS)
		{
			++m_FpsAccumulator; // Just count number of frames during 1 sec

			if (Time.realtimeSinceStartup > m_FpsNextPeriod)
			{
				// Rate for the last period, e.g. 30 frames over 0.5 s gives 60. The next boundary
				// advances by a fixed step rather than resetting to now, so periods stay aligned
				// when a frame overshoots.
				m_CurrentFps = m_FpsAccumulator / m_FpsMeasurePeriod;
				m_FpsAccumulator = 0;
				m_FpsNextPeriod += m_FpsMeasurePeriod;

				if (m_NumTimesSampledFrameRate == 0)
				{
					m_AverageFps = m_CurrentFps;
				}
				else
				{
					// Running mean over all periods: with an average of 60 from 2 samples and a
					// new sample of 30, (60 * 2 + 30) / 3 = 50.
					m_AverageFps = ((m_AverageFps * m_NumTimesSampledFrameRate) + m_CurrentFps) / (m_NumTimesSampledFrameRate + 1.0f);
				}
				m_NumTimesSampledFrameRate++;
			}
		}
	}

	// -------------------------
	// Analytics
	// -------------------------
	public float GetCurrentFPS()
	{
		return m_CurrentFps;
	}

	public float GetAverageFPS()
	{
		return m_AverageFps;
	}

	public float GetTimeBeenPlayingLevel()
	{
		return m_GameTimer.GetTime();
	}

	public float GetTimeSinceLastRecovery()
	{
		// Before any recovery m_TimeLastUsedRecovery is 0, so this equals the full game timer
		// time.
		return m_GameTimer.GetTime() - m_TimeLastUsedRecovery;
	}

	// -------------------------
	// SEQUENCE CONTROL
	// -------------------------
	public void ReStartLevel()
	{
		// Stop, Begin, Pause leaves the timer restarted but paused; CR_ReadyToStart resumes it
		// when the player starts climbing again.
		m_GameTimer.Stop();
		m_GameTimer.Begin();
		m_GameTimer.Pause();

		if (m_GameMode == GameMode.Endless)
		{
			// Endless mode loads the endless base scene instead of resetting in place, and leaves
			// the collision count and recovery flag as they are here.
			P_GameManager.instance.LoadNewScene("EB_EndlessBase", false);
		}
		else
		{
			m_PlayerNumCollisionImpacts = 0;
			m_RecoveryUsedLastTimePlayerReset = false; // no need for this in analytics as we're resetting the level
			ResetLevelState();
		}
	}

	public void ReStartLevelFromResurrection()
	{
		// Unlike ReStartLevel the game timer is not restarted, so the recovery stamp and later
		// level time carry on from the attempt that died.
		m_NumRecoveriesTakenThisLevel++;
		m_RecoveryUsedLastTimePlayerReset = true;
		m_TimeLastUsedRecovery = m_GameTimer.GetTime();
		// DON'T reset number of collisions

		SendEventResurrectSequenceStarting();

		// Listeners get OnResurrectSequenceStarting, then OnPlayerStartingLevel from the reset,
		// then OnPlayerResurrecting, in that order.
		ResetLevelState();

		SendEventPlayerResurrected();
	}

	/// <summary>
	/// Shared by both restart paths: default time scale, OnPlayerStartingLevel, then
	/// CR_ReadyToStart, which returns the state to ReadyToStart and waits for the next climb.
	/// </summary>
	private void ResetLevelState()
	{
		// reset e.g. time/speed/physics/camera stuff
		ReturnToDefaultTimeScale();

		// reset levels & avalanche
		ResetAllObjects();

		// continue run as normal
		StartCoroutine("CR_ReadyToStart");
	}

	private void ResetAllObjects()
	{
		// anything that needs fading back into state
		SendEventPlayerStartingLevel();
	}

	/// <summary>
	/// Started once from Start. With an intro the coroutine ends after StartSequence, and play
	/// continues only when IntroSequence raises OnFinishedIntroSequence; without one it goes
	/// straight to CR_ReadyToStart.
	/// </summary>
	IEnumerator CR_RunStartSequence()
	{
		m_GameState = GameState.LevelWaitBeforeStartSequence;

		m_GameTimer.Begin();
		m_GameTimer.Pause();

		// SetPauseState(false) reapplies m_CurrentTimeScale, which Awake has already set to the
		// default.
		if (IsGamePaused())
		{
			Debug.Log("Game paused on starting level, unpausing it");
			SetPauseState(false);
		}

		// Waiting for the end of the frame lets objects whose Start runs this frame subscribe
		// before OnLevelLoaded fires.
		yield return new WaitForEndOfFrame();

		P_GameManager.instance.m_GameData.m_LastPlayedLevelName = Util.GetCurrentSceneNameKey();

		SendEventLevelLoaded();

		ResetAllObjects();

		if (m_IntroSequence != null)
		{
			if (m_TapToStartIntroSequence)
			{
				// display "tap to start"
				m_TimeStartedLastWaitBeforeStartSequence = Time.time;
				// Ends when the skip flag is set or m_TimeTakenForStartSequence elapses in scaled
				// time, checked once per frame end.
				while (!m_SkipWaitBeforeStartSequence && Time.time - m_TimeStartedLastWaitBeforeStartSequence < m_TimeTakenForStartSequence)
				{
					yield return new WaitForEndOfFrame();
				}

				m_SkipWaitBeforeStartSequence = false;
			}


			m_GameState = GameState.LevelStartSequence;
			m_IntroSequence.StartSequence();
		}
		else
		{
			// Without an intro, OnStartSequenceFinished is sent before CR_ReadyToStart starts, the
			// reverse of the order in PlayerPutIntoPosition.
			SendEventStartSequenceFinished();
			FinishStartSequence();
		}
	}

	void FinishStartSequence()
	{
		// set up ready for player to start
		StartCoroutine("CR_ReadyToStart");
	}

	IEnumerator CR_ReadyToStart()
	{
		m_GameState = GameState.ReadyToStart;
		m_StartedClimbingMountain = false;

		// A StartedClimbingMountain call made before this coroutine began is discarded by the
		// reset above, so another call is needed.
		while (!m_StartedClimbingMountain)
		{
			yield return new WaitForEndOfFrame();
		}

		// trigger level start
		m_TimeFirstFiredGrappleOntoMountain = Time.time;
		m_GameTimer.Resume();
		m_GameState = GameState.Normal;

		SendEventStartedClimbingMountain();
	}

	public void SkipWaitBeforeStartSequence()
	{
		if (m_GameState != GameState.LevelWaitBeforeStartSequence)
		{
			Debug.LogWarning("Trying to skip start sequence but we're not actually running it, game state is " + m_GameState.ToString() + ", doing nothing");
			return;
		}

		// With a 0.5 s window, a skip 0.3 s after the wait began is ignored and one at 0.6 s ends
		// the wait.
		if (Time.time - m_TimeStartedLastWaitBeforeStartSequence > m_TimeWaitBeforeStartSequenceIsNotSkippableFor)
		{
			m_SkipWaitBeforeStartSequence = true;
		}
	}

	/// <summary>
	/// Timed in scaled Time.time, so slow motion lengthens it in real time: 7 s at a 0.65 scale
	/// lasts about 10.8 s.
	/// </summary>
	IEnumerator CR_DeathSequence()
	{
		m_GameTimer.Pause();

		Debug.Log("Started Death sequence at " + Time.time.ToString("F2"));

		if (m_DeathSequenceSlowMotionFactor > 0.0f)
		{
			SetTimeScale(m_DeathSequenceSlowMotionFactor);
		}

		m_TimeStartedLastDeathSequence = Time.time;

		while (!m_SkipDeathSequence && Time.time - m_TimeStartedLastDeathSequence < m_TimeTakenForDeathSequence)
		{
			yield return new WaitForEndOfFrame();
		}

		m_SkipDeathSequence = false;

		// Restores the default only if slow motion was applied, matching the check before the
		// wait.
		if (m_DeathSequenceSlowMotionFactor > 0.0f)
		{
			ReturnToDefaultTimeScale();
		}
	}

	public void SkipDeathSequence()
	{
		// State is DeathSequence only after a kill during Normal play, so skips after other kills
		// are refused here.
		if (m_GameState != GameState.DeathSequence)
		{
			Debug.LogWarning("Trying to skip death sequence but we're not actually running it, game state is " + m_GameState.ToString() + ", doing nothing");
			return;
		}

		if (Time.time - m_TimeStartedLastDeathSequence > m_TimeDeathSequenceIsNotSkippableFor)
		{
			m_SkipDeathSequence = true;
		}
	}

	// -------------------------
	// START CLIMBING MOUNTAIN CONTROL
	// -------------------------
	public void StartedClimbingMountain()
	{
		m_StartedClimbingMountain = true;
	}


	// -------------------------
	// TIME MANAGEMENT
	// -------------------------
	public void SetTimeScale(float newTimeScale)
	{
		// Kept apart from Time.timeScale so that unpausing can restore it after pausing has set
		// Time.timeScale to 0.
		m_CurrentTimeScale = newTimeScale;
		Time.timeScale = newTimeScale;

		if (m_UseSlowMotionSmoothing)
		{
			// The physics step shrinks with the scale so physics stays smooth in slow motion;
			// pausing sets Time.timeScale directly and does not change fixedDeltaTime.
			Time.fixedDeltaTime = m_DefaultFixedDeltaTime * newTimeScale;
		}
	}

	public float GetTimeScale()
	{
		return m_CurrentTimeScale;
	}

	public void ReturnToDefaultTimeScale()
	{
		SetTimeScale(m_DefaultTimeScale);
	}

	// -------------------------
	// PAUSING
	// -------------------------
	public void SetPauseState(bool pauseState)
	{
		// Unpausing reapplies the scale in effect before the pause, e.g. a pause during 0.65 death
		// slow motion resumes at 0.65.
		if (pauseState)
		{
			Time.timeScale = 0.0f;
			m_GamePaused = true;
		}
		else
		{
			SetTimeScale(m_CurrentTimeScale);
			m_GamePaused = false;
		}
	}

	public void TogglePauseState()
	{
		if (m_GamePaused)
		{
			SetPauseState(false);
		}
		else
		{
			SetPauseState(true);
		}
	}

	public bool IsGamePaused()
	{
		return m_GamePaused;
	}

	// -------------------------
	// EVENT HANDLERS
	// -------------------------
	void HandleEventChallengeFailed(float maxDistClimbed)
	{
		// Challenge failures take the normal kill path with the ChallengeFailed cause.
		HandleEventOnPlayerKilled(CauseOfDeath.ChallengeFailed, maxDistClimbed);
	}

	// -----

	void HandleEventOnPlayerKilled(CauseOfDeath causeOfDeath, float maxDistReached)
	{
		// Counted for every kill, including any that arrive while a death sequence is already
		// running.
		m_NumDeathsThisLevel++;

		AnalyticsEvent_PlayerKilled(causeOfDeath, maxDistReached);

		// The death sequence and analytics run for every kill, whatever the game state; a later
		// kill restarts the one running sequence. Only the state change and kill broadcast below
		// depend on the state being Normal.
		StopCoroutine("CR_DeathSequence");
		StartCoroutine("CR_DeathSequence");

		// if endless mode, request interstitial
		// also, only prepare ONE ad at a time, otherwise get lots of popups
		if (m_GameMode == GameMode.Endless && P_AdManager.instance.NeedToShowInterstitialAd())
		{
			SendEventInterAdRequested();
			P_AdManager.instance.PrepareInterstitialAd();
		}

		// Fails come with the level fail sound (materials still play crash sounds)
		SoundManager.Instance.PlayEvent("event:/FX/Level/LevelFailed", transform);

		// if a challenge is failed while being sucked up to the end marker, still flag the death
		if (m_GameState == GameState.SuckToEndMarkerSequence && causeOfDeath == CauseOfDeath.ChallengeFailed)
		{
			// The only kill broadcast outside Normal play; the state stays SuckToEndMarkerSequence
			// and does not become DeathSequence.
			SendEventPlayerKilled(causeOfDeath);
		}
		
		if (m_GameState == GameState.Normal)
		{
			// From here until the state returns to Normal, later kills find DeathSequence and skip
			// this block, so OnPlayerKilled goes out at most once per stretch of Normal play.
			m_GameState = GameState.DeathSequence;

			Debug.Log("Killed! Cause of death: " + causeOfDeath);

			switch (causeOfDeath)
			{
				case CauseOfDeath.HitSurfaceHard:
				{
					if (!m_DebugIgnoreCrashes)
					{
						SendEventPlayerKilled(causeOfDeath);
					}
				} break;

				case CauseOfDeath.HitSurfaceHardWhenDazed:
				{
					if (!m_DebugIgnoreCrashes)
					{
						SendEventPlayerKilled(causeOfDeath);
					}
				} break;

				case CauseOfDeath.DeathZone:
				{
					if (!m_DebugIgnoreHazards)
					{
						SendEventPlayerKilled(causeOfDeath);
					}
				} break;

				case CauseOfDeath.Crushed:
				{
					if (!m_DebugIgnoreCollapsingObjects)
					{
						SendEventPlayerKilled(causeOfDeath);
					}
				} break;

				case CauseOfDeath.HitHardByObject:
				{
					if (!m_DebugIgnoreCollapsingObjects)
					{
						SendEventPlayerKilled(causeOfDeath);
					}
				} break;


				case CauseOfDeath.Avalanche:
				{
					if (!m_DebugIgnoreHazards)
					{
						SendEventPlayerKilled(causeOfDeath);
					}
				} break;

				case CauseOfDeath.Exploded:
				{
					if (!m_DebugIgnoreExplosions)
					{
						SendEventPlayerKilled(causeOfDeath);
					}
				} break;

				case CauseOfDeath.PouncedOnByCat:
				{
					if (!m_DebugIgnoreAnimals)
					{
						SendEventPlayerKilled(causeOfDeath);
					}
				} break;

				case CauseOfDeath.KilledByCatHangingOn:
				{
					if (!m_DebugIgnoreAnimals)
					{
						SendEventPlayerKilled(causeOfDeath);
					}
				} break;

				case CauseOfDeath.SelfExploded:
				{
					Debug.LogWarning("Something weird going on - player cannot self explode!");
				} break;

				case CauseOfDeath.OutOfLevelBounds:
				{
					// flag this as a death, even for the debug ignore flag
					SendEventPlayerKilled(causeOfDeath);

				} break;
				
				case CauseOfDeath.ExceededMaxTemperature:
				{
					if (!m_DebugIgnoreLava)
					{
						SendEventPlayerKilled(causeOfDeath);
					}
				} break;

				case CauseOfDeath.ChallengeFailed:
				{
					SendEventPlayerKilled(causeOfDeath);
				} break;

				default:
				{
					Debug.LogWarning("Cause of death not handled: " + causeOfDeath);
				} break;
			}
		}
	}

	/// <summary>
	/// Does nothing in endless mode. Chooses the event by the level's current challenge type: None
	/// sends PlayerKilledNormal with time since load, Timed and Injury send PlayerKilledChallenge
	/// with challenge details, and other types send nothing.
	/// </summary>
	void AnalyticsEvent_PlayerKilled(CauseOfDeath causeOfDeath, float maxDistClimbed)
	{
		if (m_GameMode != GameMode.Endless)
		{
			string currentSceneName = Util.GetCurrentSceneNameKey();

			LevelData levelData = null;
			// Looked up by the same scene name key that CR_RunStartSequence stores as the last
			// played level.
			bool gotData = P_GameManager.instance.m_GameData.m_LevelDataDict.TryGetValue(currentSceneName, out levelData);

			if (gotData)
			{
				switch (levelData.m_CurrentChallenge.m_ChallengeType)
				{
					case ChallengeType.None:
					{
						Dictionary<string, object> eventParameters = new Dictionary<string, object>()
						{
							{ "LastPointGrappleConnected", P_GameManager.instance.m_LastPlaceConnectedGrappleTo },
							{ "MaxDistClimbedThisAttempt", maxDistClimbed },
							{ "CauseOfDeath", causeOfDeath },
							{ "TimeSinceLoadedLevel", P_GameManager.instance.GetTimeSinceLoadedLastGameLevel() }
						};

						P_AnalyticsManager.instance.LevelEvent("PlayerKilledNormal", eventParameters, levelData);

					} break;

					case ChallengeType.Timed:
					case ChallengeType.Injury:
					{
						Dictionary<string, object> eventParameters = new Dictionary<string, object>()
						{
							{ "LastPointGrappleConnected", P_GameManager.instance.m_LastPlaceConnectedGrappleTo },
							{ "MaxDistClimbedThisAttempt", maxDistClimbed },
							{ "CauseOfDeath", causeOfDeath },
							{ "ChallengeType", levelData.m_CurrentChallenge.m_ChallengeType },
							{ "ChallengeDifficulty", levelData.m_CurrentChallenge.m_Difficulty }
						};

						P_AnalyticsManager.instance.LevelEvent("PlayerKilledChallenge", eventParameters, levelData);

					} break;
				}
			}
			else
			{
				Debug.LogError("Cannot log player killed analytics event, level data does not exist for level: " + currentSceneName);
			}
		}
	}

	// -----

	void HandleEventOnPlayerInjuryCollision(float collisionEnergy)
	{
		// Counted in every game state and kept across resurrections.
		m_PlayerNumCollisionImpacts++;
		SendEventPlayerInjuryCollision(collisionEnergy);
	}

	/// <summary>
	/// Forwards the hit as OnPlayerHitWithForce only during Normal play and when animals are not
	/// debug-ignored.
	/// </summary>
	void HandleEventAnimalHitPlayer(Vector2 sourceLocation, float power)
	{
		if (m_GameState == GameState.Normal && !m_DebugIgnoreAnimals)
		{
			SendEventPlayerHitWithForce(sourceLocation, power);
		}
	}

	void HandleEventFinishedIntroSequence()
	{
		PlayerPutIntoPosition();
	}

	/// <summary>
	/// Starts CR_ReadyToStart before broadcasting, so listeners to OnStartSequenceFinished already
	/// see state ReadyToStart.
	/// </summary>
	void PlayerPutIntoPosition()
	{
		FinishStartSequence();
		SendEventStartSequenceFinished();
	}

	void HandleEventConnectedToEndMarker(Vector3 target)
	{
		// Only Normal play moves to the suck-to-end stage, so a connection made during a death
		// sequence leaves that state alone.
		if (m_GameState == GameState.Normal)
		{
			m_GameState = GameState.SuckToEndMarkerSequence;
		}
	}

	void HandleEventReachedEndMarker()
	{
		// The game timer pauses in any state, but the state becomes LevelEndSequence only from
		// Normal or the suck-to-end stage.
		if (m_GameState == GameState.Normal || m_GameState == GameState.SuckToEndMarkerSequence)
		{
			m_GameState = GameState.LevelEndSequence;
		}

		m_GameTimer.Pause();
	}

	// -------------------------
	// GAME EVENTS (SEND)
	// -------------------------
	public delegate void LevelManagerAction();
	/// <summary>
	/// Each Send method checks for null because raising an event with no subscribers would throw a
	/// NullReferenceException.
	/// </summary>
	public static event LevelManagerAction OnLevelLoaded;
	public void SendEventLevelLoaded()
	{
		if (OnLevelLoaded != null)
		{
			OnLevelLoaded();
		}
	}

	public static event LevelManagerAction OnPlayerStartingLevel;
	public void SendEventPlayerStartingLevel()
	{
		if (OnPlayerStartingLevel != null)
		{
			OnPlayerStartingLevel();
		}
	}

	public static event LevelManagerAction OnStartSequenceFinished;
	public void SendEventStartSequenceFinished()
	{
		if (OnStartSequenceFinished != null)
		{
			OnStartSequenceFinished();
		}
	}

	public static event LevelManagerAction OnStartedClimbingMountain;
	public void SendEventStartedClimbingMountain()
	{
		if (OnStartedClimbingMountain != null)
		{
			OnStartedClimbingMountain();
		}
	}

	/// <summary>
	/// Raised by SendEventPlayerResurrected at the end of ReStartLevelFromResurrection, after the
	/// level state has been reset.
	/// </summary>
	public static event LevelManagerAction OnPlayerResurrecting;
	public void SendEventPlayerResurrected()
	{
		if (OnPlayerResurrecting != null)
		{
			OnPlayerResurrecting();
		}
	}

	public static event LevelManagerAction OnResurrectSequenceStarting;
	public void SendEventResurrectSequenceStarting()
	{
		if (OnResurrectSequenceStarting != null)
		{
			OnResurrectSequenceStarting();
		}
	}

	public static event LevelManagerAction OnInterAdRequested;
	public void SendEventInterAdRequested()
	{
		if (OnInterAdRequested != null)
		{
			OnInterAdRequested();
		}
	}

	public delegate void LevelManagerKillAction(CauseOfDeath causeOfDeath);
	/// <summary>
	/// Separate from PlayerController.OnPlayerKilled: this one is filtered by game state and debug
	/// flags in HandleEventOnPlayerKilled.
	/// </summary>
	public static event LevelManagerKillAction OnPlayerKilled;
	public void SendEventPlayerKilled(CauseOfDeath causeOfDeath)
	{
		if (OnPlayerKilled != null)
		{
			OnPlayerKilled(causeOfDeath);
		}
	}

	public delegate void LevelManagerPlayerHitWithForce(Vector2 sourceLocation, float power);
	public static event LevelManagerPlayerHitWithForce OnPlayerHitWithForce;
	public void SendEventPlayerHitWithForce(Vector2 sourceLocation, float power)
	{
		if (OnPlayerHitWithForce != null)
		{
			OnPlayerHitWithForce(sourceLocation, power);
		}
	}

	public delegate void LevelManagerPlayerCollisionAction(float collisionEnergy);
	public static event LevelManagerPlayerCollisionAction OnPlayerInjuryCollision;
	public void SendEventPlayerInjuryCollision(float collisionEnergy)
	{
		if (OnPlayerInjuryCollision != null)
		{
			OnPlayerInjuryCollision(collisionEnergy);
		}
	}
}
