/*
 * Base for panels shown and hidden through a CanvasGroup. Alpha controls visibility, interactable
 * and blocksRaycasts control input, and the renderers under an optional linked mesh root can be
 * switched too. SetActiveState switches instantly, SetActiveStateWithFade animates alpha, and
 * SetActiveStateWithScale switches instantly and then plays a scale curve. All of them keep
 * m_GroupActive in step through SetActiveStateValues. Subclasses call the base Awake, which caches
 * the CanvasGroup that every other method uses.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;


[RequireComponent(typeof(CanvasGroup))]
public class UIGroup : MonoBehaviour 
{
	[SerializeField]	private GameObject m_LinkedMeshesRootOPTIONAL;
	[SerializeField]	private bool m_ActiveOnStartup;
	[SerializeField]	private AnimationCurve m_TransitionAnim;
	public				float m_FadeTimeScaleTransition = 0.5f;
	[SerializeField]	private bool m_BlocksRayCastsWhenActive = true;

	private Renderer[] m_LinkedMeshRenderers;
	private CanvasGroup m_CanvasGroup;
	private IEnumerator m_FadeCoRoutine;
	private IEnumerator m_ScaleCoRoutine;
	/// <summary>
	/// Captured at the end of Awake. Each scale animation multiplies this value, not the current
	/// scale.
	/// </summary>
	private Vector3 m_OriginalScale;


	/// <summary>
	/// Written only by SetActiveStateValues, so it follows the last requested state even while a
	/// fade is still running.
	/// </summary>
	public bool m_GroupActive
	{
		get;
		private set;
	}

	protected virtual void Awake ()
	{
		m_CanvasGroup = GetComponent<CanvasGroup> ();

		if (m_LinkedMeshesRootOPTIONAL != null) 
		{
			m_LinkedMeshRenderers = m_LinkedMeshesRootOPTIONAL.GetComponentsInChildren<Renderer> ();
			SetActiveStateOfAnyLinkedMeshes (m_ActiveOnStartup);
		}

		if (m_ActiveOnStartup) 
		{
			SetActiveState (true);
		}
		else 
		{
			SetActiveState (false);
		}

		m_OriginalScale = transform.localScale;
	}

	protected virtual void Start ()
	{
		
	}
		
	public virtual void SetActiveState(bool switchOn)
	{
		// Stops a running fade so it can't overwrite, on later frames, the alpha set here.
		if (m_FadeCoRoutine != null) 
		{
			StopCoroutine (m_FadeCoRoutine);
		}

		if (switchOn) 
		{			
			m_CanvasGroup.alpha = 1;
		}
		else 
		{			
			m_CanvasGroup.alpha = 0;
		}


		SetActiveStateValues (switchOn);
	}

	/// <summary>
	/// Changes only raycast blocking. Interactable, alpha and m_GroupActive are left as they are.
	/// </summary>
	public void SetInteractiveState(bool makeActive)
	{
		if (makeActive) 
		{			
			m_CanvasGroup.blocksRaycasts = m_BlocksRayCastsWhenActive;
		}
		else 
		{
			m_CanvasGroup.blocksRaycasts = false;
		}
	}

	public virtual void ToggleActiveState()
	{
		if (m_GroupActive) 
		{
			SetActiveState (false);
		}
		else 
		{
			SetActiveState (true);
		}
	}

	private void SetActiveStateValues(bool switchOn)
	{
		if (switchOn) 
		{			
			m_CanvasGroup.interactable = true;
			m_CanvasGroup.blocksRaycasts = m_BlocksRayCastsWhenActive;
			m_GroupActive = true;
		}
		else 
		{			
			m_CanvasGroup.interactable = false;
			m_CanvasGroup.blocksRaycasts = false;
			m_GroupActive = false;
		}

		SetActiveStateOfAnyLinkedMeshes (switchOn);
	}

	public void SetActiveStateWithDefaultFade(bool switchOn)
	{
		SetActiveStateWithFade (switchOn, 1f);
	}
		
	public virtual void SetActiveStateWithFade(bool switchOn, float fadeTime)
	{		
		if (m_FadeCoRoutine != null) 
		{
			StopCoroutine (m_FadeCoRoutine);
		}		

		// Input state switches at once; only alpha fades. A fade-out starts from full alpha even
		// if the group was already hidden.
		SetActiveStateValues (switchOn);

		if (switchOn) 
		{ 
			m_CanvasGroup.alpha = 0;
			m_FadeCoRoutine = CR_FadeToAlphaValue (1, fadeTime);
			StartCoroutine (m_FadeCoRoutine);
		}
		else 
		{
			m_CanvasGroup.alpha = 1;
			m_FadeCoRoutine = CR_FadeToAlphaValue (0, fadeTime);
			StartCoroutine (m_FadeCoRoutine);
		}					
	}

	private IEnumerator CR_FadeToAlphaValue(float alphaVal, float fadeTime)
	{
		float initialAlphaVal = m_CanvasGroup.alpha;
		float fractionOfTime = 0;
		float timeStarted = Time.time;

		float timeScale = P_GameManager.instance.GetTimeScale ();
		// The end time is stretched by the game's time scale and the fraction is divided by it.
		// For example, fadeTime 1 and scale 2 give a 2-second fade that is half done after 1
		// second.
		float desiredEndTime = Time.time + (fadeTime * timeScale);

		while (Time.time < desiredEndTime) 
		{			
			fractionOfTime = (Time.time - timeStarted) / timeScale / fadeTime;	
			m_CanvasGroup.alpha = Mathf.Lerp (initialAlphaVal, alphaVal, fractionOfTime);
			yield return new WaitForEndOfFrame ();					
		}

		// Snaps to the target, because the last loop frame stops short of fraction 1.
		m_CanvasGroup.alpha = alphaVal;

	}

	/// <summary>
	/// Both branches play the same curve, so the curve alone decides whether the group grows or
	/// shrinks.
	/// </summary>
	public virtual void SetActiveStateWithScale(bool switchOn)
	{	
		if (m_ScaleCoRoutine != null) 
		{
			StopCoroutine (m_ScaleCoRoutine);
		}		

		SetActiveState (switchOn);

		if (switchOn) 
		{ 			
			m_ScaleCoRoutine = CR_ScaleWithCurve (m_FadeTimeScaleTransition, m_TransitionAnim);
			StartCoroutine (m_ScaleCoRoutine);
		}
		else 
		{
			m_ScaleCoRoutine = CR_ScaleWithCurve (m_FadeTimeScaleTransition, m_TransitionAnim);
			StartCoroutine (m_ScaleCoRoutine);
		}		
	}

	private IEnumerator CR_ScaleWithCurve(float fadeTime, AnimationCurve animCurve)
	{
		Vector3 initialLocalScale = m_OriginalScale;
		float fractionOfTime = 0;
		float timeStarted = Time.time;

		float timeScale = P_GameManager.instance.GetTimeScale ();
		float desiredEndTime = Time.time + (fadeTime * timeScale);

		while (Time.time < desiredEndTime) 
		{						
			fractionOfTime = (Time.time - timeStarted) / timeScale / fadeTime;	
			float localScale = animCurve.Evaluate (fractionOfTime);
			transform.localScale = new Vector3 (initialLocalScale.x * localScale, initialLocalScale.y * localScale, initialLocalScale.z * localScale);
			// There is no final snap: the scale stays at the curve value of the last frame drawn.
			yield return new WaitForEndOfFrame ();					
		}			
	}

	private void SetActiveStateOfAnyLinkedMeshes(bool switchOn)
	{
		if (m_LinkedMeshRenderers != null) 
		{
			foreach (Renderer ren in m_LinkedMeshRenderers) 
			{
				ren.enabled = switchOn;
			}
		}
	}
}
