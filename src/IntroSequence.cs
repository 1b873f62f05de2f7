/*
 * Raises OnFinishedIntroSequence once m_SequenceLength seconds of scaled time have passed after
 * StartSequence. Each call starts its own wait, so two calls raise the event twice.
 */
using System.Collections;
using UnityEngine;

public class IntroSequence : MonoBehaviour
{
	public delegate void IntroSequenceAction();
	public static event IntroSequenceAction OnFinishedIntroSequence;

	[SerializeField] private float m_SequenceLength = 2.0f;

	public void StartSequence()
	{
		StartCoroutine(CR_PlaySequence());
	}

	private IEnumerator CR_PlaySequence()
	{
		yield return new WaitForSeconds(m_SequenceLength);
		SendEventFinishedIntroSequence();
	}

	public void SendEventFinishedIntroSequence()
	{
		if (OnFinishedIntroSequence != null)
		{
			OnFinishedIntroSequence();
		}
	}
}
