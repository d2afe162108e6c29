/*
 * Holds a single scene-wide instance that tests which way a position lies along a chain of
 * waypoint transforms. Awake sets the static instance and destroys any later duplicate.
 * IsClosestPointBehind places two probe points one unit ahead of and one unit back from a
 * waypoint, then compares the position's squared distance to each.
 */
using UnityEngine;

namespace jalmebex
{
    public class PathManager : MonoBehaviour
    {
        /// <summary>
        /// Set by the first PathManager to wake; it stays null until then, so Instance is null
        /// before any Awake runs.
        /// </summary>
        private static PathManager _instance;

        public PathManager()
        {

        }

        public bool IsClosestPointBehind(Vector3 pos, Transform[] points, int pathWayPointIndex)
        {
            Vector3 forwardProbe, backwardProbe;
            // At or past the last waypoint there is no next point, so the forward probe goes one
            // unit beyond the end, pointing away from the second-last point.
            if (pathWayPointIndex >= points.Length - 1)
            {
                Vector3 direction = points[points.Length - 2].position - points[points.Length - 1].position;
                Vector3 dir = -(points[pathWayPointIndex].position - points[pathWayPointIndex - 1].position);
                forwardProbe = points[points.Length - 1].position - direction.normalized;
                backwardProbe = points[pathWayPointIndex].position + dir.normalized;
            }
            else
            {
                // Forward probe: one unit from the waypoint toward the next one, whatever the gap
                // between them.
                forwardProbe = points[pathWayPointIndex].position + (points[pathWayPointIndex + 1].position - points[pathWayPointIndex].position).normalized;
                if (pathWayPointIndex > 0)
                {
                    backwardProbe = points[pathWayPointIndex].position + (points[pathWayPointIndex - 1].position - points[pathWayPointIndex].position).normalized;
                }
                else
                {
                    // At the first waypoint there is no previous point, so the backward probe
                    // mirrors the forward one to the other side.
                    backwardProbe = points[pathWayPointIndex].position - (points[pathWayPointIndex + 1].position - points[pathWayPointIndex].position).normalized;
                }
            }


            // Squared distances are enough to compare, so no square root is taken. Equal distances
            // return true.
            float distanceForward = (pos - forwardProbe).sqrMagnitude;
            float distanceBackward = (pos - backwardProbe).sqrMagnitude;
            // Returns true when pos is nearer the forward probe or equidistant, and false when it
            // is nearer the backward probe. Needs at least two points.
            if (distanceForward > distanceBackward)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        public static PathManager Instance { get { return _instance; } }

        private void Awake()
        {
            if (_instance != null)
            {
                // A duplicate removes its whole GameObject at once and returns before it can
                // overwrite the instance.
                DestroyImmediate(this.gameObject);
                return;
            }

            _instance = this;
        }
    }
}
