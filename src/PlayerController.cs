/*
 * Measures how high the climber has got since the current level start and how far it is below the
 * level's end marker. The first grapple of each level start tells LevelManager the climb has
 * begun. The host's collision and hazard calls are re-raised as static events. LevelManager's
 * starting-level event resets the measure, and moves the body back to the spawn point unless a
 * recovery was used.
 */
using System;
using UnityEngine;

/// <summary>
/// The climber. Physics and touch are the host's: it moves the body, and calls GrappleConnected,
/// InjuryCollision and Kill as the grapple, a collision or a hazard would.
/// </summary>
[RequireComponent(typeof(Rigidbody2D))]
public class PlayerController : MonoBehaviour
{
	public delegate void PlayerKilledAction(CauseOfDeath causeOfDeath, float maxDistClimbed);
	public static event PlayerKilledAction OnPlayerKilled;

	public delegate void PlayerCollisionAction(float collisionEnergy);
	public static event PlayerCollisionAction OnPlayerInjuryCollision;

	[Serializable]
	public class Grapple
	{
		public float m_DistanceFromTop;
		public float m_MaxDistanceClimbedSoFar;
	}

	[HideInInspector]
	public Rigidbody2D m_RigidBody;

	[HideInInspector]
	public Grapple m_Grapple = new Grapple();

	private LevelEnd m_LevelEnd;
	private float m_HeightClimbStartedFrom;
	/// <summary>
	/// Makes StartedClimbingMountain run once per level start; HandleEventPlayerStartingLevel
	/// clears it.
	/// </summary>
	private bool m_GrappledSinceLevelStart;

	void Awake()
	{
		m_RigidBody = GetComponent<Rigidbody2D>();
		m_LevelEnd = FindObjectOfType<LevelEnd>();
		// Lets Update measure from the first frame, before any level-start event arrives.
		m_HeightClimbStartedFrom = m_RigidBody.position.y;
	}

	void Start()
	{
		// OnDestroy removes this handler so the static event stops calling a destroyed player.
		LevelManager.OnPlayerStartingLevel += HandleEventPlayerStartingLevel;
	}

	void OnDestroy()
	{
		LevelManager.OnPlayerStartingLevel -= HandleEventPlayerStartingLevel;
	}

	void Update()
	{
		float heightClimbed = m_RigidBody.position.y - m_HeightClimbStartedFrom;
		// The best height only rises. For example, starting at y 2, reaching y 7 records 5, and
		// falling back to y 4 keeps 5.
		if (heightClimbed > m_Grapple.m_MaxDistanceClimbedSoFar)
		{
			m_Grapple.m_MaxDistanceClimbedSoFar = heightClimbed;
		}

		// With no LevelEnd in the scene, the distance from the top stays 0.
		if (m_LevelEnd != null)
		{
			m_Grapple.m_DistanceFromTop = m_LevelEnd.transform.position.y - m_RigidBody.position.y;
		}
	}

	public void GrappleConnected(Vector2 point, GameObject surface)
	{
		P_GameManager.instance.m_LastPlaceConnectedGrappleTo = point;

		if (!m_GrappledSinceLevelStart)
		{
			m_GrappledSinceLevelStart = true;
			LevelManager.instance.StartedClimbingMountain();
		}

		LevelEnd levelEnd = surface.GetComponent<LevelEnd>();
		if (levelEnd != null)
		{
			levelEnd.GrappleConnected(this);
		}
	}

	public void InjuryCollision(float collisionEnergy)
	{
		SendEventPlayerInjuryCollision(collisionEnergy);
	}

	public void Kill(CauseOfDeath causeOfDeath)
	{
		// Reports the best height reached, not the current one.
		SendEventPlayerKilled(causeOfDeath, m_Grapple.m_MaxDistanceClimbedSoFar);
	}

	private void HandleEventPlayerStartingLevel()
	{
		// A restart puts the player back at the spawn point; a resurrection carries on from where
		// the player is. Either way the climb is measured again from here.
		if (!LevelManager.instance.m_RecoveryUsedLastTimePlayerReset && LevelManager.instance.m_PlayerSpawnPosition != null)
		{
			m_RigidBody.position = LevelManager.instance.m_PlayerSpawnPosition.position;
		}

		m_GrappledSinceLevelStart = false;
		m_HeightClimbStartedFrom = m_RigidBody.position.y;
		m_Grapple.m_MaxDistanceClimbedSoFar = 0.0f;
	}

	public void SendEventPlayerKilled(CauseOfDeath causeOfDeath, float maxDistClimbed)
	{
		if (OnPlayerKilled != null)
		{
			OnPlayerKilled(causeOfDeath, maxDistClimbed);
		}
	}

	public void SendEventPlayerInjuryCollision(float collisionEnergy)
	{
		if (OnPlayerInjuryCollision != null)
		{
			OnPlayerInjuryCollision(collisionEnergy);
		}
	}
}
