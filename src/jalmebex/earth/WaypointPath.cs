/*
 * Wraps an ordered array of waypoint transforms and answers path queries: the nearest waypoint,
 * the point a given distance ahead, and the path point matching a z value. It also reads each
 * waypoint's optional WaypointInfo. An out-of-range index, a null entry or a missing component
 * falls back to defaults: false, 1 or zero.
 */
using UnityEngine;

namespace jalmebex.earth {
[System.Serializable]
public class WaypointPath {
		[SerializeField]
		private Transform[] _points;
		public Transform[] Points {
			get {
				return _points;
			}
		}

		public int GetClosestPathWaypointIndex(Vector3 pos) {
			int numPoints = _points.Length;
			// Returns −1 for an empty array. On equal distances the earlier index wins, because
			// the comparison is strict.
			int retVal = -1;
			float closestDistanceSq = float.PositiveInfinity;
			for (int i = 0; i < numPoints; i++) {
				float distSq = (_points[i].position - pos).sqrMagnitude;
				if (distSq < closestDistanceSq) {
					retVal = i;
					closestDistanceSq = distSq;
				}
			}

			return retVal;
		}

		/// <summary>
		/// Walks from currentPoint through the waypoints from nextWaypointIndex on, adding up
		/// segment lengths. For example, from (0,0,0) toward a waypoint at (0,0,4) with distance 3,
		/// t is 0.75 and the result is (0,0,3). Past the last waypoint, it extrapolates along the
		/// final segment's direction by the remaining distance.
		/// </summary>
		public Vector3 GetPathPointAtDistanceAhead (Vector3 currentPoint, int nextWaypointIndex, float distance) {
			Vector3 prevWaypoint = Vector3.zero;
			Vector3 nextWaypoint = currentPoint;
			float totalDistance = 0.0f;


			while(nextWaypointIndex < _points.Length) {
				prevWaypoint = nextWaypoint;
				nextWaypoint = _points[nextWaypointIndex].position;
			
				float segmentLength = (nextWaypoint - prevWaypoint).magnitude;
				if (totalDistance + segmentLength >= distance) {
					// A segment of zero length with zero distance remaining gives its end point.
					float t = segmentLength > 0f ? (distance - totalDistance) / segmentLength : 1f;
					return Vector3.Lerp(prevWaypoint, nextWaypoint, t);
				}
				totalDistance += segmentLength;
				++nextWaypointIndex;
			}


			float distanceLeft = (distance - totalDistance);
			Vector3 segmentDirection = (nextWaypoint - prevWaypoint).normalized;
			return nextWaypoint + segmentDirection * distanceLeft;
		}

		public Vector3 GetClosestPointOnPath(Vector3 point) {
			 
			float zValue = point.z;
			int numPoints = _points.Length;

            
			// Treats the path as ordered by increasing z and stops at the first waypoint beyond
			// the query's z. That z is then remapped from the two waypoints' z range onto the
			// segment between them.
			for(int i = 0; i < numPoints; ++i) {
				var thisPoint = _points[i].position;
				if(thisPoint.z > zValue) {
					if(i == 0) {
						return thisPoint;
					}
					var prevPoint = _points[i - 1].position;
					var nextPoint = thisPoint;
					return MathUtil.Remap(zValue, prevPoint.z, nextPoint.z, prevPoint, nextPoint);
				}
			}

		
			// A z at or beyond every waypoint clamps to the last waypoint.
			return _points[numPoints - 1].position;
		}

		public WaypointInfo GetWaypointInfo(int index) {
			if(index < 0 || index >= _points.Length) {
				return null;
			}

			Transform waypoint = _points[index];
			return waypoint == null ? null : waypoint.GetComponent<WaypointInfo>();
		}

		public bool IsAutoLockWaypoint(int index) {
			WaypointInfo info = GetWaypointInfo(index);
			return info == null ? false : info.AutoLock;
		}

		public float GetPathThicknessModifier(int index) {
			WaypointInfo info = GetWaypointInfo(index);
			return info == null ? 1 : info.PathThicknessModifier;
		}

		/// <summary>
		/// Blends between the previous and next waypoint modifiers. For example, 1 and 3 with
		/// blendT 0.5 give 2. With nextIndex 0, index −1 falls back to 1.
		/// </summary>
		public float GetPathThicknessModifier(int nextIndex, float blendT) {
			float prevModifier = GetPathThicknessModifier(nextIndex - 1);
			float nextModifier = GetPathThicknessModifier(nextIndex);

			return Mathf.Lerp(prevModifier, nextModifier, blendT);
		}

		public bool IsForcedToDisableAcceleration(int index) {
			WaypointInfo info = GetWaypointInfo(index);
			return info == null ? false : info.ForceDisableAcceleration;
		}


		public Vector3 GetWaypointOffset(int index) {
			if(index < 0 || index >= _points.Length) {
				return Vector3.zero;
			}

			Transform waypoint = _points[index];
			if(waypoint == null) {
				return Vector3.zero;
			}

			WaypointInfo info = waypoint.GetComponent<WaypointInfo>();
			if(info == null) {
				return Vector3.zero;
			}

			Transform offsetTransform = info.OffsetPoint;
			// The offset is the vector from the waypoint to its offset point, which is zero when
			// OffsetPoint falls back to the waypoint itself.
			return offsetTransform == null ? Vector3.zero : offsetTransform.position - waypoint.position;
		}
	}
}
