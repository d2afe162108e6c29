using UnityEngine;

/// <summary>
/// Controller of a flock. flockCenter is the centre of the flock as an offset from this object.
/// </summary>
public class BoidController : MonoBehaviour
{
    public Vector3 flockCenter;
}
