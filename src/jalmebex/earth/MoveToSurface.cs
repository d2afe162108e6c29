/*
 * After StartCameraMoving, each frame drives the PlayerRig toward target through
 * OnDragInteraction. Once it is within about 0.22 (squared 0.05), it stops and broadcasts
 * OnReadyToStart once.
 */
using UnityEngine;

namespace jalmebex.earth
{
		public class MoveToSurface : MonoBehaviour {
		private bool _allowMoving = false;
		public Transform target;

		private Transform _myTransform;
		void Start()
		{
			_myTransform = transform;
		}

		void Update()
		{
			if (_allowMoving)
			{
				GetComponent<PlayerRig>().OnDragInteraction(target.position, 0.01f, true, false, 0.0f, false, false);
				if ((_myTransform.position - target.position).sqrMagnitude < 0.05f)
				{
					_allowMoving = false;
					GameEventManager.Instance.BroadcastEvent("OnReadyToStart");
				}
			}
		}

		public void StartCameraMoving()
		{
			_allowMoving = true;
		}
	}
}
