/*
 * Checks endless mode end to end: which sub-scenes stream in as the player climbs, where the
 * bounds volumes follow, how height and attempts are measured, when a best height is announced and
 * stored, and what the menu and leaderboard show afterwards. StartReady seeds UnityEngine.Random
 * before the base scene starts, so each seed replays the same sub-scene choices. Watching hooks
 * EndlessModeManager's static events into the recording lists only for the test body, and always
 * unhooks them in finally. Any test that reads m_Loaded, m_Markers, m_Stages, m_StageAt, m_Beaten
 * or m_Stored must run its steps inside Watching.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class EndlessTests : GameTest
{
	/// <summary>
	/// Sub-scene names in the order OnSubSceneLoaded reported them; m_Markers runs in parallel, so
	/// m_Markers[i] is the EndlessEndMarker position of m_Loaded[i].
	/// </summary>
	private readonly List<string> m_Loaded = new List<string>();
	private readonly List<Vector3> m_Markers = new List<Vector3>();
	private readonly List<int> m_Stages = new List<int>();
	/// <summary>
	/// m_StageAt[k] is m_Loaded.Count at the moment stage m_Stages[k] was raised, which lets the
	/// test measure how many sub-scenes load between stages.
	/// </summary>
	private readonly List<int> m_StageAt = new List<int>();
	private readonly List<float> m_Beaten = new List<float>();
	private readonly List<float> m_Stored = new List<float>();
	private PlayerController m_Player;

	private static EndlessModeManager Manager
	{
		get
		{
			return EndlessModeManager.instance;
		}
	}

	[Fact]
	public void ClimbingSwapsSubScenesTrailsTheVolumesAndRaisesEachStageOnce()
	{
		Watching(() =>
		{
			StartReady(3);
			// Two sub-scenes are in place before any climbing starts.
			Assert.True(Host.RunUntil(() => m_Loaded.Count == 2));
			Grapple();
			// Each move to 1 above the next end marker loads exactly one more sub-scene, so after
			// 7 moves n is 9.
			for (int i = 0; i < 7; i++)
			{
				MoveTo(m_Markers[i].y + 1f);
				Assert.True(Host.RunUntil(() => m_Loaded.Count == i + 3));
			}
			int n = m_Loaded.Count;
			// No sub-scene may repeat either of the two loaded just before it.
			for (int i = 2; i < n; i++)
			{
				Assert.DoesNotContain(m_Loaded[i], m_Loaded.GetRange(i - 2, 2));
			}
			IEnumerable<string> loaded = Scenes.EasySubScenes.Concat(Scenes.HardSubScenes).Where(s => SceneManager.GetSceneByName(s).IsValid());
			// Only the newest three sub-scenes stay loaded as valid scenes; older ones have been
			// unloaded.
			Assert.Equal(m_Loaded.Skip(n - 3).OrderBy(s => s), loaded.OrderBy(s => s));
			// With n = 9 the out-of-bounds volume sits 20 below marker 6, the oldest sub-scene
			// still loaded, and the bottom anchor sits at marker 5.
			Assert.Equal(m_Markers[n - 3] + new Vector3(0f, -20f, 0f), Make.Find<OutOfBoundsCheck>("OutOfBoundsCheck").transform.position);
			Assert.Equal(m_Markers[n - 4], Make.Find<Transform>("BottomOfMountainAnchor").position);
			// After the predefined stages, a new stage every m_NumLevelsToSpawn (2) loads.
			Assert.Equal(new[] { 1, 2, 3 }, m_Stages);
			Assert.Equal(new[] { 2, 2 }, new[] { m_StageAt[1] - m_StageAt[0], m_StageAt[2] - m_StageAt[1] });
			// This climb passes the bonus minimum height, while the 7 m reached in the height test
			// does not.
			Assert.True(Manager.ShouldWeAwardBonusForReachingMinHeight());
		});
	}

	[Fact]
	public void FirstTwoSubScenesAreDistinctAndJoinedTheFirstNeverMirrored()
	{
		Watching(() =>
		{
			bool mirrored = false;
			// Eight seeds are tried so at least one of them mirrors the second sub-scene.
			for (int seed = 0; seed < 8; seed++)
			{
				m_Loaded.Clear();
				m_Markers.Clear();
				StartReady(seed);
				Assert.True(Host.RunUntil(() => m_Loaded.Count == 2));
				Transform first = Root(m_Loaded[0]), second = Root(m_Loaded[1]);
				Assert.NotEqual(m_Loaded[0], m_Loaded[1]);
				// The first sub-scene keeps x scale 1; only the second may be flipped.
				Assert.Equal(1f, first.localScale.x);
				// The second sub-scene is joined at the first one's end marker, with its
				// ActionTrigger switched on.
				Assert.Equal(m_Markers[0], second.position);
				Assert.True(second.GetComponentInChildren<ActionTrigger>().enabled);
				mirrored |= second.localScale.x < 0f;
			}
			Assert.True(mirrored);
		});
	}

	[Fact]
	public void HeightIsFromTheFirstClimbsStartNeverBelowZeroAndEachClimbIsAnAttempt()
	{
		StartReady(1);
		// The grapple at 5 marks the climb's start, so heights are measured from 5.
		MoveTo(5f);
		Grapple();
		MoveTo(12f);
		Assert.Equal(7f, Manager.m_CurrentHeight);
		MoveTo(2f);
		// At 2 the raw difference is -3, clamped to 0, while the attempt's maximum keeps 7.
		Assert.Equal(0f, Manager.m_CurrentHeight);
		Assert.Equal(7f, Manager.m_MaxHeightReachedThisAttempt);
		Assert.False(Manager.ShouldWeAwardBonusForReachingMinHeight());

		LevelManager.instance.ReStartLevelFromResurrection();
		Host.RunFrame();
		Grapple();
		// After a resurrection the height is still measured from the first climb's start: 9 - 5 =
		// 4.
		MoveTo(9f);
		Assert.Equal(4f, Manager.m_CurrentHeight);
		Assert.Equal(2, P_GameManager.instance.m_GameData.m_NumTimesAttemptedEndlessMountain);
	}

	[Fact]
	public void BeatingTheStoredBestIsAnnouncedOnceAndOnlyABetterHeightIsStored()
	{
		Watching(() =>
		{
			StartReady(1);
			Grapple();
			MoveTo(20f);
			// Storing at 20 with no earlier best announces and stores 20.
			Manager.StoreNewMaxHeightIfBeatBest();
			// Passing the just-stored 20 again at 25 and 28 raises no second announcement.
			MoveTo(25f);
			MoveTo(28f);
			// A saved best of 50 is above the 28 reached, so the second store call must neither
			// store nor announce.
			P_GameManager.instance.m_GameData.m_EndlessModeMaxHeightClimbed = 50f;
			Manager.StoreNewMaxHeightIfBeatBest();
		});
		// No best was stored while climbing to 20, so only passing 20 is announced.
		Assert.Equal(new[] { 20f }, m_Beaten);
		Assert.Equal(new[] { 20f }, m_Stored);
		Assert.Equal(50f, P_GameManager.instance.m_GameData.m_EndlessModeMaxHeightClimbed);
	}

	[Fact]
	public void EndOfRunStoresSavesAndGoesToTheMenuThatCountsItUpOnceAndWhoseBoardShowsWholeMetres()
	{
		StartReady(1);
		P_GameManager.instance.m_GameData.m_EndlessMountainUnlocked = true;
		Grapple();
		MoveTo(23.75f);
		// Falling out of bounds ends the run, which saves and loads the menu.
		m_Player.Kill(CauseOfDeath.OutOfLevelBounds);
		Assert.True(Host.RunUntil(() => SceneManager.GetSceneByName(Scenes.Menu).IsValid()));
		Assert.Contains("\"m_EndlessModeMaxHeightClimbed\":23.75", File.ReadAllText(Path.Combine(m_SaveFolder, "GameData.json")));
		string board = Output(() => Make.Find<Button>("LeaderboardButton").onClick.Invoke());
		// The leaderboard prints 23.75 cut down to 23, while the menu panel shows it rounded to
		// 24m.
		Assert.Contains("player-0001  23" + Environment.NewLine, board);

		// A first best pops the completed badge in, then counts up from the old best of 0.
		for (int load = 0; load < 2; load++)
		{
			Text height = Make.Find<Text>("HeightClimbedText");
			List<string> shown = new List<string> { height.text };
			Host.RunFrames(2);
			// Two frames in, a LevelCompleted scale below 1 means its pop-in animation is running.
			bool popped = Make.Find<UIGroup>("LevelCompleted").transform.localScale.x < 1f;
			// Collects each new height text until no further change arrives within RunUntil's 2
			// second limit.
			while (Host.RunUntil(() => height.text != shown.Last(), 2f))
			{
				shown.Add(height.text);
			}
			Assert.Equal(load == 0, popped);
			// The first load starts on the final 24m, then counts up from 0 in steps of 2; the
			// reload only shows 24m, so the count-up runs once.
			Assert.Equal(load == 0 ? new[] { "24m", "0m", "2m" } : new[] { "24m" }, shown.Take(3));
			Assert.Equal("24m", shown.Last());
			P_GameManager.instance.LoadNewScene(Scenes.Menu, false);
			Host.RunFrame();
		}
	}

	[Fact]
	public void FailMenusLeaderboardButtonWarnsUntilSignedInThenShowsTheBoard()
	{
		StartGame(Scenes.EndlessBase);
		Button button = Make.Find<Button>("LeaderboardButton");
		m_Warnings.Clear();
		// The first click comes before sign-in finishes and only logs a warning.
		button.onClick.Invoke();
		Assert.Contains(m_Warnings, w => w.Contains("not authenticated"));
		m_Warnings.Clear();
		// One frame later sign-in is done, and the same button prints the board with no warning.
		Host.RunFrame();
		Assert.Contains("Showing leaderboard UI", Output(() => button.onClick.Invoke()));
		Assert.Empty(m_Warnings);
	}

	private void Watching(Action test)
	{
		// The events are static, so handlers left attached would keep recording into a finished
		// test's lists.
		EndlessModeManager.OnSubSceneLoaded += Loaded;
		EndlessModeManager.OnMovedToNextStage += Staged;
		EndlessModeManager.OnBeatPreviousHeight += m_Beaten.Add;
		EndlessModeManager.OnFinishedLevelBeatingPreviousBestHeight += m_Stored.Add;
		try
		{
			test();
		}
		finally
		{
			EndlessModeManager.OnSubSceneLoaded -= Loaded;
			EndlessModeManager.OnMovedToNextStage -= Staged;
			EndlessModeManager.OnBeatPreviousHeight -= m_Beaten.Add;
			EndlessModeManager.OnFinishedLevelBeatingPreviousBestHeight -= m_Stored.Add;
		}
	}

	private void Loaded(string sceneName)
	{
		m_Loaded.Add(sceneName);
		m_Markers.Add(Root(sceneName).GetComponentInChildren<EndlessEndMarker>().transform.position);
	}

	private void Staged(int stage)
	{
		m_Stages.Add(stage);
		// Records how many sub-scenes were loaded when this stage was raised.
		m_StageAt.Add(m_Loaded.Count);
	}

	private static Transform Root(string sceneName)
	{
		// Takes the scene's first root object as the sub-scene's root transform, for both position
		// and mirroring checks.
		return SceneManager.GetSceneByName(sceneName).GetRootGameObjects()[0].transform;
	}

	private void StartReady(int seed)
	{
		UnityEngine.Random.InitState(seed);
		StartGame(Scenes.EndlessBase);
		m_Player = UnityEngine.Object.FindObjectOfType<PlayerController>();
		Assert.True(Host.RunUntil(() => LevelManager.instance.m_GameState == GameState.ReadyToStart));
	}

	private void Grapple()
	{
		// Grappling onto BottomOfMountain at the player's own position is what starts the climb.
		m_Player.GrappleConnected(m_Player.m_RigidBody.position, Make.Find<Transform>("BottomOfMountain").gameObject);
		Host.RunFrame();
	}

	private void MoveTo(float y)
	{
		// Places the player at x 0 and height y, then runs a frame so the manager reads the new
		// height.
		m_Player.m_RigidBody.position = new Vector2(0f, y);
		Host.RunFrame();
	}

	private static string Output(Action action)
	{
		TextWriter console = Console.Out;
		StringWriter output = new StringWriter();
		// Console output is captured in a StringWriter; finally restores the old writer even if
		// the action throws.
		Console.SetOut(output);
		try
		{
			action();
		}
		finally
		{
			Console.SetOut(console);
		}
		return output.ToString();
	}
}
