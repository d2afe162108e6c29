/*
 * After each frame's movement, turns this object toward the controller's flock centre, read as an
 * offset from the controller's position.
 */
using UnityEngine;

public class BoidWatcher : MonoBehaviour
{
    public Transform boidController;

    void LateUpdate()
    {
        if (boidController)
        {
            var boid = boidController.GetComponent<BoidController>();
            Vector3 center = boid.flockCenter;
            transform.LookAt(center + boidController.transform.position);
        }
    }
}
