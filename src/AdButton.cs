/*
 * Offers a rewarded ad after a level and reports the coins it earns. Initialise picks one of two
 * offers: a fixed coin bonus, or, by a random roll, a multiplier on the coins earned that level. A
 * click hides the button and asks P_AdManager to play an ad of that type, passing the handler that
 * Start built. When the ad is watched, the handler works out the coins and raises a static event.
 * Any failure shows the button again so it can be pressed once more.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq.Expressions;
using System;
using ChemistryBasedMaths;

public class AdButton : UIGroup
{
	public delegate void AdButtonAction( int numCoinsEarned );
	/// <summary>
	/// The event is static, so its subscribers hear from every AdButton instance, not one button.
	/// </summary>
	public static event AdButtonAction OnCoinEarnAdFinishedSuccessfully;
	public void SendEventCoinEarnAdFinishedSuccessfully( int numCoinsEarned )
	{
		// Raising an event with no subscribers would throw, so the call only happens when at least
		// one handler is attached.
		if ( OnCoinEarnAdFinishedSuccessfully != null )
		{
			OnCoinEarnAdFinishedSuccessfully( numCoinsEarned );
		}
	}


	[SerializeField] private Button m_Button;

	[SerializeField] private UIGroup m_UIGroupMultiplierOnCoins;
	[SerializeField] private UIGroup m_UIGroupAdditionalCoins;

	[SerializeField] private Text m_TextNumAdditionalCoinsCanEarn;
	[SerializeField] private Text m_TextCoinMultiplier;

	private AdType m_AdType;
	private int m_NumCreditsEarnedOnLevelBeforeAd;

	/// <summary>
	/// Assigned in Start and passed by Button_Execute to AttemptToPlayAd, which reports the ad's
	/// result back through it.
	/// </summary>
	private P_AdManager.DelOnAdFinished Handler_AdFinished;


	protected override void Awake()
	{
		base.Awake( );

		Util.WarnIfObjectNull( ( ) => m_UIGroupMultiplierOnCoins );
		Util.WarnIfObjectNull( ( ) => m_UIGroupAdditionalCoins );
		Util.WarnIfObjectNull( ( ) => m_TextNumAdditionalCoinsCanEarn );
		Util.WarnIfObjectNull( ( ) => m_TextCoinMultiplier );

		m_Button.onClick.AddListener( ( ) => { Button_Execute( ); } );

	}


	protected override void Start()
	{
		base.Start( );

		//Ad finished
		Handler_AdFinished = new P_AdManager.DelOnAdFinished( DelegateAdFinished );
	}


	public void Initialise( int numCreditsEarnedThisLevel )
	{
		if ( P_AdManager.instance.AllowOptionToWatchAdToGainCurrency( ) )
		{
			SetActiveState( true );
		}
		else
		{
			SetActiveState( false );
		}

		// Reset to the fixed bonus on each call, so a multiplier rolled on an earlier level never
		// carries over.
		m_AdType = AdType.CoinsAdded;

		// Only a level that earned strictly more than the minimum can roll for the multiplier. For
		// example, with a chance of 0.3, a roll of 0.2 picks the multiplier and a roll of 0.5
		// keeps the fixed bonus.
		if ( numCreditsEarnedThisLevel > P_EconomyManager.instance.m_MinNumCreditsToAvoidAdMultiplierOption )
		{
			float randomNum = Util.Random( 0.0f, 1.0f );
			if ( randomNum < P_EconomyManager.instance.m_ChanceOfMultiplier )
			{
				m_AdType = AdType.CoinsMultiplied;
				// Stored only on the multiplier path, because DelegateAdFinished needs the level's
				// coins only for that offer.
				m_NumCreditsEarnedOnLevelBeforeAd = numCreditsEarnedThisLevel;
			}
		}


		//Update text
		switch ( m_AdType )
		{
			case AdType.CoinsAdded:
			{
				m_UIGroupAdditionalCoins.SetActiveState( true );
				m_UIGroupMultiplierOnCoins.SetActiveState( false );

				m_TextNumAdditionalCoinsCanEarn.text = P_EconomyManager.instance.m_WatchAdCoinAdditional.ToString( );
				break;
			}
			case AdType.CoinsMultiplied:
			{
				m_UIGroupAdditionalCoins.SetActiveState( false );
				m_UIGroupMultiplierOnCoins.SetActiveState( true );

				// The label shows the factor, e.g. "X3".
				m_TextCoinMultiplier.text = "X" + P_EconomyManager.instance.m_WatchAdCoinMultiplierFactor.ToString( );
				break;
			}
		}
	}


	public void Button_Execute()
	{
		// The button is hidden before the ad starts so it cannot be pressed again while an ad is
		// pending.
		SetActiveState( false );
        P_AdManager.instance.AttemptToPlayAd( Handler_AdFinished, m_AdType );
    }


    public void DelegateAdFinished( AdResult result )
    {
        switch ( result )
        {
            case AdResult.Watched:
			{
				SetActiveState( false );

				int numCoinsEarned = 0;
				switch ( m_AdType )
				{
					case AdType.CoinsAdded:
					{
						numCoinsEarned = P_EconomyManager.instance.m_WatchAdCoinAdditional;
						break;
					}
					case AdType.CoinsMultiplied:
					{
						// One is taken off the factor because the level's coins are already
						// counted. For example, 40 coins with a factor of 3 gives 80 extra coins,
						// making 120 in all.
						numCoinsEarned = m_NumCreditsEarnedOnLevelBeforeAd * ( P_EconomyManager.instance.m_WatchAdCoinMultiplierFactor - 1 );
						break;
					}
					default:
					{
						Debug.LogWarning( "Ad type: " + m_AdType + " not supported from ad button" );
						break;
					}
				}


				// If the ad type is not recognised, the event is still raised, with 0 coins.
				SendEventCoinEarnAdFinishedSuccessfully( numCoinsEarned );

				break;
			}
			case AdResult.Skipped:
			{
				// A skip grants no coins and leaves the button hidden.
				Debug.LogWarning( "Delegate reporting that ad was skipped but rewarded video ads should never be skippable" );
				break;
			}
			case AdResult.FailedAdAlreadyPlaying:
			case AdResult.FailedNoAdsAvailable:
			case AdResult.FailedNoInternet:
			case AdResult.FailedServerResponseFailed:
			case AdResult.FailedPlacementLimitReached:
			case AdResult.FailedUnknownReason:
			{
				// Every failure result shows the button again so the player can try once more.
				SetActiveState( true );

				break;
			}
		}
	}


}
