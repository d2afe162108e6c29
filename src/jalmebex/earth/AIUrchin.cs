/*
 * Moves an urchin through a fixed sequence of AI states using the AI and move states of its base
 * class. It starts in Wait from Start, and the "OnLassoReachedUrchin" event sends it to GoToKelp.
 * Each walking AI state hands a waypoint path to the lassoed move state and polls
 * `_reachedTarget`, which that move state sets after the last waypoint. Walking and eating only
 * advance while the player's selector beam holds this urchin's LassoInteraction, so releasing the
 * lasso pauses the sequence instead of resetting it. Update runs both machines and then sets the
 * walk animation flag.
 */
using UnityEngine;

namespace jalmebex.earth
{
	public class AIUrchin : AI
	{
		[SerializeField]
		private WaypointPath _pathToKelp;

		[SerializeField]
		private WaypointPath _pathToBeingEaten;

		[SerializeField]
		private float _walkSpeed = 0.5f;

		private MovementControl _movementControl;

		private UrchinAnimControl _animControl;

		private LassoInteraction _interactiveObject;

		private WaypointPath _path;

		/// <summary>
		/// Index into `_path.Points` of the waypoint being walked to. It is reset to 0 each time a
		/// path is entered.
		/// </summary>
		private int _pathWaypointIndex;

		/// <summary>
		/// Set by the path move state once the index runs past the last point. The GoToKelp and
		/// GoToBeingEaten updates read it to advance, and entering a path clears it.
		/// </summary>
		private bool _reachedTarget;

		/// <summary>
		/// Counts seconds only on frames while lassoed. Letting go pauses it and does not reset it;
		/// only entering EatKelp zeroes it.
		/// </summary>
		private float _eatTimer;

		private fsm.State _aiStateWait;

		private fsm.State _aiStateGoToKelp;

		private fsm.State _aiStateEatKelp;

		private fsm.State _aiStateGoToBeingEaten;

		private fsm.State _aiStateBeingEaten;

		private fsm.State _moveStateIdle;

		private fsm.State _moveStateGoToPoint;

		private fsm.State _moveStateFollowPathLassoed;

		/// <summary>
		/// True before the lasso sequence starts, and only while the beam is not already locked on
		/// this urchin.
		/// </summary>
		public bool IsWaitingToBeLassoed => AIState == _aiStateWait && !IsLassoed();

		private void Awake()
		{
			_movementControl = GetComponent<MovementControl>();
			_animControl = GetComponent<UrchinAnimControl>();
			_aiStateWait = new fsm.State(EnterAIStateWait, UpdateAIStateWait, null, "Wait");
			_aiStateGoToKelp = new fsm.State(EnterAIStateGoToKelp, UpdateAIStateGoToKelp, null, "GoToKelp");
			_aiStateEatKelp = new fsm.State(EnterAIStateEatKelp, UpdateAIStateEatKelp, ExitAIStateEatKelp, "EatKelp");
			_aiStateGoToBeingEaten = new fsm.State(EnterAIStateGoToBeingEaten, UpdateAIStateGoToBeingEaten, null, "GoToBeingEaten");
			_aiStateBeingEaten = new fsm.State(EnterAIStateBeingEaten, UpdateAIStateBeingEaten, null, "BeingEaten");
			_moveStateIdle = new fsm.State(EnterMoveStateIdle, UpdateMoveStateIdle, null, "Idle");
			_moveStateGoToPoint = new fsm.State(EnterMoveStateGoToPoint, UpdateMoveStateGoToPoint, null, "GoToPoint");
			_moveStateFollowPathLassoed = new fsm.State(EnterMoveStateFollowPathLassoed, UpdateMoveStateFollowPathLassoed, null, "FollowPathLassoed");
			_interactiveObject = GetComponent<LassoInteraction>();
			GameEventManager.Instance.RegisterListener("OnLassoReachedUrchin", OnLassoReachedUrchin);
			GameEventManager.Instance.RegisterListener("OnPlayerArrivedAtSeaBed", OnPlayerArrivedAtSeaBed);
			// Interaction starts off. Nothing in this class turns it back on.
			_interactiveObject.CanInteract = false;
		}

		protected void Start()
		{
			SetAIState(_aiStateWait);
		}

		protected void OnDestroy()
		{
			GameEventManager.Instance.UnregisterListenerObjectFromAllEvents(this);
		}

		protected void Update()
		{
			UpdateStateMachines();
			// The walk animation only plays while the urchin is both lassoed and in the path move
			// state. During eating, or after the lasso is released mid-path, it shows as not
			// moving.
			bool moving = IsLassoed() && MoveState == _moveStateFollowPathLassoed;
			_animControl.Moving = moving;
		}

		protected bool IsLassoed()
		{
			return PlayerRig.Instance.SelectorBeam.LockedObject == _interactiveObject;
		}

		protected void OnLassoReachedUrchin()
		{
			// Sets the global fake time scale and stop-motion look before the walk to the kelp
			// begins.
			EarthVRApp.FakeTimeScale = 10f;
			_animControl.StopMotionEffect = true;
			SetAIState(_aiStateGoToKelp);
		}

		protected void OnPlayerArrivedAtSeaBed()
		{
		}

		protected void EnterAIStateWait(fsm.State oldState, object data)
		{
		}

		protected void UpdateAIStateWait()
		{
		}

		protected void EnterAIStateGoToKelp(fsm.State oldState, object data)
		{
			SetMoveState(_moveStateFollowPathLassoed, _pathToKelp);
		}

		protected void UpdateAIStateGoToKelp()
		{
			if (_reachedTarget)
			{
				SetAIState(_aiStateEatKelp);
			}
		}

		protected void EnterAIStateEatKelp(fsm.State oldState, object data)
		{
			_eatTimer = 0f;
			// Clearing the move state ends path following, so the urchin stays where the kelp path
			// ended while it eats.
			SetMoveState(null, null);
		}

		protected void UpdateAIStateEatKelp()
		{
			float deltaTime = Time.deltaTime;
			bool lassoed = IsLassoed();
			// The eating animation follows the lasso state frame by frame. For example, at a
			// steady 0.02 s per frame while lassoed, 250 frames reach the 5 s limit.
			_animControl.Eating = lassoed;
			if (lassoed)
			{
				_eatTimer += deltaTime;
				const float eatTime = 5f;
				if (_eatTimer >= eatTime)
				{
					SetAIState(_aiStateGoToBeingEaten);
				}
			}
		}

		protected void ExitAIStateEatKelp(fsm.State newState)
		{
			// Turns eating off on every exit, because the update may have left it true on the last
			// lassoed frame.
			_animControl.Eating = false;
		}

		protected void EnterAIStateGoToBeingEaten(fsm.State oldState, object data)
		{
			SetMoveState(_moveStateFollowPathLassoed, _pathToBeingEaten);
		}

		protected void UpdateAIStateGoToBeingEaten()
		{
			if (_reachedTarget)
			{
				SetAIState(_aiStateBeingEaten);
			}
		}

		protected void EnterAIStateBeingEaten(fsm.State oldState, object data)
		{
		}

		protected void UpdateAIStateBeingEaten()
		{
		}

		protected void EnterMoveStateIdle(fsm.State oldState, object data)
		{
		}

		protected void UpdateMoveStateIdle()
		{
		}

		protected void EnterMoveStateGoToPoint(fsm.State oldState, object data)
		{
		}

		protected void UpdateMoveStateGoToPoint()
		{
		}

		protected void EnterMoveStateFollowPathLassoed(fsm.State oldState, object data)
		{
			// Broadcast on each entry, which here means once for the kelp path and once for the
			// second path.
			GameEventManager.Instance.BroadcastEvent("OnUrchinLassoed");
			// The data must be a WaypointPath with at least one point. Walking always starts at
			// point 0, whatever the urchin's position.
			_path = (WaypointPath)data;
			_pathWaypointIndex = 0;
			Vector3 position = _path.Points[0].position;
			float moveSpeed = _walkSpeed;
			bool snap = false;
			bool avoidCamera = true;
			bool overshoot = false;
			_movementControl.MoveToPoint(position, moveSpeed, snap, avoidCamera, overshoot);
			_reachedTarget = false;
		}

		protected void UpdateMoveStateFollowPathLassoed()
		{
			// The index only advances once movement has arrived and is not stopping. With 3
			// points, the third arrival makes the index 3, which is not less than 3, so
			// `_reachedTarget` is set and no further move is issued.
			if (!_movementControl.IsStopping && _movementControl.IsAtTarget())
			{
				_pathWaypointIndex++;
				if (_pathWaypointIndex >= _path.Points.Length)
				{
					_reachedTarget = true;
				}
				else
				{
					Vector3 position = _path.Points[_pathWaypointIndex].position;
					float moveSpeed = _walkSpeed;
					bool snap = false;
					bool avoidCamera = true;
					bool overshoot = false;
					_movementControl.MoveToPoint(position, moveSpeed, snap, avoidCamera, overshoot);
				}
			}
			else if (IsLassoed())
			{
				// A stop issued while the lasso was off is undone here by re-issuing the move to
				// the same waypoint once the lasso is back.
				if (_movementControl.IsStopping)
				{
					Vector3 position = _path.Points[_pathWaypointIndex].position;
					float moveSpeed = _walkSpeed;
					bool snap = false;
					bool avoidCamera = true;
					bool overshoot = false;
					_movementControl.MoveToPoint(position, moveSpeed, snap, avoidCamera, overshoot);
				}
				if (_animControl.IsPlayingWalk)
				{
					// While the walk clip plays, the move speed comes from its root motion, so
					// travel matches the animation rather than `_walkSpeed`.
					_movementControl.MoveSpeed = _animControl.SpeedFromRootMotion;
				}
			}
			else if (!_movementControl.IsStopping)
			{
				// The lasso was lost while still moving, so the urchin slows to a stop. Once
				// IsStopping is true this branch is skipped, so StopMoving is not re-issued every
				// frame.
				bool snap = false;
				float slowSpeed = 10f;
				_movementControl.StopMoving(snap, slowSpeed);
			}
		}
	}
}
