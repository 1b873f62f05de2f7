using UnityEngine;

/// <summary>
/// The top of an endless sub-scene: raises OnReachedEnd when the player climbs past it from below.
/// </summary>
public class EndlessEndMarker : MonoBehaviour
{
	public delegate void EndMarkerAction();
	public static event EndMarkerAction OnReachedEnd;

	private PlayerController m_Player;
	private bool m_PlayerWasBelow;

	void Awake()
	{
		m_Player = FindObjectOfType<PlayerController>();
		Util.WarnIfObjectNull(() => m_Player);
	}

	void Update()
	{
		// Only a climb from below counts, so a marker that is placed below the player when its
		// scene is moved into position is not reached.
		bool playerBelow = m_Player.m_RigidBody.position.y < transform.position.y;
		if (m_PlayerWasBelow && !playerBelow)
		{
			SendEventReachedEnd();
		}
		m_PlayerWasBelow = playerBelow;
	}

	public void SendEventReachedEnd()
	{
		if (OnReachedEnd != null)
		{
			OnReachedEnd();
		}
	}
}
