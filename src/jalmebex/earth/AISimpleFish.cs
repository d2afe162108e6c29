/*
 * Drives one fish through three AI states: wander about the spot where it woke, follow the
 * player's camera after being looked at, or hide at a given transform. Awake builds the AI states
 * and move states, and Start resolves spawner overrides and the avoid list before entering Wander.
 * Each frame Update tracks gaze, counts down the repel timers and steps the state machines. Wander
 * picks a mill-about or shoal move state, while FollowCamera and Hide clear it. The move states
 * steer through MovementControl, ranked as push beam first, then camera proximity, then the avoid
 * group.
 */
using System.Collections.Generic;

using UnityEngine;

using jalmebex.fsm;

namespace jalmebex.earth
{
	public class AISimpleFish : AI
	{
		/// <summary>
		/// Stages of the hide sequence, advanced by UpdateAIStateHide; NotHiding is the only stage
		/// in which Hide accepts a new hiding place.
		/// </summary>
		public enum HideState
		{
			NotHiding,
			MovingQuickly,
			MovingSlowly,
			RotatingIntoPosition,
			Hiding
		}

		/// <summary>
		/// How the move states respond when the selector's push beam reaches the fish.
		/// </summary>
		public enum PushBeamReaction
		{
			Ignore,
			Attract,
			Repel
		}

		[SerializeField]
		private Vector3 _wanderRange = new Vector3(5, 2.5f, 2.5f);

		[SerializeField]
		private float _wanderSpeed = 1;

		[SerializeField]
		private float _chaseSpeed = 2;

		[SerializeField]
		private Vector2 _randomSpeedScaleRange = new Vector2(0.5f, 1f);

		/// <summary>
		/// Compared against Random.value in Awake, so the default of 0 means no fish reacts to
		/// gaze.
		/// </summary>
		[SerializeField]
		private float _reactToGazeRandomChance = 0f;

		[SerializeField]
		private CreatureGroupID _avoidGroup = CreatureGroupID.None;

		[SerializeField]
		private PushBeamReaction _pushBeamReaction = PushBeamReaction.Repel;

		private MovementControl _movementControl;
		/// <summary>
		/// Wander centre, captured once in Awake from the starting position.
		/// </summary>
		private Vector3 _homePos;
		/// <summary>
		/// Camera-relative offset fixed when FollowCamera is entered; it is added to the camera
		/// position each frame but does not turn with the camera.
		/// </summary>
		private Vector3 _fixedTargetPos;
		/// <summary>
		/// Shared by Wander and FollowCamera, and re-initialised on entering each of them, so the
		/// sine path restarts at every switch.
		/// </summary>
		private SineMovement _sine = new SineMovement();

		private bool _reactToBeam = true;
		private bool _reactToGaze = false;
		/// <summary>
		/// After each gaze check one of these two is zero: they count continuous seconds of looking
		/// at, or away from, the fish.
		/// </summary>
		private float _gazeOnTime = 0;
		private float _gazeOffTime = 0;

		// velocity repel is used whilst the selector beam is touching the fish
		private float _repelTimer = 0;

		// this just stops fish swarming under the feet of the player when they are stationary
		private float _cameraRepelTimer = 0;

		private const float _minRepelTime = 0.2f;

		private const float _cameraCloseDistance = 0.3f;

		private ShoalMember _shoalMember = null;

		private Transform _hidingPlace = null;

		private HideState _hideState = HideState.NotHiding;

		/// <summary>
		/// Null when the avoid group is None, which makes the move states skip the proximity scan.
		/// </summary>
		private List<GameObject> _avoidList = null;

		private State _aiStateWander;
		private State _aiStateFollowCamera;
		private State _aiStateHide;

		private State _moveStateMillAboutPoint;
		private State _moveStateShoal;

		//---------------------------------------------------------------------------------------------------------------------------------------------------

		private void Awake ()
		{
			_homePos = transform.position;

			_movementControl = GetComponent<MovementControl>();
			_reactToGaze = Random.value < _reactToGazeRandomChance;

			_hideState = HideState.NotHiding;

			//--------------------------------

			_aiStateWander = new State(
				EnterAIStateWander,
				UpdateAIStateWander,
				null,
				"Wander"
			);

			_aiStateFollowCamera = new State(
				EnterAIStateFollowCamera,
				UpdateAIStateFollowCamera,
				null,
				"FollowCamera"
			);

			_aiStateHide = new State(
				EnterAIStateHide,
				UpdateAIStateHide,
				null,
				"Hide"
			);

			//--------------------------------

			_moveStateMillAboutPoint = new State(
				EnterMoveStateMillAboutPoint,
				UpdateMoveStateMillAboutPoint,
				null,
				"MillAboutPoint"
			);

			_moveStateShoal = new State(
				EnterMoveStateShoal,
				UpdateMoveStateShoal,
				null,
				"Shoal"
			);
		}

		//---------------------------------------------------------------------------------------------------------------------------------------------------

		protected void Start ()
		{
			// Scales the wander speed once per fish, e.g. a base of 1 with a draw of 0.75 gives
			// 0.75; the shoal move speed and the follow sine speed derive from it.
			_wanderSpeed *= Random.Range(_randomSpeedScaleRange.x, _randomSpeedScaleRange.y);

			_gazeOnTime = 0;
			_gazeOffTime = 0;
			_repelTimer = 0;
			_cameraRepelTimer = 0;

			_shoalMember = GetComponent<ShoalMember>();

			var spawnedObject = GetComponent<SpawnedObject>();

			if(spawnedObject != null)
			{
				var spawner = spawnedObject.ParentSpawner;

				if(spawner != null)
				{
					// A spawner always replaces the serialized avoid group, but it replaces the
					// push beam reaction only when its override flag is set.
					_avoidGroup = spawner.AvoidGroup;

					if(spawner.OverridePushBeamReaction)
					{
						_pushBeamReaction = spawner.OverridePushBeamReactionValue;
					}
				}
			}

			// Runs after the spawner overrides so that the list matches the final avoid group.
			_avoidList = _avoidGroup == CreatureGroupID.None ? null : CreatureListManager.Instance.GetList(_avoidGroup);

			SetAIState(_aiStateWander);

			FishCulling.Instance.AddFish(this);
		}

		//---------------------------------------------------------------------------------------------------------------------------------------------------

		public void Update ()
		{
			float dt = Time.deltaTime;

			if(_reactToGaze)
			{
				UpdateGazeDetection();

				// More than one second of steady gaze switches to following the camera;
				// FollowCamera itself switches back after one second of looking away.
				if(_gazeOnTime > 1)
				{
					SetAIState(_aiStateFollowCamera);
				}
			}

			// the camera repel tickdown needs to be done manually because camera repel needs to work whether or not fish are using shoal or wander movestate
			_repelTimer = Mathf.Max(_repelTimer - dt, 0);
			_cameraRepelTimer = Mathf.Max(_cameraRepelTimer - dt, 0);

			UpdateStateMachines();
		}

		//---------------------------------------------------------------------------------------------------------------------------------------------------

		public void Move()
		{
		}

		//---------------------------------------------------------------------------------------------------------------------------------------------------

		private void UpdateGazeDetection ()
		{
			float dt = Time.deltaTime;

			Transform cameraTransform = PlayerRig.Instance.CameraTransform;

			Vector3 vectorToFish = (transform.position - cameraTransform.position).normalized;
			// Both vectors are unit length, so this is the cosine of the angle between the view
			// direction and the fish; above 0.99 means within about 8 degrees of the centre of
			// view.
			float dotp = Vector3.Dot(vectorToFish, cameraTransform.forward);

			const float minDotP = 0.99f;

			if(dotp > minDotP)
			{
				_gazeOnTime += dt;
				_gazeOffTime = 0;
			}
			else
			{
				_gazeOnTime = 0;
				_gazeOffTime += dt;
			}
		}

		//---------------------------------------------------------------------------------------------------------------------------------------------------

		private void Hide (Transform hidingPlace)
		{
			// Requests made while a hide is already under way are ignored.
			if(_hideState == HideState.NotHiding)
			{
				_hidingPlace = hidingPlace;

				SetAIState(_aiStateHide);
			}
		}

		//---------------------------------------------------------------------------------------------------------------------------------------------------
		
		private void StopHiding ()
		{
			if(_hideState != HideState.NotHiding)
			{
				// Cleared before the switch so that a later Hide call is accepted.
				_hideState = HideState.NotHiding;

				SetAIState(_aiStateWander);
			}
		}

		//---------------------------------------------------------------------------------------------------------------------------------------------------

		protected void EnterAIStateWander (State oldState, object data)
		{
			_sine.Init(_homePos, _wanderRange, _wanderSpeed, 0.2f, true);

			// Shoal members follow their shoal instead of the sine path; the sine is still
			// initialised either way.
			SetMoveState(_shoalMember == null ? _moveStateMillAboutPoint : _moveStateShoal, _homePos);
		}

		//---------------------------------------------------------------------------------------------------------------------------------------------------

		protected void UpdateAIStateWander ()
		{
		}

		//---------------------------------------------------------------------------------------------------------------------------------------------------

		protected void EnterAIStateFollowCamera (State oldState, object data)
		{
			Vector3 cameraPos = PlayerRig.Instance.CameraTransform.position;
			// The fish's current bearing from the camera is kept, placed at 0.5 units, so it
			// settles on the side where it was first seen.
			Vector3 directionFromCamera = (transform.position - cameraPos).normalized;

			float cameraFollowDistance = 0.5f;

			_fixedTargetPos = directionFromCamera * cameraFollowDistance;

			_sine.Init(PlayerRig.Instance.CameraTransform.position + _fixedTargetPos, Vector3.one * 0.25f, _wanderSpeed, 0.2f, true);

			// shut down move states whilst in follow camera state
			SetMoveState(null, null);

			// Following the camera ends any hide, so a later hide request is taken.
			_hideState = HideState.NotHiding;
		}

		//---------------------------------------------------------------------------------------------------------------------------------------------------

		protected void UpdateAIStateFollowCamera ()
		{
			float dt = Time.deltaTime;

			Vector3 centre = PlayerRig.Instance.CameraTransform.position;
			Vector3 target = centre + _fixedTargetPos;

			_sine.UpdateAndSetCentre(target, dt);

			Vector3 movePos = _sine.Position;

			_movementControl.MoveToPoint(
				movePos,
				_chaseSpeed,
				false,
				false,
				false,
				false,
				1
			);

			if(_gazeOffTime > 1)
			{
				SetAIState(_aiStateWander);
			}
		}

		//---------------------------------------------------------------------------------------------------------------------------------------------------

		protected void EnterAIStateHide (State oldState, object data)
		{
			// The hide path moves the fish directly, so no move state may steer it at the same
			// time.
			SetMoveState(null, null);

			_movementControl.MoveToPoint(
				_hidingPlace.position,
				Random.Range(6f, 7f),
				false,
				true,
				false,
				true,
				1f
			);

			_hideState = HideState.MovingQuickly;
		}

		//---------------------------------------------------------------------------------------------------------------------------------------------------

		protected void UpdateAIStateHide ()
		{
			switch(_hideState)
			{
				case HideState.MovingQuickly:
				{
					if(AIStateTime > 0.25f)
					{
						_movementControl.MoveSpeed = Random.Range(2f, 3f);
						_hideState = HideState.MovingSlowly;
					}

					break;
				}

				case HideState.MovingSlowly:
				{
					// The first tolerance is 2 and the angle tolerance is 2 degrees converted to
					// radians; once met, the fish tracks the hiding transform itself at three
					// quarters of the current speed.
					if(_movementControl.IsAtTarget(2f, Mathf.Deg2Rad * 2f))
					{
						_movementControl.MoveToTargetTransform(
							_hidingPlace,
							_movementControl.MoveSpeed * 0.75f,
							0.2f,
							false,
							false
						);

						_hideState = HideState.RotatingIntoPosition;
					}

					break;
				}

				case HideState.RotatingIntoPosition:
				{
					// Tighter final check of 0.05 and 5 degrees; Hiding has no case in this
					// switch, so the fish stays there until StopHiding or FollowCamera resets the
					// stage.
					if(_movementControl.IsAtTarget(0.05f, Mathf.Deg2Rad * 5f))
					{
						_hideState = HideState.Hiding;
					}

					break;
				}
			}
		}

		//---------------------------------------------------------------------------------------------------------------------------------------------------

		protected void EnterMoveStateMillAboutPoint (State oldState, object data)
		{
		}

		//---------------------------------------------------------------------------------------------------------------------------------------------------

		protected void UpdateMoveStateMillAboutPoint ()
		{
			float dt = Time.deltaTime;

			Vector3 ourPos = transform.position;

			_sine.Update(dt);

			Vector3 movePos = _sine.Position;

			float moveSpeed = _wanderSpeed;
			Vector3 outVectorToPushBeam = Vector3.zero;

			bool avoid;

			SelectorBeam beam = PlayerRig.Instance.SelectorBeam;

			// While the timer runs, the beam vector is read without the touching test, so a fish
			// keeps reacting for 0.2 seconds after contact; the timer is re-armed only once it has
			// run out.
			if(_repelTimer > 0)
			{
				avoid = beam.GetVectorToPushBeam(ourPos, ref outVectorToPushBeam);
			}
			else
			{
				avoid = beam.GetVectorToPushBeamIfTouching(ourPos, 0.1f, ref outVectorToPushBeam);

				if(avoid)
				{
					_repelTimer = _minRepelTime;
				}
			}

			if(avoid)
			{
				if(_pushBeamReaction == PushBeamReaction.Repel)
				{
					// The target lies twice the beam vector away on the far side, e.g. a beam 0.1
					// units along +x puts the target 0.2 units along -x, reached at five times the
					// wander speed.
					movePos = ourPos - outVectorToPushBeam * 2;
					moveSpeed *= 5;
				}
				else if(_pushBeamReaction == PushBeamReaction.Attract)
				{
					Vector3 beamPos = ourPos + outVectorToPushBeam;
					// This resolves to ourPos plus half the beam vector, i.e. halfway towards the
					// beam, at normal speed.
					movePos = beamPos - outVectorToPushBeam * 0.5f;
				}
			}
			else
			{
				bool cameraRepel = false;

				Vector3 cameraPos = PlayerRig.Instance.CameraTransform.position;

				// A squared comparison: within 0.3 units of the camera, the squared distance is
				// under 0.09.
				if((ourPos - cameraPos).sqrMagnitude < _cameraCloseDistance * _cameraCloseDistance)
				{
					_cameraRepelTimer = _minRepelTime;
					cameraRepel = true;
				}
				else if(_cameraRepelTimer > 0)
				{
					cameraRepel = true;
				}

				if(cameraRepel)
				{
					// The target is 2 units directly away from the camera; the timer keeps this
					// going for 0.2 seconds after the fish leaves the 0.3 range.
					movePos = ourPos + (ourPos - cameraPos).normalized * 2;
					moveSpeed *= 5;
				}
				else if(_avoidList != null)
				{
					// Only the first avoided object within 1 unit is fled from, with a target 1
					// unit away from it; null entries are skipped.
					foreach(GameObject item in _avoidList)
					{
						if(item != null)
						{
							Vector3 pos = item.transform.position;

							if((ourPos - pos).sqrMagnitude < 1f * 1f)
							{
								movePos = ourPos + (ourPos - pos).normalized * 1;
								moveSpeed *= 5;
								break;
							}
						}
					}
				}
			}

			_movementControl.MoveToPoint(
				movePos,
				moveSpeed,
				false,
				true,
				false,
				false,
				1f
			);
		}

		//---------------------------------------------------------------------------------------------------------------------------------------------------

		protected void EnterMoveStateShoal (State oldState, object data)
		{
		}

		//---------------------------------------------------------------------------------------------------------------------------------------------------

		protected void UpdateMoveStateShoal ()
		{
			Vector3 ourPos = transform.position;
			Vector3 movePos = _shoalMember.GetShoalPosition();
			// Reset every frame so that the lock holds only while an attracting beam is in contact
			// or its timer is running.
			_shoalMember.LockedToBeam = false;

			Vector3 outVectorToPushBeam = Vector3.zero;

			bool avoid;

			SelectorBeam beam = PlayerRig.Instance.SelectorBeam;

			if(_repelTimer > 0)
			{
				avoid = beam.GetVectorToPushBeam(ourPos, ref outVectorToPushBeam);
			}
			else
			{
				avoid = PlayerRig.Instance.SelectorBeam.GetVectorToPushBeamIfTouching(ourPos, 0.1f, ref outVectorToPushBeam);

				if(avoid)
				{
					_repelTimer = _minRepelTime;
				}
			}

			if(avoid)
			{
				if(_pushBeamReaction == PushBeamReaction.Repel)
				{
					// Unlike the mill-about state, speed is not boosted here; every branch uses
					// the same move speed of five times the wander speed.
					movePos = ourPos - outVectorToPushBeam * 2;
				}
				else if(_pushBeamReaction == PushBeamReaction.Attract)
				{
					// Attraction leaves movePos at the shoal position and only flags the lock on
					// the shoal member.
					_shoalMember.LockedToBeam = true;
				}
			}
			else
			{
				bool cameraRepel = false;

				Vector3 cameraPos = PlayerRig.Instance.CameraTransform.position;

				if((ourPos - cameraPos).sqrMagnitude < _cameraCloseDistance * _cameraCloseDistance)
				{
					_cameraRepelTimer = _minRepelTime;
					cameraRepel = true;
				}
				else if(_cameraRepelTimer > 0)
				{
					cameraRepel = true;
				}

				if(cameraRepel)
				{
					// Same 2-unit flight from the camera as the mill-about state, with no extra
					// speed multiplier.
					movePos = ourPos + (ourPos - cameraPos).normalized * 2;
				}
				else if(_avoidList != null)
				{
					foreach(GameObject item in _avoidList)
					{
						if(item != null)
						{
							Vector3 pos = item.transform.position;

							if((ourPos - pos).sqrMagnitude < 1f * 1f)
							{
								// Flees the first avoided object within 1 unit, as in the
								// mill-about state.
								movePos = ourPos + (ourPos - pos).normalized * 1;
								break;
							}
						}
					}
				}
			}

			_movementControl.MoveToPoint(
				movePos,
				_wanderSpeed * 5,
				false,
				true,
				false,
				false,
				1f
			);
		}

		//---------------------------------------------------------------------------------------------------------------------------------------------------
	}
}
