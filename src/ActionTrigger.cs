using UnityEngine;

/// <summary>
/// The teleporter of an endless sub-scene; switched off while its scene is moved into place.
/// </summary>
public class ActionTrigger : MonoBehaviour
{
}
