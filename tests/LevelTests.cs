/*
 * Checks LevelManager's states, timing, deaths, resurrection and restarts, and PickupManager's
 * saving and counting. The constructor subscribes a handler to each static level and pickup event,
 * and each handler appends its name to m_Events, or "Killed " with the cause. Seen counts entries
 * by prefix, so Seen("K") counts every kill broadcast. Dispose unsubscribes the handlers before
 * the base Dispose resets the world.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Analytics;
using Xunit;
using static Make;

/// <summary>
/// Listing IDisposable again makes the interface call reach the new Dispose below; without it only
/// the base Dispose would run and the handlers would stay subscribed.
/// </summary>
public class LevelTests : GameTest, System.IDisposable
{
	private readonly List<string> m_Events = new List<string>();

	public LevelTests()
	{
		LevelManager.OnLevelLoaded += Loaded;
		LevelManager.OnPlayerStartingLevel += Starting;
		LevelManager.OnStartedClimbingMountain += Climbing;
		LevelManager.OnPlayerKilled += Killed;
		LevelManager.OnResurrectSequenceStarting += Resurrecting;
		LevelManager.OnPlayerResurrecting += Resurrected;
		LevelManager.OnInterAdRequested += InterAd;
		PickupManager.AllPickupsCollected += AllPickups;
	}

	public new void Dispose()
	{
		LevelManager.OnLevelLoaded -= Loaded;
		LevelManager.OnPlayerStartingLevel -= Starting;
		LevelManager.OnStartedClimbingMountain -= Climbing;
		LevelManager.OnPlayerKilled -= Killed;
		LevelManager.OnResurrectSequenceStarting -= Resurrecting;
		LevelManager.OnPlayerResurrecting -= Resurrected;
		LevelManager.OnInterAdRequested -= InterAd;
		PickupManager.AllPickupsCollected -= AllPickups;
		base.Dispose();
	}

	private void Loaded()
	{
		m_Events.Add("Loaded");
	}

	private void Starting()
	{
		m_Events.Add("Starting");
	}

	private void Climbing()
	{
		m_Events.Add("Climbing");
	}

	private void Killed(CauseOfDeath cause)
	{
		m_Events.Add("Killed " + cause);
	}

	private void Resurrecting()
	{
		m_Events.Add("Resurrecting");
	}

	private void Resurrected()
	{
		m_Events.Add("Resurrected");
	}

	private void InterAd()
	{
		m_Events.Add("InterAd");
	}

	private void AllPickups()
	{
		m_Events.Add("AllPickups");
	}

	private int Seen(string prefix)
	{
		return m_Events.Count(e => e.StartsWith(prefix));
	}

	private static PlayerController Player()
	{
		return Object.FindObjectOfType<PlayerController>();
	}

	private static void Grapple(string surface)
	{
		Player().GrappleConnected(Vector2.zero, Find<Transform>(surface).gameObject);
		Host.RunFrame();
	}

	[Fact]
	public void LevelWaitsForLateTapThenIntroAndClimb()
	{
		StartGame(Scenes.Level);
		LevelManager level = LevelManager.instance;
		Host.RunSeconds(0.4f);
		// A tap this early is ignored: a second later the level is still waiting, play time is 0,
		// and only Loaded and Starting have been raised.
		level.SkipWaitBeforeStartSequence();
		Host.RunSeconds(1f);
		Assert.Equal((GameState.LevelWaitBeforeStartSequence, 0f, Scenes.Level), (level.m_GameState, level.GetTimeBeenPlayingLevel(), P_GameManager.instance.m_GameData.m_LastPlayedLevelName));
		Assert.Equal(new[] { "Loaded", "Starting" }, m_Events);
		// A tap once the level is waiting starts the intro on the next frame.
		level.SkipWaitBeforeStartSequence();
		Host.RunFrame();
		Assert.Equal(GameState.LevelStartSequence, level.m_GameState);
		Host.RunSeconds(2.1f);
		Grapple("Pickup1");
		Host.RunSeconds(1f);
		Assert.Equal((GameState.Normal, 1), (level.m_GameState, Seen("Climbing")));
		// Play time counts from the grapple, not from the scene start.
		Assert.InRange(level.GetTimeBeenPlayingLevel(), 0.95f, 1.05f);
	}

	[Fact]
	public void KillsCountAndSlowDownButBroadcastOnce()
	{
		LevelManager level = Climb();
		Host.RunSeconds(1f);
		float played = level.GetTimeBeenPlayingLevel();
		Player().Kill(CauseOfDeath.HitHardByObject);
		// Repeated kills still count as deaths and send analytics and the failure sound each time,
		// but OnPlayerKilled is raised only for the first.
		Player().Kill(CauseOfDeath.Crushed);
		Player().Kill(CauseOfDeath.Crushed);
		Assert.Equal((GameState.DeathSequence, 3, 0), (level.m_GameState, level.m_NumDeathsThisLevel, Seen("InterAd")));
		Assert.Equal(new[] { "Killed HitHardByObject" }, m_Events.Where(e => e.StartsWith("K")));
		Assert.Equal(3, Analytics.s_EventsSent.Count(e => e.Key == "PlayerKilledNormal"));
		Assert.Equal(3, FMOD.Studio.EventInstance.s_Started.Count(e => e.path == "event:/FX/Level/LevelFailed"));
		// Death slows time to 0.65 and scales the fixed step the same way.
		Assert.Equal((0.65f, 0.01666667f * 0.65f), (Time.timeScale, Time.fixedDeltaTime));
		Host.RunSeconds(10.5f);
		// Play time stays frozen at its value from before the kill, and slow motion lasts past
		// 10.5 s.
		Assert.Equal((0.65f, played), (Time.timeScale, level.GetTimeBeenPlayingLevel()));
		Host.RunSeconds(0.5f);
		Assert.Equal((1f, 0.01666667f), (Time.timeScale, Time.fixedDeltaTime));
	}

	[Fact]
	public void DeathSkipWindowAndPauseKeepSlowMotion()
	{
		LevelManager level = Climb();
		Player().Kill(CauseOfDeath.Exploded);
		Host.RunSeconds(0.6f);
		// This skip comes too early and does not end slow motion.
		level.SkipDeathSequence();
		level.SetPauseState(true);
		Host.RunSeconds(1f);
		// Pausing sets time scale to 0; unpausing puts back 0.65, not 1.
		Assert.Equal(0f, Time.timeScale);
		level.SetPauseState(false);
		Host.RunFrame();
		Assert.Equal(0.65f, Time.timeScale);
		Host.RunSeconds(0.3f);
		// A later skip ends the death sequence and restores normal time.
		level.SkipDeathSequence();
		Host.RunFrame();
		Assert.Equal(1f, Time.timeScale);
	}

	[Fact]
	public void EndMarkerAndDebugFlagWithholdKillBroadcast()
	{
		LevelManager level = Climb();
		// With this flag set a kill still enters the death sequence, but it is not broadcast.
		Host.Set(level, "m_DebugIgnoreCrashes", true);
		Player().Kill(CauseOfDeath.HitSurfaceHard);
		Assert.Equal(GameState.DeathSequence, level.m_GameState);
		level.ReStartLevel();
		Grapple("Pickup1");
		Grapple("LevelEnd");
		Assert.Equal(GameState.SuckToEndMarkerSequence, level.m_GameState);
		Host.RunUntil(() => level.m_GameState == GameState.LevelEndSequence);
		// A kill during the level end sequence changes neither the state nor the event list.
		Player().Kill(CauseOfDeath.Crushed);
		Assert.Equal((GameState.LevelEndSequence, 0), (level.m_GameState, Seen("K")));
	}

	[Fact]
	public void ResurrectionKeepsImpactsRestartResetsThemButKeepsSavedPickups()
	{
		LevelManager level = Climb();
		PlayerController player = Player();
		player.InjuryCollision(5f);
		player.InjuryCollision(5f);
		Pickup pickup = Find<Pickup>("Pickup1");
		pickup.TouchedByPlayer();
		Host.RunSeconds(1f);
		player.Kill(CauseOfDeath.Crushed);
		level.ReStartLevelFromResurrection();
		// Skip(3) drops Loaded, Starting and Climbing from the first start.
		Assert.Equal(new[] { "Killed Crushed", "Resurrecting", "Starting", "Resurrected" }, m_Events.Skip(3));
		// Resurrection keeps the 2 impacts, counts one recovery, and returns to ReadyToStart at
		// normal speed.
		Assert.Equal((2, 1, GameState.ReadyToStart, 1f), (level.m_PlayerNumCollisionImpacts, level.m_NumRecoveriesTakenThisLevel, level.m_GameState, Time.timeScale));
		Assert.Equal((1, PickupState.Collected), (PickupManager.instance.m_NumLevelPickupsCollectedEver, pickup.m_PickupState));
		level.ReStartLevel();
		// A full restart clears the impacts and the play time, but the pickup stays collected
		// because it was saved.
		Assert.Equal((0, 1, 0f), (level.m_PlayerNumCollisionImpacts, PickupManager.instance.m_NumLevelPickupsCollectedEver, level.GetTimeBeenPlayingLevel()));
		Assert.Equal(PickupState.Collected, pickup.m_PickupState);
	}

	[Fact]
	public void CollectedPickupsAreSavedAndTheLastOneRaisesAllCollectedOnce()
	{
		StartGame(Scenes.Level);
		Host.RunFrame();
		// Collecting the middle pickup and then starting the level again shows it was saved.
		PickupManager.instance.m_LevelPickups[1].TouchedByPlayer();
		StartGame(Scenes.Level);
		Host.RunFrame();
		Pickup[] pickups = PickupManager.instance.m_LevelPickups;
		Assert.Equal(1, PickupManager.instance.m_NumLevelPickupsCollectedEver);
		Assert.Equal(new[] { PickupState.NotCollected, PickupState.Collected, PickupState.NotCollected }, pickups.Select(p => p.m_PickupState));
		pickups[0].TouchedByPlayer();
		// Touching an already collected pickup counts nothing, and the last pickup raises
		// AllPickups once.
		pickups[0].TouchedByPlayer();
		pickups[2].TouchedByPlayer();
		Assert.Equal((3, 1), (PickupManager.instance.m_NumLevelPickupsCollectedEver, Seen("AllPickups")));
	}

	[Fact]
	public void EndlessCountsSilentlyReloadsAndAsksForInterstitial()
	{
		StartGame(Scenes.EndlessBase);
		Host.RunFrame();
		LevelManager.instance.ReStartLevel();
		Host.RunSeconds(1f);
		// In endless mode a restart reloads the scene, so Loaded is seen twice.
		Assert.Equal((GameMode.Endless, 2), (LevelManager.instance.m_GameMode, Seen("Loaded")));
		P_EconomyManager.instance.m_NumPickupsInEachLevelTotal = 1;
		Pickup pickup = Object.FindObjectOfType<Pickup>();
		pickup.Initialise(0, PickupState.NotCollected);
		pickup.TouchedByPlayer();
		Assert.Equal((1, 0), (PickupManager.instance.m_NumLevelPickupsCollectedEver, Seen("AllPickups")));
		// The pickup counts, but AllPickups is not raised and nothing is saved to disk.
		Assert.False(System.IO.Directory.Exists(m_SaveFolder));
		for (int i = 0; i < 4; i++)
		{
			Player().Kill(CauseOfDeath.OutOfLevelBounds);
		}
		// Four kills give one interstitial request.
		Assert.Equal(1, Seen("InterAd"));
	}

	[Fact]
	public void NextPickupActiveOncePerPass()
	{
		StartGame(Scenes.Level);
		Random.InitState(3);
		HashSet<int> slots = new HashSet<int>();
		for (int pass = 0; pass < 8; pass++)
		{
			// In each group of three calls exactly one returns true.
			int[] trues = Enumerable.Range(0, 3).Where(i => PickupManager.instance.ShouldNextPickupBeActive()).ToArray();
			Assert.Single(trues);
			slots.Add(trues[0]);
		}
		// With seed 3 the true slot varies across the eight groups.
		Assert.True(slots.Count > 1);
	}

	[Fact]
	public void TimedChallengeFailsPastItsLimit()
	{
		LevelManager level = Climb();
		// Sets a 1 second timed challenge, which the restart picks up.
		P_GameManager.instance.m_GameData.m_LevelDataDict[Scenes.Level].m_CurrentChallenge = new Challenge { m_ChallengeType = ChallengeType.Timed, m_Difficulty = 2, m_Limit = 1f };
		level.ReStartLevel();
		Grapple("Pickup1");
		Host.RunSeconds(0.9f);
		// At 0.9 s the limit has not run out, so no kill yet.
		Assert.Equal(0, Seen("K"));
		Host.RunSeconds(0.2f);
		IDictionary<string, object> sent = Analytics.s_EventsSent.Last().Value;
		// The last analytics event carries the challenge type and difficulty.
		Assert.Equal(new object[] { ChallengeType.Timed, 2 }, new[] { sent["ChallengeType"], sent["ChallengeDifficulty"] });
		Assert.Equal(1, Seen("Killed ChallengeFailed"));
	}

	[Fact]
	public void FpsIsMeasuredAndAveraged()
	{
		StartGame(Scenes.Level);
		Host.RunSeconds(2f);
		Host.frameTime = 1f / 30f;
		Host.RunSeconds(2f);
		Host.frameTime = 1f / 60f;
		Assert.InRange(LevelManager.instance.GetCurrentFPS(), 29f, 31f);
		// 2 s at 60 fps then 2 s at 30 fps give 180 frames over 4 s, which is 45 fps, inside this
		// range.
		Assert.InRange(LevelManager.instance.GetAverageFPS(), 40f, 47f);
	}
}
