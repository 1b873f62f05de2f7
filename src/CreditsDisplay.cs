/*
 * Shows the player's credits and animates each change to them. It listens to P_EconomyManager's
 * static events and turns purchases and awards into UpdateCreditsValue calls. Each update starts
 * one coroutine, which may rain coin particles for awards, may fade in a "+ n" or "- n" label, and
 * then counts the shown number toward the target over frames while a sound plays.
 * m_NumCreditsOnLastUpdate is the state these pieces share: it is the number on screen and the
 * point the next count starts from. Only one count runs at a time, because StopCreditsAnimation
 * ends any running count, with its particles and sounds, before another starts. Initialise sets
 * the starting number, and a failed purchase makes the number flash.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Linq.Expressions;
using ChemistryBasedMaths;
using System.Diagnostics;

public class CreditsDisplay : UIGroup
{

	[SerializeField] private Text m_TextNumCredits;

	[SerializeField] private Text m_TextCreditsBeingProcessed;
	[SerializeField] private Text m_TextInsufficientFundsWarning;

	[SerializeField] private ParticleSystem m_ParticlesRainingCoins;

	/// <summary>
	/// This is the base step per frame. The coroutine raises it for large changes and when running
	/// at the low frame rate.
	/// </summary>
	[SerializeField] private int m_NumCreditsToChangeByPerFrame = 1;

	[SerializeField] private float m_CreditsBeingProcessedTimeFadeIn = 0.15f;
	[SerializeField] private float m_CreditsBeingProcessedTimeFadeOut = 1.3f;

	/// <summary>
	/// This caps how many frames a count may take; bigger changes use bigger steps instead.
	/// </summary>
	[SerializeField] private int m_MaxNumFramesToTakeForAnim = 150;


	[SerializeField] private int m_NumParticlesToRainPerSecondNormal = 50;
	[SerializeField] private float m_MaxTimeToRainParticlesFor = 3f;
	/// <summary>
	/// This caps the emission rate when a large award would otherwise need more particles per
	/// second.
	/// </summary>
	[SerializeField] private int m_NumParticlesToRainPerSecondMax = 200;

	[SerializeField] private float m_DelayBeforeUpdatingCreditsAfterFinishEmittingRainingCoins = 0.8f;

	private string m_UpdateCreditsSoundSpending = "event:/FX/UI/SpendCoins";
	private string m_UpdateCreditsSoundAwarding = "event:/FX/UI/AwardCoins";

	private FMOD.Studio.EventInstance m_SoundEventRainingCoins;
	private FMOD.Studio.EventInstance m_SoundEventAwardingCoins;

	private Coroutine m_CR_UpdateCreditsAnimated;

	/// <summary>
	/// During a count this holds the number currently shown, not the target. A new update therefore
	/// starts counting from wherever the display has reached.
	/// </summary>
	private int m_NumCreditsOnLastUpdate;


	protected override void Awake( )
	{
		base.Awake( );

		Util.WarnIfObjectNull( ( ) => m_TextNumCredits );
		Util.WarnIfObjectNull( ( ) => m_TextCreditsBeingProcessed );
		Util.WarnIfObjectNull( ( ) => m_TextInsufficientFundsWarning );
	}


	protected override void Start( )
	{
		base.Start( );

		// These are static events, so they are removed in OnDestroy. Removal works with a new
		// delegate because delegates compare equal when their target and method match.
		P_EconomyManager.OnSuccessfulPurchase += new P_EconomyManager.EconomyManagerAction( HandleEventSuccessfulPurchase );
		P_EconomyManager.OnCreditsAwarded += new P_EconomyManager.EconomyManagerActionCredits( HandleEventCreditsAwarded );
		P_EconomyManager.OnFailedPurchase += new P_EconomyManager.EconomyManagerAction( HandleEventFailedPurchase );
	}


	private void OnDestroy( )
	{
		P_EconomyManager.OnSuccessfulPurchase -= new P_EconomyManager.EconomyManagerAction( HandleEventSuccessfulPurchase );
		P_EconomyManager.OnCreditsAwarded -= new P_EconomyManager.EconomyManagerActionCredits( HandleEventCreditsAwarded );
		P_EconomyManager.OnFailedPurchase -= new P_EconomyManager.EconomyManagerAction( HandleEventFailedPurchase );
	}


	public void Initialise( int numCredits )
	{
		m_TextNumCredits.text = numCredits.ToString( );
		m_NumCreditsOnLastUpdate = numCredits;

		m_TextCreditsBeingProcessed.enabled = false;
		m_TextInsufficientFundsWarning.enabled = false;
	}


	/// <summary>
	/// Sets the value with no animation; a running count, with its coin rain and sounds, is stopped
	/// first so it cannot overwrite the value set here.
	/// </summary>
	public void SetCreditValueDirectly( int newCreditsValue )
	{
		StopCreditsAnimation( );

		m_TextNumCredits.text = newCreditsValue.ToString( );
		m_NumCreditsOnLastUpdate = newCreditsValue;
	}


	public void UpdateCreditsValue( int newCreditsValue )
	{
		UpdateCreditsValue( newCreditsValue, true, false );
	}


	public void UpdateCreditsValue( int newCreditsValue, bool showCreditsProcessedText )
	{
		UpdateCreditsValue( newCreditsValue, showCreditsProcessedText, false );
	}


	public void UpdateCreditsValue( int newCreditsValue, bool showCreditsProcessedText, bool showParticleAnimRainingCoins )
	{
		// Equal values are refused, so no sound or rain plays for a zero change. A count still
		// running toward another value is stopped, leaving this value shown.
		if ( newCreditsValue == m_NumCreditsOnLastUpdate )
		{
			StopCreditsAnimation( );
			UnityEngine.Debug.LogWarning( "Trying to update credits display to " + newCreditsValue + " but that's it's current value anyway. Doing nothing." );
			return;
		}

		// The negative check comes after the equality check, so a repeat of the current value is
		// refused first.
		if ( newCreditsValue < 0 )
		{
			UnityEngine.Debug.LogError( "Trying to update credits to negative value: " + newCreditsValue + ". Doing nothing." );
			return;
		}

		StopCreditsAnimation( );

		m_CR_UpdateCreditsAnimated = StartCoroutine( CR_UpdateCreditsAnimated( newCreditsValue, showCreditsProcessedText, showParticleAnimRainingCoins ) );

	}


	private void StopCreditsAnimation( )
	{
		//We are mid animating the credits anim, so stop it
		if ( m_CR_UpdateCreditsAnimated != null )
		{
			StopCoroutine( m_CR_UpdateCreditsAnimated );

			m_ParticlesRainingCoins.Stop( );
			m_ParticlesRainingCoins.Clear( );

			// Sounds are ended by setting their "stop" parameter, and only while they are still
			// playing.
			if ( m_SoundEventRainingCoins != null && SoundManager.Instance.IsPlaying( m_SoundEventRainingCoins ) )
			{
				SoundManagerParameter param = new SoundManagerParameter( "stop", 1f );
				SoundManager.Instance.UpdateEventParameter( m_SoundEventRainingCoins, param );
			}

			if ( m_SoundEventAwardingCoins != null && SoundManager.Instance.IsPlaying( m_SoundEventAwardingCoins ) )
			{
				SoundManagerParameter param = new SoundManagerParameter( "stop", 1f );
				SoundManager.Instance.UpdateEventParameter( m_SoundEventAwardingCoins, param );
			}

			m_TextCreditsBeingProcessed.enabled = false;
		}
	}


	private IEnumerator CR_UpdateCreditsAnimated( int newCreditsValue, bool showCreditsProcessedText, bool showParticleAnimRainingCoins )
	{
		int numCreditsToChangeBy = m_NumCreditsToChangeByPerFrame;

		//Particle anim
		float timeToPlayAnimFor = 0;
		float emissionRatePerSecond = m_NumParticlesToRainPerSecondNormal;

		// Waiting one end-of-frame comes before the direction and amount are read from
		// m_NumCreditsOnLastUpdate.
		yield return new WaitForEndOfFrame( );


		int numCredits;
		string symbol;
		string soundToPlay;

		if ( m_NumCreditsOnLastUpdate > newCreditsValue )
		{
			numCredits = m_NumCreditsOnLastUpdate - newCreditsValue;
			symbol = "- ";
			soundToPlay = m_UpdateCreditsSoundSpending;
		}
		else
		{
			numCredits = newCreditsValue - m_NumCreditsOnLastUpdate;
			symbol = "+ ";
			soundToPlay = m_UpdateCreditsSoundAwarding;

			if ( showParticleAnimRainingCoins )
			{
				// Particles rain only when credits rise. With the default fields, 100 coins rain
				// for 2 s at 50 per second. 300 coins would need 6 s, so the rain is capped at 3 s
				// and 100 per second. 1000 coins would need 333 per second, so the rate is capped
				// at 200, and only about 600 particles fall.
				timeToPlayAnimFor = numCredits / (float)m_NumParticlesToRainPerSecondNormal;
				if ( timeToPlayAnimFor > m_MaxTimeToRainParticlesFor )
				{
					timeToPlayAnimFor = m_MaxTimeToRainParticlesFor;

					emissionRatePerSecond = numCredits / timeToPlayAnimFor;

					if ( emissionRatePerSecond > m_NumParticlesToRainPerSecondMax )
					{
						emissionRatePerSecond = m_NumParticlesToRainPerSecondMax;
					}
				}

				ParticleSystem.MainModule main = m_ParticlesRainingCoins.main;
				main.duration = timeToPlayAnimFor;

				ParticleSystem.EmissionModule emission = m_ParticlesRainingCoins.emission;
				emission.rateOverTime = emissionRatePerSecond;

				m_ParticlesRainingCoins.Play( );

				m_SoundEventRainingCoins = SoundManager.Instance.PlayEvent( "event:/FX/UI/WinCoins", transform );
			
				// The rain sound gets its stop parameter only after the rain's duration has
				// passed.
				yield return new WaitForSeconds( timeToPlayAnimFor );

				SoundManagerParameter param = new SoundManagerParameter( "stop", 1f );
				SoundManager.Instance.UpdateEventParameter( m_SoundEventRainingCoins, param );
			}

		}

		// This delay runs whenever the flag is set, even for spending, where no rain played.
		if ( showParticleAnimRainingCoins )
		{
			yield return new WaitForSeconds( m_DelayBeforeUpdatingCreditsAfterFinishEmittingRainingCoins );
		}


		if ( showCreditsProcessedText )
		{
			m_TextCreditsBeingProcessed.enabled = true;
			// For example, a change from 50 to 75 shows "+ 25".
			m_TextCreditsBeingProcessed.text = symbol + numCredits;
			m_TextCreditsBeingProcessed.CrossFadeAlpha( 1.0f, m_CreditsBeingProcessedTimeFadeIn, false ); //Fade In

			yield return new WaitForSeconds( m_CreditsBeingProcessedTimeFadeIn );

			m_TextCreditsBeingProcessed.CrossFadeAlpha( 0.0f, m_CreditsBeingProcessedTimeFadeOut, false ); //Fade Out
		}

		m_SoundEventAwardingCoins = SoundManager.Instance.PlayEvent( soundToPlay, transform );


		// Integer division caps the count at m_MaxNumFramesToTakeForAnim frames; e.g. 1000 coins
		// over 150 frames steps by 6. Only a count longer than the cap is changed, so the step
		// stays at least 1.
		if ( ( Mathf.Abs( numCredits ) / numCreditsToChangeBy ) > m_MaxNumFramesToTakeForAnim )
		{
			numCreditsToChangeBy = ( Mathf.Abs( numCredits ) / m_MaxNumFramesToTakeForAnim );
		}

		//If we're running on the lower frame rate, increase the number of credits changed per frame so that we need to do the same number of frames
		if ( !P_GameManager.instance.m_HighFrameRateMode )
		{
			// The frame-rate ratio is a whole number: a high rate of 60 and a low rate of 30
			// double the step. The count then takes about the same number of frames at either
			// rate.
			numCreditsToChangeBy *= ( P_GameManager.instance.m_FrameRateHighMode / P_GameManager.instance.m_FrameRateLowMode );
		}

		bool creditsAnimationComplete = false;

		// Each frame moves the shown number one step toward the target and clamps it at the target
		// if it overshoots. If a step lands exactly on the target, the final else ends the loop on
		// the next frame instead.
		while ( !creditsAnimationComplete )
		{
			if ( m_NumCreditsOnLastUpdate > newCreditsValue )
			{
				m_NumCreditsOnLastUpdate = m_NumCreditsOnLastUpdate - numCreditsToChangeBy;

				if ( m_NumCreditsOnLastUpdate < newCreditsValue )
				{
					//Just incase we've overshot
					m_NumCreditsOnLastUpdate = newCreditsValue;
					creditsAnimationComplete = true;
				}
			}
			else if ( m_NumCreditsOnLastUpdate < newCreditsValue )
			{
				m_NumCreditsOnLastUpdate = m_NumCreditsOnLastUpdate + numCreditsToChangeBy;
				if ( m_NumCreditsOnLastUpdate > newCreditsValue )
				{
					//Just incase we've overshot
					m_NumCreditsOnLastUpdate = newCreditsValue;
					creditsAnimationComplete = true;
				}
			}
			else
			{
				creditsAnimationComplete = true;
			}

			m_TextNumCredits.text = m_NumCreditsOnLastUpdate.ToString( );

			yield return new WaitForEndOfFrame( );
		}

		// The award sound first gets its stop parameter. After 2 s, StopEvent ends it outright.
		SoundManagerParameter paramAward = new SoundManagerParameter( "stop", 1f );
		SoundManager.Instance.UpdateEventParameter( m_SoundEventAwardingCoins, paramAward );

		yield return new WaitForSeconds( 2.0f );

		SoundManager.Instance.StopEvent( m_SoundEventAwardingCoins, false );

		yield break;
	}


	private void HandleEventSuccessfulPurchase( int newCreditsValue )
	{
		UpdateCreditsValue( newCreditsValue );
	}


	private void HandleEventCreditsAwarded( int newCreditsValue, bool showCoinParticleAnim )
	{
		UpdateCreditsValue( newCreditsValue, true, showCoinParticleAnim );
	}


	private void HandleEventFailedPurchase( int creditsCost )
	{
		// This starts by name with one argument. StopCreditsAnimation does not stop this flash, so
		// it can overlap a running count.
		StartCoroutine( "CR_FailedPurchaseNotifier", creditsCost );
	}


	private IEnumerator CR_FailedPurchaseNotifier( int creditsTriedToSpend )
	{
		// Three fade-out and fade-in cycles of 0.15 s each, so the number ends fully visible about
		// 0.9 s later.
		float flashRate = 0.15f; //how fast the flashes happen
		m_TextNumCredits.CrossFadeAlpha( 0.0f, flashRate, false );
		yield return new WaitForSeconds( flashRate );

		m_TextNumCredits.CrossFadeAlpha( 1.0f, flashRate, false );
		yield return new WaitForSeconds( flashRate );

		m_TextNumCredits.CrossFadeAlpha( 0.0f, flashRate, false );
		yield return new WaitForSeconds( flashRate );

		m_TextNumCredits.CrossFadeAlpha( 1.0f, flashRate, false );
		yield return new WaitForSeconds( flashRate );

		m_TextNumCredits.CrossFadeAlpha( 0.0f, flashRate, false );
		yield return new WaitForSeconds( flashRate );

		m_TextNumCredits.CrossFadeAlpha( 1.0f, flashRate, false );
	}
}
