using UnityEngine;

/// <summary>
/// Controller of a flock. flockCenter is the centre of the flock as an offset from this object.
/// </summary>
public class BoidController : MonoBehaviour
{
    public Vector3 flockCenter;

    void Update()
    {
        if (transform.childCount == 0)
            return;
        Vector3 sum = Vector3.zero;
        for (int i = 0; i < transform.childCount; i++)
            sum += transform.GetChild(i).position;
        flockCenter = sum / transform.childCount - transform.position;
    }
}
