/*
 * A collectable that hides its renderer once collected and raises PickupCollected only the first
 * time the player touches it; later touches do nothing. On the endless mountain it sets its own
 * state at Start from PickupManager; in other modes its state comes from Initialise.
 */
using UnityEngine;

public class Pickup : MonoBehaviour
{
	public delegate void PickupAction(Pickup pickup);
	public static event PickupAction PickupCollected;

	[SerializeField] private Renderer m_Renderer;

	public int m_PickupIndex { get; private set; }
	public PickupState m_PickupState { get; private set; }

	void Awake()
	{
		Util.WarnIfObjectNull(() => m_Renderer);
	}

	void Start()
	{
		// On the endless mountain only some pickups are out, as PickupManager deals them.
		if (LevelManager.instance.m_GameMode == GameMode.Endless)
		{
			// Keeps its current index and asks PickupManager once per pickup whether to show it. A
			// pickup left hidden starts as Collected, so touching it raises nothing.
			Initialise(m_PickupIndex, PickupManager.instance.ShouldNextPickupBeActive() ? PickupState.NotCollected : PickupState.Collected);
		}
	}

	public void Initialise(int pickupIndex, PickupState pickupState)
	{
		m_PickupIndex = pickupIndex;
		m_PickupState = pickupState;
		m_Renderer.enabled = pickupState == PickupState.NotCollected;
	}

	/// <summary>
	/// Called when the player touches the pickup.
	/// </summary>
	public void TouchedByPlayer()
	{
		if (m_PickupState == PickupState.Collected)
		{
			return;
		}

		m_PickupState = PickupState.Collected;
		m_Renderer.enabled = false;
		SendEventPickupCollected(this);
	}

	public void SendEventPickupCollected(Pickup pickup)
	{
		if (PickupCollected != null)
		{
			PickupCollected(pickup);
		}
	}
}
