/*
 * Steers a whale through AI states that each pick a move state, and that move state feeds target
 * points to WhaleMovementControl.MoveToPoint. A Hero swims its intro path, makes the path's end
 * its home, and then mills about on a sine wobble around that home. When the beam locks on and is
 * ready, it switches to following the main path, falling back to milling ahead of the player
 * whenever the lock drops. Timeline callbacks hand the pose to the root Animator and back, and the
 * end of the intro timeline switches to WaitToBeLassoed. The path move states share `_path`,
 * `_pathWaypointIndex` and `_reachedTarget`, and waypoints flagged for auto lock make the
 * LassoInteraction lock itself.
 */
using UnityEngine;

namespace jalmebex.earth
{
	/// <summary>
	/// Whale behaviour. Only the Hero type registers lasso events, gets a LassoInteraction, and
	/// starts on its intro path (or with a null AI state without one); a Lurker never enters a
	/// state from Start.
	/// </summary>
	public class AIWhale : AI
	{
		public enum BehaviourType
		{
			Hero,
			Lurker
		}

		[SerializeField]
		private BehaviourType _behaviourType = BehaviourType.Lurker;

		private WhaleMovementControl _movementControl;

		private WhaleAnimControl _animControl;

		private LassoInteraction _interactiveObject;

		private Animator _rootAnimator;

		[SerializeField]
		private WaypointPath _mainPath;

		/// <summary>
		/// Set to the spawn position in Awake and to the intro path's end when the intro finishes.
		/// It is the centre of the MillAbout wobble.
		/// </summary>
		private Vector3 _homePos;

		[SerializeField]
		private Vector3 _wanderRange = new Vector3(20f, 10f, 20f);

		[SerializeField]
		private float _wanderSpeedSlow = 0.5f;

		[SerializeField]
		private float _wanderSpeedFast = 1f;

		[SerializeField]
		private WaypointPath _introPath;

		[SerializeField]
		private string _eventBecomeLassoable;

		[SerializeField]
		private string _sendEventLassoed;

		[SerializeField]
		private string _sendEventReadyToPlayIntro;

		/// <summary>
		/// Shared by three move states. Each one calls Init on entry, so the wobble is set up again
		/// whenever the move state changes.
		/// </summary>
		private SineMovement _sine = new SineMovement();

		private WaypointPath _path;

		private bool _reachedTarget;

		private int _pathWaypointIndex;

		/// <summary>
		/// Unit direction from the whale toward the waypoint it was last sent to by FollowPath.
		/// </summary>
		private Vector3 _lastPathDirection;

		private float _wanderSpeed = 1f;

		[SerializeField]
		private float _chaseSpeed = 2f;

		[SerializeField]
		private float _millAboutPathRadius = 5f;

		[SerializeField]
		private float _millAboutPathFrequencyScale = 0.25f;

		private const float _millAboutPlayerRadius = 2f;

		private float _millAboutPlayerSpeed = 0.25f;

		private const float _millAboutPlayerZOffset = 10f;

		/// <summary>
		/// The tracking point travels along the main path at the player's speed. The whale is
		/// steered to this point plus an offset eased between the offsets of the segment's two
		/// ends.
		/// </summary>
		private Vector3 _pathTrackingPoint;

		private Vector3 _pathTrackingTarget;

		private Vector3 _pathTrackingStartPoint;

		private Vector3 _pathTrackingDirection;

		private Vector3 _pathTrackingTargetOffset;

		private Vector3 _pathTrackingStartPointOffset;

		private const float _blendRateScaleRampRate = 1f;

		/// <summary>
		/// Dropped to 0 by TickSlowBlend and ramped back to 1 in Update.
		/// </summary>
		private float _blendRateScale = 1f;

		private fsm.State _aiStateIntro;

		private fsm.State _aiStateWaitToBeLassoed;

		private fsm.State _aiStateMillAbout;

		private fsm.State _aiStateHeroLasso;

		private fsm.State _moveStateMillAboutPoint;

		private fsm.State _moveStateFollowPath;

		private fsm.State _moveStateFollowAroundPath;

		private fsm.State _moveStateMillAboutAheadOfPlayer;

		public bool IsHero => _behaviourType == BehaviourType.Hero;

		/// <summary>
		/// A path with no points counts as no intro path.
		/// </summary>
		private bool HasIntroPath => _introPath != null && _introPath.Points.Length > 0;

		private void Awake()
		{
			_homePos = base.transform.position;
			_movementControl = GetComponent<WhaleMovementControl>();
			_animControl = GetComponent<WhaleAnimControl>();
			_rootAnimator = GetComponent<Animator>();
			// The root Animator stays off until a timeline sequence starts. The timeline callbacks
			// toggle it and the movement control in opposite directions.
			if (_rootAnimator != null)
			{
				_rootAnimator.enabled = false;
			}
			_aiStateIntro = new fsm.State(EnterAIStateIntro, UpdateAIStateIntro, null, "Intro");
			_aiStateWaitToBeLassoed = new fsm.State(EnterAIStateWaitToBeLassoed, UpdateAIStateWaitToBeLassoed, null, "WaitToBeLassoed");
			_aiStateMillAbout = new fsm.State(EnterAIStateMillAbout, UpdateAIStateMillAbout, ExitAIStateMillAbout, "MillAbout");
			_aiStateHeroLasso = new fsm.State(EnterAIStateHeroLasso, UpdateAIStateHeroLasso, null, "HeroLasso");
			_moveStateMillAboutPoint = new fsm.State(EnterMoveStateMillAboutPoint, UpdateMoveStateMillAboutPoint, null, "MillAboutPoint");
			_moveStateFollowPath = new fsm.State(EnterMoveStateFollowPath, UpdateMoveStateFollowPath, ExitMoveStateFollowPath, "FollowPath");
			_moveStateFollowAroundPath = new fsm.State(EnterMoveStateFollowAroundPath, UpdateMoveStateFollowAroundPath, ExitMoveStateFollowAroundPath, "FollowAroundPath");
			_moveStateMillAboutAheadOfPlayer = new fsm.State(EnterMoveStateMillAboutAheadOfPlayer, UpdateMoveStateMillAboutAheadOfPlayer, ExitMoveStateMillAboutAheadOfPlayer, "MillAboutAheadOfPlayer");
			// Only a Hero gets a LassoInteraction; for a Lurker `_interactiveObject` stays null.
			// The event name is serialized and may be empty, and EnterAIStateMillAbout treats an
			// empty name as lassoable at once.
			if (IsHero)
			{
				_interactiveObject = GetComponent<LassoInteraction>();
				GameEventManager.Instance.TryRegisterListener(_eventBecomeLassoable, BecomeLassoable);
				// The "WhaleFollowPath" event releases any auto lock and makes the whale
				// non-interactive again.
				GameEventManager.Instance.RegisterListener("WhaleFollowPath", ReleaseAutoLasso);
				_interactiveObject.CanInteract = false;
			}
		}

		private void ReleaseAutoLasso()
		{
			if (_interactiveObject != null)
			{
				_interactiveObject.ReleaseAutoLock();
				_interactiveObject.CanInteract = false;
			}
		}

		protected void OnDestroy()
		{
			GameEventManager.Instance.UnregisterListenerObjectFromAllEvents(this);
		}

		protected void Start()
		{
			// Lurker has no case, so it is left with no AI state.
			switch (_behaviourType)
			{
			case BehaviourType.Hero:
				// A Hero swims its intro path if it has one; otherwise it waits with no AI state until a
				// timeline or PlayMaker call picks one.
				SetAIState(HasIntroPath ? _aiStateIntro : null);
				GameEventManager.Instance.TryBroadcastEvent(_sendEventReadyToPlayIntro);
				break;
			}
		}

		protected void Update()
		{
			float deltaTime = Time.deltaTime;
			if (_blendRateScale < 1f)
			{
				// Example: at 60 frames per second the scale gains 1/60 each frame, so it climbs
				// from 0 back to 1 in about one second.
				_blendRateScale = Mathf.MoveTowards(_blendRateScale, 1f, _blendRateScaleRampRate * deltaTime);
			}
			UpdateStateMachines();
		}

		/// <summary>
		/// Restarts the slow blend in the movement and animation controls together, along with the
		/// local ramp.
		/// </summary>
		protected void TickSlowBlend()
		{
			_blendRateScale = 0f;
			_movementControl.TickSlowBlend();
			_animControl.TickSlowBlend();
		}

		public void BecomeLassoable()
		{
			_interactiveObject.CanInteract = true;
		}

		/// <summary>
		/// While a timeline plays, the root Animator drives the pose, so the bends are zeroed and
		/// movement control is disabled.
		/// </summary>
		private void OnTimelineSequenceStart()
		{
			if (_rootAnimator != null)
			{
				_rootAnimator.enabled = true;
			}
			_animControl.BendX = 0f;
			_animControl.BendY = 0f;
			_movementControl.enabled = false;
		}

		private void OnTimelineSequenceFinish(TimelineController controller)
		{
			if (_rootAnimator != null)
			{
				_rootAnimator.enabled = false;
			}
			float slowSpeed = 10f;
			// Stops with snap on before movement control is re-enabled, so it starts from rest.
			_movementControl.StopMoving(true, slowSpeed);
			_movementControl.enabled = true;
			// Only the timeline with this exact name switches to WaitToBeLassoed; any other
			// timeline leaves the AI state as it is.
			if (controller.name == "Timeline_Whale_Intro")
			{
				SetAIState(_aiStateWaitToBeLassoed);
			}
		}

		protected void EnterAIStateIntro(fsm.State oldState, object data)
		{
			_pathWaypointIndex = 0;
			SetMoveState(_moveStateFollowPath, _introPath);
		}

		protected void UpdateAIStateIntro()
		{
			if (_reachedTarget)
			{
				// Home moves to where the intro ended, so milling is centred there and not at the
				// spawn point.
				_homePos = base.transform.position;
				SetAIState(_aiStateMillAbout);
			}
		}

		public void CalledFromPlayMakerForQuickStart()
		{
			// Jumps straight into MillAbout without playing the intro.
			SetAIState(_aiStateMillAbout);
			_pathWaypointIndex = _mainPath.GetClosestPathWaypointIndex(base.transform.position);
		}

		protected void EnterAIStateWaitToBeLassoed(fsm.State oldState, object data)
		{
			SetMoveState(null, null);
		}

		protected void UpdateAIStateWaitToBeLassoed()
		{
			// On lock, both state machines are cleared and the lasso auto-locks before the
			// serialized event is sent. The AI then stays with no state until something else sets
			// one.
			if (PlayerRig.Instance.SelectorBeam.LockedAndReadyObject == _interactiveObject)
			{
				SetMoveState(null, null);
				SetAIState(null);
				_interactiveObject.AutoLock();
				GameEventManager.Instance.BroadcastEvent(_sendEventLassoed);
			}
		}

		protected void EnterAIStateMillAbout(fsm.State oldState, object data)
		{
			_movementControl.DirectionLock = true;
			_movementControl.BodyBendForwards = true;
			_wanderSpeed = _wanderSpeedFast;
			// The wobble is centred on home with an amplitude of 2, 1 and 2 units, and the
			// movement flags set above are cleared again in the exit handler.
			_sine.Init(_homePos, new Vector3(2f, 1f, 2f), _millAboutPlayerSpeed, 0.2f);
			SetMoveState(_moveStateMillAboutPoint);
			// With no become-lassoable event configured, the whale is interactable as soon as it
			// starts milling. Otherwise it waits for BecomeLassoable.
			if (string.IsNullOrEmpty(_eventBecomeLassoable))
			{
				_interactiveObject.CanInteract = true;
			}
		}

		protected void UpdateAIStateMillAbout()
		{
			if (PlayerRig.Instance.SelectorBeam.LockedAndReadyObject == _interactiveObject)
			{
				SetAIState(_aiStateHeroLasso);
			}
		}

		protected void ExitAIStateMillAbout(fsm.State newState)
		{
			_movementControl.DirectionLock = false;
			_movementControl.BodyBendForwards = false;
		}

		protected void EnterAIStateHeroLasso(fsm.State oldState, object data)
		{
			TickSlowBlend();
			_pathWaypointIndex = 0;
			SetMoveState(_moveStateFollowAroundPath, _mainPath);
		}

		protected void UpdateAIStateHeroLasso()
		{
			// Losing the lock switches to milling ahead of the player. Regaining it re-enters
			// FollowAroundPath, which starts again from the closest waypoint rather than from the
			// start. After the path end is reached, regaining the lock does not restart the path.
			bool lockedAndReady = PlayerRig.Instance.SelectorBeam.LockedAndReadyObject == _interactiveObject;
			if (lockedAndReady && MoveState != _moveStateFollowAroundPath && !_reachedTarget)
			{
				SetMoveState(_moveStateFollowAroundPath, _mainPath);
			}
			else if (!lockedAndReady && MoveState == _moveStateFollowAroundPath)
			{
				SetMoveState(_moveStateMillAboutAheadOfPlayer);
			}
		}

		protected void EnterMoveStateMillAboutPoint(fsm.State oldState, object data)
		{
		}

		protected void UpdateMoveStateMillAboutPoint()
		{
			float deltaTime = Time.deltaTime;
			// The wobble advances and the move is re-issued every frame, so the whale keeps
			// chasing a moving point.
			_sine.Update(deltaTime);
			Vector3 position = _sine.Position;
			float moveSpeed = _wanderSpeed;
			bool snap = false;
			bool avoidCamera = true;
			bool overshoot = false;
			_movementControl.MoveToPoint(position, moveSpeed, snap, avoidCamera, overshoot);
		}

		/// <summary>
		/// Keeps the auto lock in step with the current waypoint's flag: it locks on reaching a
		/// flagged waypoint and releases on the first unflagged one.
		/// </summary>
		protected void CheckToggleAutoLockToPath()
		{
			if (_interactiveObject != null)
			{
				if (_path.IsAutoLockWaypoint(_pathWaypointIndex))
				{
					if (!_interactiveObject.IsAutoLocked)
					{
						_interactiveObject.AutoLock();
					}
				}
				else if (_interactiveObject.IsAutoLocked)
				{
					_interactiveObject.ReleaseAutoLock();
				}
			}
		}

		protected void EnterMoveStateFollowPath(fsm.State newState, object data)
		{
			_path = (WaypointPath)data;
			TickSlowBlend();
			float speed = PlayerRig.Instance.MoveSpeed;
			// Starts from the closest waypoint and moves one ahead if that point is behind the
			// whale, capped at the last index. For example, with 5 points and a closest index of 4
			// that is behind, the index stays 4.
			_pathWaypointIndex = _path.GetClosestPathWaypointIndex(base.transform.position);
			Transform[] points = _path.Points;
			Vector3 targetPosition = points[_pathWaypointIndex].position;
			if (PathManager.Instance.IsClosestPointBehind(base.transform.position, points, _pathWaypointIndex))
			{
				_pathWaypointIndex = Mathf.Min(_pathWaypointIndex + 1, points.Length - 1);
				targetPosition = points[_pathWaypointIndex].position;
			}
			bool isLastPoint = _pathWaypointIndex >= points.Length - 1;
			bool snap = false;
			bool avoidCamera = true;
			// Overshoot is on for every point except the last, so the whale carries through
			// intermediate waypoints and comes to rest only at the end.
			bool overshoot = !isLastPoint;
			_movementControl.MoveToPoint(targetPosition, speed, snap, avoidCamera, overshoot);
			_reachedTarget = false;
			_lastPathDirection = (targetPosition - base.transform.position).normalized;
			CheckToggleAutoLockToPath();
		}

		protected void UpdateMoveStateFollowPath()
		{
			if (_movementControl.IsAtTarget())
			{
				// On each arrival the blend restarts and the speed is read again from the player,
				// so pace follows the player waypoint by waypoint.
				TickSlowBlend();
				_pathWaypointIndex++;
				if (_pathWaypointIndex >= _path.Points.Length)
				{
					_reachedTarget = true;
					return;
				}
				Vector3 position = _path.Points[_pathWaypointIndex].position;
				float moveSpeed = PlayerRig.Instance.MoveSpeed;
				bool snap = false;
				bool avoidCamera = true;
				bool overshoot = _pathWaypointIndex < _path.Points.Length - 1;
				bool blendTargetPoint = true;
				_movementControl.MoveToPoint(position, moveSpeed, snap, avoidCamera, overshoot, blendTargetPoint);
				_lastPathDirection = (position - base.transform.position).normalized;
				CheckToggleAutoLockToPath();
			}
		}

		protected void ExitMoveStateFollowPath(fsm.State newState)
		{
			// Leaving the path always drops an auto lock it may have set.
			if (_interactiveObject != null && _interactiveObject.IsAutoLocked)
			{
				_interactiveObject.ReleaseAutoLock();
			}
		}

		protected void EnterMoveStateFollowAroundPath(fsm.State newState, object data)
		{
			_path = (WaypointPath)data;
			TickSlowBlend();
			float speed = PlayerRig.Instance.MoveSpeed;
			_pathWaypointIndex = _path.GetClosestPathWaypointIndex(base.transform.position);
			Transform[] points = _path.Points;
			Vector3 targetPosition = points[_pathWaypointIndex].position;
			if (PathManager.Instance.IsClosestPointBehind(base.transform.position, points, _pathWaypointIndex))
			{
				_pathWaypointIndex = Mathf.Min(_pathWaypointIndex + 1, points.Length - 1);
				targetPosition = points[_pathWaypointIndex].position;
			}
			// The tracking point starts at the whale and heads straight for the chosen waypoint,
			// so on the first segment the line target and the real target coincide.
			_pathTrackingTarget = targetPosition;
			_pathTrackingPoint = base.transform.position;
			_pathTrackingStartPoint = _pathTrackingPoint;
			_pathTrackingDirection = (_pathTrackingTarget - _pathTrackingPoint).normalized;
			_pathTrackingTargetOffset = _path.GetWaypointOffset(_pathWaypointIndex);
			_pathTrackingStartPointOffset = _path.GetWaypointOffset(_pathWaypointIndex - 1);
			_sine.Init(Vector3.zero, new Vector3(_millAboutPathRadius, _millAboutPathRadius, 0f), _millAboutPathFrequencyScale * speed, 0.2f);
			bool snap = false;
			bool avoidCamera = false;
			bool blendTargetPoint = false;
			bool overshoot = false;
			// Aims at the whale's own position, so it holds in place until the first update
			// supplies a tracking target.
			_movementControl.MoveToPoint(base.transform.position, speed, snap, avoidCamera, overshoot, blendTargetPoint);
			_reachedTarget = false;
			CheckToggleAutoLockToPath();
			if (_interactiveObject != null)
			{
				// The drag point is detached so the update can position it; the exit handler
				// reattaches it.
				_interactiveObject.DetachDragPoint();
			}
		}

		protected void UpdateMoveStateFollowAroundPath()
		{
			float deltaTime = Time.deltaTime;
			_sine.Update(deltaTime);
			Vector3 position = _sine.Position;
			float speed = PlayerRig.Instance.MoveSpeed;
			// `lineTargetPoint` carries on along the previous aim direction for the segment's
			// length. Blending from it to the real target by decelerated progress curves the turn
			// into each new segment: at 0 it aims straight ahead, and at 1 it aims at the
			// waypoint.
			float distStartToTarget = (_pathTrackingTarget - _pathTrackingStartPoint).magnitude;
			Vector3 lineTargetPoint = _pathTrackingStartPoint + _pathTrackingDirection * distStartToTarget;
			// Progress 0..1 along this segment; a zero-length segment counts as done.
			float pathBlendValue = distStartToTarget > 0f ? Mathf.Clamp01((_pathTrackingPoint - _pathTrackingStartPoint).magnitude / distStartToTarget) : 1f;
			pathBlendValue = MathUtil.DecelerateBlendValue(pathBlendValue);
			Vector3 adjustedTarget = Vector3.Lerp(lineTargetPoint, _pathTrackingTarget, pathBlendValue);
			Vector3 previousTrackingDir = (adjustedTarget - _pathTrackingPoint).normalized;
			if (Mathf.Approximately(previousTrackingDir.sqrMagnitude, 0f))
			{
				previousTrackingDir = base.transform.forward;
			}
			// The offset eases from the segment start's offset to the target's offset. It replaces
			// the sine value read above.
			position = Vector3.Lerp(_pathTrackingStartPointOffset, _pathTrackingTargetOffset, MathUtil.EaseInAndOutBlendValue(pathBlendValue));
			float rateScale = 1f;
			_pathTrackingPoint = Vector3.MoveTowards(_pathTrackingPoint, adjustedTarget, speed * rateScale * deltaTime);
			// The tracking point counts as arrived within 0.01 units of the waypoint.
			bool reachedPathTrackingTarget = MathUtil.IsPositionClose(_pathTrackingPoint, _pathTrackingTarget, 0.01f);
			float moveSpeedScale = 1f;
			bool snap = false;
			bool avoidCamera = false;
			bool blendTargetPoint = false;
			bool overshoot = true;
			_movementControl.MoveToPoint(_pathTrackingPoint + position, speed * moveSpeedScale, snap, avoidCamera, overshoot, blendTargetPoint);
			float dragDist = 1f;
			// The drag point trails 1 unit behind the tracking point, along the line it currently
			// lies on. For example, a drag point 3 units behind is pulled in to 1 unit behind,
			// like a rope.
			Vector3 dragDir = (_pathTrackingPoint - _interactiveObject.DragPoint.position).normalized;
			_interactiveObject.DragPoint.position = _pathTrackingPoint - dragDir * dragDist;
			if (reachedPathTrackingTarget)
			{
				TickSlowBlend();
				_pathWaypointIndex++;
				if (_pathWaypointIndex >= _path.Points.Length)
				{
					_reachedTarget = true;
					return;
				}
				_pathTrackingTarget = _path.Points[_pathWaypointIndex].position;
				// The new segment starts where the tracking point is now and keeps its last aim
				// direction, so the curve stays continuous. The target offset becomes the new
				// start offset.
				_pathTrackingStartPoint = _pathTrackingPoint;
				_pathTrackingDirection = previousTrackingDir;
				_pathTrackingStartPointOffset = _pathTrackingTargetOffset;
				_pathTrackingTargetOffset = _path.GetWaypointOffset(_pathWaypointIndex);
				CheckToggleAutoLockToPath();
			}
		}

		protected void ExitMoveStateFollowAroundPath(fsm.State newState)
		{
			if (_interactiveObject != null)
			{
				if (_interactiveObject.IsAutoLocked)
				{
					_interactiveObject.ReleaseAutoLock();
				}
				_interactiveObject.ReAttachDragPoint();
			}
		}

		protected void EnterMoveStateMillAboutAheadOfPlayer(fsm.State newState, object data)
		{
			TickSlowBlend();
			_sine.Init(Vector3.zero, new Vector3(2f, 1f, 2f), _millAboutPlayerSpeed, 0.2f);
			_movementControl.BodyBendForwards = true;
		}

		protected void UpdateMoveStateMillAboutAheadOfPlayer()
		{
			float deltaTime = Time.deltaTime;
			Vector3 centre = PlayerRig.Instance.transform.position;
			// The centre sits 14 units ahead of the player rig along world z and is updated every
			// frame as the player moves.
			float zOffset = 14f;
			centre.z += zOffset;
			_sine.UpdateAndSetCentre(centre, deltaTime);
			// `_millAboutPlayerSpeed` serves as both the wobble rate and the move speed here.
			_movementControl.MoveToPoint(_sine.Position, _millAboutPlayerSpeed);
		}

		protected void ExitMoveStateMillAboutAheadOfPlayer(fsm.State oldState)
		{
			_movementControl.BodyBendForwards = false;
		}
	}
}
