using System;
using System.Collections.Generic;
using System.IO;
using AppStore;
using UnityEngine;
using Xunit;

// The stand-in engine is one world per process, so the tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game afresh in one of the example's scenes, with a save folder of its own, and
/// keeps the warnings and errors logged.
/// </summary>
public abstract class GameTest : IDisposable
{
	protected readonly string m_SaveFolder = Path.Combine(Path.GetTempPath(), "climb-test-" + Guid.NewGuid().ToString("N"));
	protected readonly List<string> m_Warnings = new List<string>();

	protected GameTest()
	{
		Application.logMessageReceived += HandleLog;
		UnityEngine.Analytics.Analytics.s_EventsSent.Clear();
		FMOD.Studio.EventInstance.s_Started.Clear();
	}

	protected void StartGame(string firstScene)
	{
		Scenes.StartGame(firstScene, m_SaveFolder);
	}

	/// <summary>Starts the level, taps through its start and grapples onto the mountain.</summary>
	protected LevelManager Climb()
	{
		StartGame(Scenes.Level);
		Host.RunSeconds(0.6f);
		LevelManager.instance.SkipWaitBeforeStartSequence();
		Host.RunSeconds(2.2f);
		UnityEngine.Object.FindObjectOfType<PlayerController>().GrappleConnected(Vector2.zero, Make.Find<Transform>("Pickup1").gameObject);
		Host.RunFrame();
		return LevelManager.instance;
	}

	private void HandleLog(string condition, string stackTrace, LogType type)
	{
		if (type != LogType.Log)
		{
			m_Warnings.Add(condition);
		}
	}

	public void Dispose()
	{
		Application.logMessageReceived -= HandleLog;
		Host.Reset();
		BillingStore.AcceptPaymentsForTesting(false);
		if (Directory.Exists(m_SaveFolder))
		{
			Directory.Delete(m_SaveFolder, true);
		}
	}
}
