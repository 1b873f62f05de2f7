/*
 * Wraps FMOD Studio event instances behind one lazily created instance. PlayEvent builds and
 * starts an instance from an event path and returns it. The caller then holds that handle for
 * IsPlaying, for UpdateEventParameter (fed a SoundManagerParameter name and value) and for
 * StopEvent.
 */
using FMOD.Studio;
using UnityEngine;

/// <summary>
/// Plays FMOD events.
/// </summary>
public class SoundManager
{
	public static SoundManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new SoundManager();
			}
			return _instance;
		}
	}

	private static SoundManager _instance = null;

	public EventInstance PlayEvent(string eventPath, Transform source)
	{
		EventInstance eventInstance = new EventInstance(eventPath);
		eventInstance.start();
		// Nothing here keeps the instance, so the returned handle is the only way to reach this
		// sound later.
		return eventInstance;
	}

	public bool IsPlaying(EventInstance eventInstance)
	{
		return eventInstance.isPlaying;
	}

	public void UpdateEventParameter(EventInstance eventInstance, SoundManagerParameter parameter)
	{
		eventInstance.setParameterValue(parameter.m_Name, parameter.m_Value);
	}

	public void StopEvent(EventInstance eventInstance, bool allowFadeOut)
	{
		eventInstance.stop();
	}
}

public class SoundManagerParameter
{
	public string m_Name;
	public float m_Value;

	public SoundManagerParameter(string name, float value)
	{
		m_Name = name;
		m_Value = value;
	}
}
