/*
 * Holds per-waypoint settings that WaypointPath reads. If no offset point is set, OffsetPoint
 * returns the waypoint's own transform, so the offset WaypointPath derives from it is zero.
 */
using UnityEngine;

namespace jalmebex.earth {
	public class WaypointInfo : MonoBehaviour {
		[SerializeField]
		private bool _autoLock;
		public bool AutoLock {
			get {
				return _autoLock;
			}
		}

		[SerializeField]
		private Transform _offsetPoint;
		public Transform OffsetPoint {
			get {
				return _offsetPoint != null ? _offsetPoint : transform;
			}
		}

		[SerializeField]
		private bool _forceDisableAcceleration = false;

		[SerializeField]
		private float _pathThicknessModifier = 1.0f;
		public float PathThicknessModifier {
			get {
				return _pathThicknessModifier;
			}

		}

		public bool ForceDisableAcceleration {
			get{ 
				return _forceDisableAcceleration;
			}
		}

	}
}
