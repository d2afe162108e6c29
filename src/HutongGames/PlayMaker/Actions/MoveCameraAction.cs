/*
 * Moves the player rig toward a target captured on entry, stepping each frame by speedMultiplier
 * times deltaTime with damping through MathUtil. Once the rig is within a small distance of the
 * target, it stops, finishes and sends reachedEvent.
 */
using jalmebex;
using jalmebex.earth;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("EarthVR")]
	[ActionTarget(typeof(Transform), "target", false)]
	public class MoveCameraAction : FsmStateAction
	{
		[ObjectType(typeof(Transform))]
		[Tooltip("Target Transform")]
		public FsmObject target;

		[Tooltip("Event to send when target reached")]
		public FsmEvent reachedEvent;

		[Tooltip("Speed Multiplier")]
		public FsmFloat speedMultiplier = 1f;
		
		private bool _allowMoving;
		private PlayerRig _playerRig;
		private Transform _target;
		private float _totalDistanceToTarget;
		private float _inverseTotalDistanceToTarget;
		private float _startScale;
		private float _endScale;
		private Transform _playerRigTransform;

		private Vector3 _startPos;
		private Vector3 _endPos;

		private float _startTime;

		private bool _useDragInteraction = false;

		public override void OnEnter()
		{
		
			_target = (Transform)target.Value;
			// The path heads to the target's position at entry, but arrival below is measured
			// against the target's current position.
			_endPos = _target.position;
			_playerRig = PlayerRig.Instance.GetComponent<PlayerRig> ();
			_playerRigTransform = _playerRig.transform;
			_totalDistanceToTarget = (_target.position - _playerRigTransform.position).magnitude;
			// Float division: a zero distance gives infinity rather than throwing.
			_inverseTotalDistanceToTarget = 1f / _totalDistanceToTarget;
			_startScale = _playerRigTransform.localScale.x;
			_endScale = _target.localScale.x;
			_allowMoving = true;

			_startPos = _playerRigTransform.position;
			_startTime = 0f;

		}

		public override void OnUpdate()
		{

			

			if(_allowMoving)
			{
				// 0.05 applies to the drag branch; the damped branch tightens it to 0.005.
				float threshold = 0.05f;
				if (_useDragInteraction) {
					_playerRig.OnDragInteraction (_target.position, 0f, true, false, speedMultiplier.Value, false, false);	
				} else {
					threshold = 0.005f;
					_playerRigTransform.position = MathUtil.MoveTowardsWithDamping(_playerRigTransform.position, _endPos, speedMultiplier.Value * Time.deltaTime, 0.5f, MathUtil.DefaultMinDampingScale);

				}
				if ((_playerRig.transform.position - _target.position).magnitude < threshold)
				{
					// Cleared first so that later updates, if any, do nothing. Finish comes before
					// the event is sent.
					_allowMoving = false;
					Finish();
					Fsm.Event(reachedEvent);
				}

			}
		}
	}
}
