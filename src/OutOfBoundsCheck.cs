using UnityEngine;

/// <summary>
/// The out-of-bounds volume that trails behind the endless climb.
/// </summary>
public class OutOfBoundsCheck : MonoBehaviour
{
}
