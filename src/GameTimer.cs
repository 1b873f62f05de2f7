/*
 * Accumulates scaled play time across pauses. Begin zeroes the total and opens a span, Pause and
 * Stop bank the open span, Resume opens a new one, and GetTime adds any open span to the banked
 * total.
 */
using UnityEngine;

/// <summary>
/// Counts the seconds of play (scaled time) while running.
/// </summary>
public class GameTimer : MonoBehaviour
{
	private float m_TimeCounted;
	private float m_TimeLastResumed;
	private bool m_Running;

	public void Begin()
	{
		m_TimeCounted = 0.0f;
		m_TimeLastResumed = Time.time;
		m_Running = true;
	}

	public void Pause()
	{
		if (m_Running)
		{
			m_TimeCounted += Time.time - m_TimeLastResumed;
			m_Running = false;
		}
	}

	public void Resume()
	{
		if (!m_Running)
		{
			m_TimeLastResumed = Time.time;
			m_Running = true;
		}
	}

	public void Stop()
	{
		Pause();
	}

	public float GetTime()
	{
		if (m_Running)
		{
			// Begin at 10 s, Pause at 15 banks 5, then Resume at 20 and a read at 23 gives 5 + 3 =
			// 8.
			return m_TimeCounted + Time.time - m_TimeLastResumed;
		}
		return m_TimeCounted;
	}
}
