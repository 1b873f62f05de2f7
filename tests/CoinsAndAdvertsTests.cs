/*
 * Plays the game through Host's simulated frames and seconds to check coins, adverts and revives:
 * the credit counter's coin rain, count-up, count-down and failed-purchase flashes, the advert
 * button's flat bonus and multiplier, the fake advert's real-time countdown, and when the fail
 * menu offers, refuses or grants a revive. Each test starts a scene through StartGame, drives it
 * with Host.RunFrame, RunSeconds or RunUntil, and reads on-screen state through Find, so each wait
 * is sized to cover a game timing. Started sounds are read from Sound.s_Started and log lines from
 * m_Log once the action has run.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Make;
using Sound = FMOD.Studio.EventInstance;

public class CoinsAndAdvertsTests : GameTest
{
	/// <summary>
	/// Filled by Record only while a test has it hooked to Application.logMessageReceived, so it
	/// holds just the lines logged in that span.
	/// </summary>
	private readonly List<string> m_Log = new List<string>();

	private static int Credits()
	{
		return P_GameManager.instance.m_GameData.m_NumCredits;
	}

	private void Record(string text, string stack, LogType type)
	{
		m_Log.Add(text);
	}

	private static bool Shown(string group)
	{
		return Find<UIGroup>(group).m_GroupActive;
	}

	private static void Press(string button)
	{
		Find<Button>(button).onClick.Invoke();
	}

	/// <summary>
	/// The challenge is stored after the scene starts and before any frame runs. The 0.6 seconds
	/// then pass before the start sequence's wait is skipped.
	/// </summary>
	private void StartLevel(string scene, Challenge challenge = null)
	{
		StartGame(scene);
		if (challenge != null)
		{
			P_GameManager.instance.m_GameData.m_LevelDataDict[scene].m_CurrentChallenge = challenge;
		}
		Host.RunSeconds(0.6f);
		LevelManager.instance.SkipWaitBeforeStartSequence();
	}

	/// <summary>Grapples on when ready, climbs and, unless told not to, falls.</summary>
	private PlayerController Climb(float height, bool fall = true)
	{
		// Play can start only in ReadyToStart, so it waits for that state before grappling. The
		// first frame applies the grapple and the second the raised position; the raise sets the
		// height later shown as "25m".
		PlayerController player = Object.FindObjectOfType<PlayerController>();
		Host.RunUntil(() => LevelManager.instance.m_GameState == GameState.ReadyToStart);
		player.GrappleConnected(Vector2.zero, player.gameObject);
		Host.RunFrame();
		player.m_RigidBody.position += new Vector2(0f, height);
		Host.RunFrame();
		if (fall)
		{
			player.Kill(CauseOfDeath.OutOfLevelBounds);
		}
		return player;
	}

	[Fact]
	public void AwardRainsCoinsThenCountsUp()
	{
		StartGame(Scenes.Menu);
		Text counter = Find<Text>("NumCredits"), processed = Find<Text>("CreditsBeingProcessed");
		ParticleSystem rain = Find<ParticleSystem>("RainingCoins");
		P_EconomyManager.instance.AwardCredits(1000, true);
		Host.RunFrame();
		// Awarding with the rain flag on starts a 3-second burst at 200 coins per second.
		Assert.Equal((3f, 200f, true), (rain.main.duration, rain.emission.rateOverTime, rain.isPlaying));
		// The counter still reads "0" 3.7 s after the award, so the count-up waits at least that
		// long after the rain begins.
		Host.RunSeconds(3.7f);
		Assert.Equal("0", counter.text);
		Host.RunUntil(() => counter.text != "0");
		Host.RunFrame();
		// The first counting frame has already moved the counter to 12 and shows the award as "+
		// 1000".
		Assert.Equal(("12", "+ 1000"), (counter.text, processed.text));
		Host.RunSeconds(3f);
		// Three seconds later the counter has finished and the processed text has faded out.
		Assert.Equal(("1000", 0f), (counter.text, processed.alpha));
		Assert.Contains(Sound.s_Started, s => s.path == "event:/FX/UI/AwardCoins");
	}

	[Fact]
	public void SetDirectlyStopsTheCountWithItsRainAndBadValuesAreRefused()
	{
		StartGame(Scenes.Menu);
		CreditsDisplay display = Find<CreditsDisplay>("CreditsDisplay");
		ParticleSystem rain = Find<ParticleSystem>("RainingCoins");
		display.UpdateCreditsValue(500, false, true);
		Host.RunFrames(3);
		Sound rainSound = Sound.s_Started.Find(s => s.path == "event:/FX/UI/WinCoins");
		Assert.True(rain.isPlaying);
		// Setting a value directly stops the running rain and sets the rain sound's "stop"
		// parameter to 1.
		display.SetCreditValueDirectly(7);
		Assert.Equal((false, 1f), (rain.isPlaying, rainSound.parameters["stop"]));
		int sounds = Sound.s_Started.Count;
		// Neither the value already shown nor a negative value starts a sound or changes the
		// counter; each only logs a warning.
		display.UpdateCreditsValue(7);
		display.UpdateCreditsValue(-1);
		Host.RunSeconds(4f);
		Assert.Equal(("7", sounds), (Find<Text>("NumCredits").text, Sound.s_Started.Count));
		Assert.Contains(m_Warnings, w => w.Contains("current value anyway"));
		Assert.Contains(m_Warnings, w => w.Contains("negative value: -1"));
	}

	[Fact]
	public void SpendCountsDownAndFailedPurchaseFlashes()
	{
		StartGame(Scenes.Menu);
		Text counter = Find<Text>("NumCredits");
		P_EconomyManager.instance.AwardCredits(1000, false);
		Host.RunSeconds(5f);
		// Switched off before spending, since the count-down's first frame is expected to show
		// 996.
		P_GameManager.instance.m_HighFrameRateMode = false;

		Assert.True(P_EconomyManager.instance.SpendCredits(300));
		Host.RunUntil(() => counter.text != "1000");
		Assert.Equal(("996", "- 300"), (counter.text, Find<Text>("CreditsBeingProcessed").text));
		Host.RunSeconds(2f);
		Assert.Equal("700", counter.text);
		Assert.Contains(Sound.s_Started, s => s.path == "event:/FX/UI/SpendCoins");

		Assert.False(P_EconomyManager.instance.SpendCredits(800));
		int dips = 0;
		float last = 1f;
		// Counts falls of the counter's alpha through 0.5; the refused 800-credit spend makes
		// three such dips within 70 frames and leaves alpha at 1 and credits at 700.
		for (int i = 0; i < 70; i++)
		{
			Host.RunFrame();
			dips += counter.alpha < 0.5f && last >= 0.5f ? 1 : 0;
			last = counter.alpha;
		}
		Assert.Equal((3, 1f, 700), (dips, last, Credits()));
	}

	[Fact]
	public void AdButtonAwardsTheFlatBonus()
	{
		StartGame(Scenes.Menu);
		AdButton button = Object.FindObjectOfType<AdButton>();
		// Initialise(0) gets the flat bonus of 25 rather than a multiplier.
		button.Initialise(0);
		Assert.Equal((true, true, "25"), (button.m_GroupActive, Shown("AdditionalCoins"), Find<Text>("NumAdditionalCoins").text));
		button.GetComponent<Button>().onClick.Invoke();
		Assert.False(button.m_GroupActive);
		Host.RunSeconds(3.1f);
		Assert.Equal(25, Credits());
	}

	[Fact]
	public void MultiplierAboveThresholdAndFailureShowsButtonAgain()
	{
		StartGame(Scenes.Menu);
		AdButton button = Object.FindObjectOfType<AdButton>();
		Button press = button.GetComponent<Button>();
		P_EconomyManager.instance.m_ChanceOfMultiplier = 1f;
		button.Initialise(50);
		Assert.True(Shown("AdditionalCoins"));

		// An interstitial attempt just before makes the next advert this button plays fail, and
		// the button is shown again.
		P_AdManager.instance.AttemptToPlayAd(null, AdType.Interstitial);
		button.Initialise(51);
		// Initialise(51), one above the 50 that still gave the flat bonus, shows the multiplier
		// with its chance set to 1.
		Assert.Equal((false, false, true, "X3"), (button.m_GroupActive, Shown("AdditionalCoins"), Shown("MultiplierOnCoins"), Find<Text>("CoinMultiplier").text));
		press.onClick.Invoke();
		Assert.True(button.m_GroupActive);

		Host.RunSeconds(3.1f);
		press.onClick.Invoke();
		Host.RunSeconds(3.1f);
		Assert.Equal(102, Credits());
	}

	[Fact]
	public void FakeAdvertCountsDownInRealTime()
	{
		StartGame(Scenes.Level);
		FakeAdvert advert = Find<FakeAdvert>("FakeAdvert");
		Text countdown = Find<Text>("CountdownText");
		AdResult? result = null;
		// With time scale 0 only real time passes, yet the countdown runs from "3" through "1" and
		// finishes, giving Watched.
		Time.timeScale = 0f;
		P_AdManager.instance.AttemptToPlayAd(r => result = r, AdType.Resurrect);
		Assert.Equal((true, "3"), (advert.m_GroupActive, countdown.text));
		Host.RunSeconds(2f);
		Assert.Equal((true, "1"), (advert.m_GroupActive, countdown.text));
		Host.RunSeconds(1.1f);
		Assert.Equal((false, AdResult.Watched), (advert.m_GroupActive, result));
	}

	[Fact]
	public void KillOffersAReviveThatRevives()
	{
		StartLevel(Scenes.Level);
		Climb(28f);
		// A 28 m fall offers a revive whose countdown starts at "5".
		Assert.True(Shown("FailMenu") && Shown("Resurrect") && Shown("RecoveryCountdown"));
		Assert.Equal("5", Find<Text>("RecoveryCountdownText").text);
		Press("ResurrectButton");
		Host.RunSeconds(3.1f);
		Assert.Equal((1, GameState.ReadyToStart, false), (LevelManager.instance.m_NumRecoveriesTakenThisLevel, LevelManager.instance.m_GameState, Shown("FailMenu")));
	}

	[Fact]
	public void CountdownFallsThroughAndFailedAdvertShowsMenu()
	{
		StartLevel(Scenes.Level);
		PlayerController player = Climb(5f, false);
		// After 30 seconds of play, a crush following a 5 m climb is still offered a revive, where
		// a 10 m fall alone is refused below.
		Host.RunSeconds(30f);
		player.Kill(CauseOfDeath.Crushed);
		Assert.True(Shown("Resurrect"));
		// At 4.5 s the countdown reads "1"; one more second lets it run out, leaving the
		// normal-mode menu without the revive.
		Host.RunSeconds(4.5f);
		Assert.Equal("1", Find<Text>("RecoveryCountdownText").text);
		Host.RunSeconds(1f);
		Assert.Equal((false, true), (Shown("Resurrect"), Shown("NormalModeOnly")));

		Press("RestartButton");
		// Restarting puts the player back at a height of 2.
		Assert.Equal(2f, player.m_RigidBody.position.y);
		Climb(25f);
		P_AdManager.instance.AttemptToPlayAd(null, AdType.Interstitial);
		Press("ResurrectButton");
		Assert.Equal((true, false, true), (Shown("FailMenu"), Shown("Resurrect"), Shown("NormalModeOnly")));

		Press("MenuButton");
		Assert.True(LevelManager.instance.IsGamePaused());
		Host.RunFrames(2);
		Assert.Equal((Scenes.Menu, 1f), (Util.GetCurrentSceneNameKey(), Time.timeScale));
	}

	[Fact]
	public void ReviveRefusedBelowThresholdsAndAfterRecentRevive()
	{
		StartLevel(Scenes.Level);
		// Ten metres is below the height a revive needs.
		Climb(10f);
		Assert.False(Shown("Resurrect"));
		Press("RestartButton");
		Climb(25f);
		Press("ResurrectButton");
		Host.RunSeconds(3.1f);

		// With no recent-advert window, 25 m since the revive is under its 30 m.
		Host.Set(P_AdManager.instance, "m_TimeWithinWhichResurrectAdWatchedRecently", 0f);
		Climb(25f);
		Assert.False(Shown("Resurrect"));

		// A 60-second window counts the revive watched moments ago as recent, so even after a
		// restart a 25 m fall is refused.
		Host.Set(P_AdManager.instance, "m_TimeWithinWhichResurrectAdWatchedRecently", 60f);
		Press("RestartButton");
		Climb(25f);
		Assert.False(Shown("Resurrect"));
	}

	[Fact]
	public void FailedChallengeShowsReasonAndRefusesFirst()
	{
		StartLevel(Scenes.Level, new Challenge { m_ChallengeType = ChallengeType.Timed, m_Limit = 1f });
		Climb(5f, false);
		Application.logMessageReceived += Record;
		// The 1-second time limit runs out; the fail is reported as a failed challenge with no log
		// line about time played.
		Host.RunSeconds(1.5f);
		Application.logMessageReceived -= Record;
		Assert.Equal((true, false, "Out of time!"), (Shown("ChallengeOnly"), Shown("Resurrect"), Find<Text>("ChallengeFailReasonText").text));
		Assert.Contains("Not allowing recovery: failed challenge", m_Log);
		Assert.DoesNotContain(m_Log, l => l.Contains("Time playing"));
	}

	[Fact]
	public void EndlessAllowsOneReviveThenLeaves()
	{
		int leaderboards = 0;
		FailMenu.FailMenuAction count = () => leaderboards++;
		StartLevel(Scenes.EndlessBase);
		Climb(25f);
		Assert.Equal((true, true, "25m", "0m"), (Shown("EndlessOnly"), Shown("Resurrect"), Find<Text>("HeightClimbedText").text, Find<Text>("HeightClimbedBestText").text));
		// The handler is attached only around the press, so the count shows the leaderboard button
		// raised the event exactly once.
		FailMenu.OnShowExternalLeaderboard += count;
		Press("LeaderboardButton");
		FailMenu.OnShowExternalLeaderboard -= count;
		Assert.Equal(1, leaderboards);

		Press("ResurrectButton");
		Host.RunSeconds(3.1f);
		Application.logMessageReceived += Record;
		// Endless allows one revive: the second fall is refused with an "exceeded" reason and
		// three frames later the menu scene is loaded.
		Climb(25f);
		Application.logMessageReceived -= Record;
		Assert.False(Shown("Resurrect"));
		Assert.Contains(m_Log, l => l.StartsWith("Not allowing recovery: exceeded"));
		Host.RunFrames(3);
		Assert.Equal(Scenes.Menu, Util.GetCurrentSceneNameKey());
	}
}
