using System.Collections;
using UnityEngine;

/// <summary>
/// The end marker at the top of a level: a grapple connected to it pulls the player up to it.
/// </summary>
public class LevelEnd : MonoBehaviour
{
	public delegate void LevelEndConnectAction(Vector3 target);
	public static event LevelEndConnectAction OnConnectedToEndMarker;

	public delegate void LevelEndAction();
	public static event LevelEndAction OnReachingEndMarker;

	[SerializeField] private float m_TimeToPullPlayerToEnd = 1.0f;

	public void GrappleConnected(PlayerController player)
	{
		SendEventConnectedToEndMarker(transform.position);
		StartCoroutine(CR_PullPlayerToEnd(player));
	}

	private IEnumerator CR_PullPlayerToEnd(PlayerController player)
	{
		yield return new WaitForSeconds(m_TimeToPullPlayerToEnd);

		player.m_RigidBody.position = transform.position;
		SendEventReachingEndMarker();
	}

	public void SendEventConnectedToEndMarker(Vector3 target)
	{
		if (OnConnectedToEndMarker != null)
		{
			OnConnectedToEndMarker(target);
		}
	}

	public void SendEventReachingEndMarker()
	{
		if (OnReachingEndMarker != null)
		{
			OnReachingEndMarker();
		}
	}
}
