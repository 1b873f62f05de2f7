/*
 * A single persistent instance that forwards custom events to Unity Analytics.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

public class P_AnalyticsManager : MonoBehaviour
{
	public static P_AnalyticsManager instance
	{
		get
		{
			return _instance;
		}
	}

	private static P_AnalyticsManager _instance = null;

	void Awake()
	{
		if (_instance != null && _instance != this)
		{
			Destroy(gameObject);
			return;
		}

		_instance = this;
		DontDestroyOnLoad(gameObject);
	}

	/// <summary>
	/// Sends the event with its parameters and the level's name.
	/// </summary>
	public void LevelEvent(string eventName, Dictionary<string, object> eventParameters, LevelData levelData)
	{
		// Writes into the caller's own dictionary and replaces any LevelName already there, so a
		// dictionary reused for another level gets that level's name.
		eventParameters["LevelName"] = levelData.m_LevelName;
		Analytics.CustomEvent(eventName, eventParameters);
	}
}
