/*
 * Shows an overlay with a per-second countdown whenever P_AdManager raises its fake-ad event, and
 * hides it once the time runs out.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class FakeAdvert : UIGroup
{

	[SerializeField] private Text m_Text_Countdown;

	protected override void Start()
	{
		base.Start();
		P_AdManager.OnFakeAdStarting += HandleEventFakeAdStarted;
	}
	
	void OnDestroy()
	{
		P_AdManager.OnFakeAdStarting -= HandleEventFakeAdStarted;
	}
	
	private void HandleEventFakeAdStarted(float TimeForAdToComplete)
	{		
		StartCoroutine("CR_FakeAdRunCountdown", TimeForAdToComplete);
	}
	
	private IEnumerator CR_FakeAdRunCountdown(float TimeForAdToComplete)
	{
		SetActiveState(true);
		float timeRemaining = TimeForAdToComplete;
		while (timeRemaining > 0)
		{
			m_Text_Countdown.text = timeRemaining.ToString();
			// Real-time waits keep the countdown going regardless of the game's time scale; for
			// example, 2.5 shows 2.5, 1.5, 0.5, then hides.
			yield return new WaitForSecondsRealtime(1.0f);
			timeRemaining--;
		}
		SetActiveState(false);
	}
}
