/*
 * Pins the player rig to a target transform every frame, copying the target's world position and
 * its parent's scale. With either zoom flag it first glides the target linearly, in the parent's
 * local space, to an end point. That end is the target's starting local position, or for the final
 * zoom the CameraOutShot point. The initial zoom starts the target at the rig's position. The
 * action never finishes by itself.
 */
using jalmebex;
using jalmebex.earth;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("EarthVR")]
	public class LockCameraToKrillScale : FsmStateAction
	{
		[ObjectType(typeof(Transform))]
		[Tooltip("Target Transform")]
		public FsmObject target;

		[Tooltip("Is this the initial zoom in from under ocean")]
		public FsmBool isInitialZoom;

		[Tooltip("Is this the final zoom in to squid scene")]
		public FsmBool isFinalZoom;

		[Tooltip("Event to send when target reached")]
		public FsmEvent reachedEvent;
		
		private bool _allowMoving;
		private Transform _playerRig;
		private Transform _target;
		private Vector3 _step;

		private float _startTime;
		private float _totalTime = 9f; //seconds to zoom for

		private Vector3 _oldPos;

		public LockCameraToKrillScale(){}

		public override void OnEnter()
		{
			_playerRig = PlayerRig.Instance.transform;
			_target = (Transform)target.Value;
			_oldPos = _target.localPosition;


			if (isInitialZoom.Value) {
				_target.position = _playerRig.position;
			}

			if (isFinalZoom.Value) {
				_totalTime = 3f; //3seconds
				_oldPos = _target.parent.InverseTransformPoint(ChapterManager.Instance.chapterSettings [3].chapter.transform.Find("CameraOutShot").position);
			}
			_step = _oldPos - _target.localPosition;
			_startTime = 0f;

		}

		public override void OnUpdate()
		{
		   if(isInitialZoom.Value || isFinalZoom.Value) { 
			_startTime += Time.deltaTime;
			if (_startTime < _totalTime) {
				// Each frame adds deltaTime/_totalTime of the whole offset; e.g. at 60 fps over 9
				// s, 1/540 of _step per frame. After the time runs out it snaps exactly to the
				// end.
				_target.localPosition += _step * Time.deltaTime * 1 / _totalTime;
			} else {
				_target.localPosition = _oldPos;
			}
		   } else {
			   _target.localPosition = _oldPos;
		   }
			_playerRig.position = _target.position;
			_playerRig.localScale = _target.parent.localScale;

		}
	}
}
