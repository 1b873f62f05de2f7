/*
 * Also keeps the advert counters the game consults: deaths since the last interstitial, and
 * resurrect adverts played this level along with the real time the last one finished.
 * AttemptToPlayAd allows one advert at a time and reports each result to the caller's handler, if
 * one is given. A single persistent instance survives scene loads, and later copies destroy
 * themselves.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// No ad network runs in this build: every advert is the game's own fake advert, which plays for
/// m_FakeAdLength seconds of real time and is then reported watched.
/// </summary>
public class P_AdManager : MonoBehaviour
{
	public delegate void DelOnAdFinished(AdResult result);

	public delegate void AdManagerFakeAdAction(float timeForAdToComplete);
	public static event AdManagerFakeAdAction OnFakeAdStarting;

	public static P_AdManager instance
	{
		get
		{
			return _instance;
		}
	}

	private static P_AdManager _instance = null;

	[SerializeField] private float m_FakeAdLength = 3.0f;
	[SerializeField] private float m_TimeWithinWhichResurrectAdWatchedRecently = 60.0f;
	[SerializeField] private int m_NumDeathsBeforeInterstitialAd = 3;

	public int m_NumTimesToAllowResurrectEndlessMode = 1;
	public float m_DistBeyondWhichShouldShowRecoveryAdFromStart = 20.0f;
	public float m_DistBeyondWhichShouldShowRecoveryAdFromLastRecover = 30.0f;
	public float m_GameplayTimeAfterWhichAlwaysGiveRecoveryOption = 30.0f;

	public int m_NumResurrectAdsPlayedThisLevel { get; private set; }

	private float m_TimeLastResurrectAdWatched;
	private int m_NumDeathsSinceLastInterstitialAd;
	private bool m_AdPlaying;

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

	void Start()
	{
		LevelManager.OnLevelLoaded += HandleEventLevelLoaded;
		PlayerController.OnPlayerKilled += HandleEventPlayerKilled;
	}

	void OnDestroy()
	{
		LevelManager.OnLevelLoaded -= HandleEventLevelLoaded;
		PlayerController.OnPlayerKilled -= HandleEventPlayerKilled;
	}

	public bool AreRewardedAdsAvailable()
	{
		// Rewarded adverts are offered whenever no advert is mid-play, and
		// AllowOptionToWatchAdToGainCurrency gives the same answer.
		return !m_AdPlaying;
	}

	public bool AllowOptionToWatchAdToGainCurrency()
	{
		return AreRewardedAdsAvailable();
	}

	public bool WasLastAnotherResurrectionAdWatchedRecently()
	{
		// Needs at least one resurrect advert this level and less than the set number of real
		// seconds since it ended. With 60, an advert that finished 45 s ago counts and one from 75
		// s ago does not.
		return m_NumResurrectAdsPlayedThisLevel > 0 &&
			Time.realtimeSinceStartup - m_TimeLastResurrectAdWatched < m_TimeWithinWhichResurrectAdWatchedRecently;
	}

	public bool NeedToShowInterstitialAd()
	{
		// With the default of 3, this becomes true at the third death since the last reset.
		return m_NumDeathsSinceLastInterstitialAd >= m_NumDeathsBeforeInterstitialAd;
	}

	public void PrepareInterstitialAd()
	{
		// The counter is reset before the attempt, so it restarts even when the attempt is refused
		// because another advert is running.
		m_NumDeathsSinceLastInterstitialAd = 0;
		AttemptToPlayAd(null, AdType.Interstitial);
	}

	public void AttemptToPlayAd(DelOnAdFinished handler, AdType adType)
	{
		if (m_AdPlaying)
		{
			if (handler != null)
			{
				// A refused attempt is answered at once, inside this call, rather than after the
				// advert delay.
				handler(AdResult.FailedAdAlreadyPlaying);
			}
			return;
		}

		StartCoroutine(CR_PlayFakeAd(handler, adType));
	}

	private IEnumerator CR_PlayFakeAd(DelOnAdFinished handler, AdType adType)
	{
		m_AdPlaying = true;
		SendEventFakeAdStarting(m_FakeAdLength);

		// Real time, so the advert runs while the game is paused or in slow motion.
		yield return new WaitForSecondsRealtime(m_FakeAdLength);

		m_AdPlaying = false;

		if (adType == AdType.Resurrect)
		{
			// Counted only when the advert finishes, so a resurrect advert still in progress is
			// not yet counted as played.
			m_NumResurrectAdsPlayedThisLevel++;
			m_TimeLastResurrectAdWatched = Time.realtimeSinceStartup;
		}

		if (handler != null)
		{
			handler(AdResult.Watched);
		}
	}

	private void HandleEventLevelLoaded()
	{
		// Resurrect adverts are counted per level, while the interstitial death count carries
		// across levels.
		m_NumResurrectAdsPlayedThisLevel = 0;
	}

	private void HandleEventPlayerKilled(CauseOfDeath causeOfDeath, float maxDistClimbed)
	{
		m_NumDeathsSinceLastInterstitialAd++;
	}

	public void SendEventFakeAdStarting(float timeForAdToComplete)
	{
		if (OnFakeAdStarting != null)
		{
			OnFakeAdStarting(timeForAdToComplete);
		}
	}
}
