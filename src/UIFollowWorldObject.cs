using UnityEngine;

/// <summary>
/// Keeps a panel at the position of a world object.
/// </summary>
public class UIFollowWorldObject : MonoBehaviour
{
	[HideInInspector]
	public GameObject m_WorldObjToFollow;

	void Update()
	{
		if (m_WorldObjToFollow != null)
		{
			transform.position = m_WorldObjToFollow.transform.position;
		}
	}
}
