using UnityEngine;
using jalmebex.fsm;

namespace jalmebex.earth
{
	/// <summary>
	/// Controls squid AI. Different behaviours are selectable with the "BehaviourType" field. 
	/// </summary>
	public class AISquid : AI
	{
		public enum BehaviourType
		{
			Hero,
			KrillHunter,
			Swimmer,
		}

		[SerializeField]
		private BehaviourType _behaviourType = BehaviourType.KrillHunter;

		[SerializeField]
		private WaypointPath _path;

		[SerializeField]
		private Vector3 _wanderRange = new Vector3(5f, 2.5f, 2.5f); // Only applicable to "MillAbout" movement states

		[SerializeField]
		private float _wanderSpeedSlow = 0.5f; // Slower wander speed for FollowPath state
		[SerializeField]
		private float _wanderSpeedFast = 1f; // Faster wander speed for MillAbout state
		[SerializeField]
		private float _chaseSpeed = 2f;

		[SerializeField]
		private float _millAboutPlayerRadius = 2f;
		[SerializeField]
		private float _millAboutPathRadius = 1f;
		[SerializeField]
		private float _millAboutPathFrequencyScale = 0.25f; // Scaled by the player's move speed when following around the path
		[SerializeField]
		private float _millAboutPlayerSpeed = 1f;
		[SerializeField]
		private float _krillBallOrbitRadius = 2f;

		[SerializeField]
		private float _repeatScaleMin = 0.8f;
		[SerializeField]
		private float _repeatScaleMax = 1.2f;

		#region Private variables

		private SquidMovementControl _movementControl;
		private SquidAnimControl _animControl;
		private LassoInteraction _interactiveObject;

		private Vector3 _homePos;

		private WaypointPath _activePath; // Current used path (set to _path if nothing else is provided)

		private bool _reachedTarget;
		private int _pathWaypointIndex;

		private bool _isGreeter;

		private SineMovement _sine = new SineMovement();
		private SineMovement _secondarySine = new SineMovement();
		private float _wanderSpeed = 1f;

		// Swimmer repeat behaviour
		private float _swimmerRepeatDistanceFromCamera;
		private float _swimmerTubeRadius;
		private Vector3 _swimmerTubeDir;
		private Vector3 _swimmerTubeDirUp;
		private Vector3 _swimmerTubeDirRight;

		private float _repeatSwimSpeedMin = 2f;
		private float _repeatSwimSpeedMax = 4f;
		private float _repeatRotRateMin = 0.5f;
		private float _repeatRotRateMax = 1.2f;
		private float _repeatSwimSpeed;
		private float _repeatSwimWaitTime;
		private float _whaleRepelTimer = 0f;

		private const float _blendRateScaleRampRate = 1f;
		private float _blendRateScale = 1f;

		private int _sequenceStep;
		private int SequenceStep
		{
			get { return _sequenceStep; }
			// Setting the step always resets its timer, so each sequence step measures time from
			// its own start.
			set { _sequenceStep = value; _sequenceStepTime = 0f; }
		}
		private float _sequenceStepTime;

		private SquidAttackerGroupController _attackerGroupController;
		private SquidSwimmerGroupController _swimmerGroupController;

		private InstanceBall _krillBall;

		#endregion

		#region Public accessors

		public bool IsHero => _behaviourType == BehaviourType.Hero;
		public bool IsSwimmer => _behaviourType == BehaviourType.Swimmer;

		public bool IsInIdleState => AIState == _aiStateIdle;

		#endregion

		#region AI states

		private State _aiStateIdle;
		private State _aiStateMillAbout;
		private State _aiStateHeroLasso;
		private State _aiStateAttackKrill;
		private State _aiStateOrbitKrill;
		private State _aiStateDisperseAttacker;
		private State _aiStateDisperseSwimmer;
		private State _aiStateWaitToBeLassoed;
		private State _aiStateRepeatSwim;
		private State _aiStateWaitToRepeatSwim;

		#endregion

		#region Move states

		private State _moveStateMillAboutPoint;
		private State _moveStateMillAboutDoubleSineWave;
		private State _moveStateFollowPath;
		private State _moveStateFollowAroundPath;
		private State _moveStateMillAboutAheadOfPlayer;
		private State _moveStateMillAboutKrillBall;

		#endregion

		#region MonoBehaviour methods

		private void Awake()
		{
			_homePos = transform.position;
			_movementControl = GetComponent<SquidMovementControl>();
			_animControl = GetComponent<SquidAnimControl>();

			_aiStateIdle = new State(EnterAIStateIdle, UpdateAIStateIdle, null, "Idle");
			_aiStateMillAbout = new State(EnterAIStateMillAbout, UpdateAIStateMillAbout, null, "MillAbout");
			_aiStateHeroLasso = new State(EnterAIStateHeroLasso, UpdateAIStateHeroLasso, null, "HeroLasso");
			_aiStateAttackKrill = new State(EnterAIStateAttackKrill, UpdateAIStateAttackKrill, ExitAIStateAttackKrill, "AttackKrill");
			_aiStateOrbitKrill = new State(EnterAIStateOrbitKrill, UpdateAIStateOrbitKrill, null, "OrbitKrill");
			_aiStateDisperseAttacker = new State(EnterAIStateDisperseAttacker, UpdateAIStateDisperseAttacker, null, "DisperseAttacker");
			_aiStateDisperseSwimmer = new State(EnterAIStateDisperseSwimmer, UpdateAIStateDisperseSwimmer, null, "DisperseSwimmer");
			_aiStateWaitToBeLassoed = new State(EnterAIStateWaitToBeLassoed, UpdateAIStateWaitToBeLassoed, null, "WaitToBeLassoed");
			_aiStateRepeatSwim = new State(EnterAIStateRepeatSwim, UpdateAIStateRepeatSwim, null, "RepeatSwim");
			_aiStateWaitToRepeatSwim = new State(EnterAIStateWaitToRepeatSwim, UpdateAIStateWaitToRepeatSwim, null, "WaitToRepeatSwim");

			_moveStateMillAboutPoint = new State(EnterMoveStateMillAboutPoint, UpdateMoveStateMillAboutPoint, null, "MillAboutPoint");
			_moveStateMillAboutDoubleSineWave = new State(EnterMoveStateMillAboutDoubleSineWave, UpdateMoveStateMillAboutDoubleSineWave, null, "MillAboutDoubleSineWave");
			_moveStateFollowPath = new State(EnterMoveStateFollowPath, UpdateMoveStateFollowPath, ExitMoveStateFollowPath, "FollowPath");
			_moveStateFollowAroundPath = new State(EnterMoveStateFollowAroundPath, UpdateMoveStateFollowAroundPath, ExitMoveStateFollowAroundPath, "FollowAroundPath");
			_moveStateMillAboutAheadOfPlayer = new State(EnterMoveStateMillAboutAheadOfPlayer, UpdateMoveStateMillAboutAheadOfPlayer, null, "MillAboutAheadOfPlayer");
			_moveStateMillAboutKrillBall = new State(EnterMoveStateMillAboutKrillBall, UpdateMoveStateMillAboutKrillBall, ExitMoveStateMillAboutKrillBall, "MillAboutKrillBall");

			// Only heroes have a LassoInteraction fetched; non-hero code paths that touch
			// _interactiveObject rely on it being null-checked or unreached.
			if (IsHero)
			{
				_interactiveObject = GetComponent<LassoInteraction>();
				_interactiveObject.CanInteract = false;
			}
		}

		protected void OnDestroy()
		{
			// Stop listening to all game events
			GameEventManager.Instance.UnregisterListenerObjectFromAllEvents(this);
		}

		public void SetAttackerGroupController(SquidAttackerGroupController controller)
		{
			_attackerGroupController = controller;
			// A null controller also clears the krill ball, so attack and orbit states must not be
			// entered until a controller is set again.
			if (controller == null)
				_krillBall = null;
			else
				_krillBall = controller.KrillBall;
		}

		public void SetSwimmerGroupController(SquidSwimmerGroupController controller)
		{
			_swimmerGroupController = controller;

			if (controller != null)
			{
				// Tube settings are copied once here; later changes on the controller's transform
				// do not reach this squid.
				if (IsSwimmer)
				{
					_swimmerRepeatDistanceFromCamera = controller.RepeatDistanceFromCamera;
					_swimmerTubeRadius = controller.TubeRadius;

					var controllerTransform = controller.transform;
					_swimmerTubeDir = controllerTransform.forward;
					_swimmerTubeDirUp = controllerTransform.up;
					_swimmerTubeDirRight = controllerTransform.right;

					_repeatSwimSpeedMin = controller.SquidSwimSpeedMin;
					_repeatSwimSpeedMax = controller.SquidSwimSpeedMax;
					_repeatRotRateMin = controller.SquidTubeRotateRateMin;
					_repeatRotRateMax = controller.SquidTubeRotateRateMax;
					
					_movementControl.SetAvoidGroup(controller.AvoidGroup);
					_movementControl.AvoidEnvironmentCollision = controller.AvoidEnvironment;
				}
			}
		}

		protected void Start()
		{
			_sequenceStepTime = 0f;
			// Swimmers stay without a state until StartRepeatSwimmerBehaviour is called; other
			// types begin idle.
			if (_behaviourType != BehaviourType.Swimmer)
				SetAIState(_aiStateIdle);
		}

		protected void Update()
		{
			float dt = Time.deltaTime;

			// After TickSlowBlend zeroes the scale it ramps back to 1 at one unit per second, so a
			// full slow blend lasts one second.
			if (_blendRateScale < 1f)
				_blendRateScale = Mathf.MoveTowards(_blendRateScale, 1f, _blendRateScaleRampRate * dt);

			_sequenceStepTime += dt;

			UpdateStateMachines();
		}

		/// <summary>
		/// Zeroes the blend scale and forwards to movement and animation so all three restart their
		/// slow blend together.
		/// </summary>
		protected void TickSlowBlend()
		{
			_blendRateScale = 0f;

			// Ensure that any already-running parts of the "slow blend" state arrive at the target first
			_movementControl.TickSlowBlend();

			_animControl.TickSlowBlend();
		}

		#endregion

		#region Event handling methods

		public void AttackKrillBall(bool isGreeter)
		{
			SetAIState(_aiStateAttackKrill, isGreeter);
		}

		public void JoinGroupAroundKrillBall()
		{
			SetAIState(_aiStateOrbitKrill);
		}

		public void GoToLassoablePosition()
		{
			SetAIState(_aiStateWaitToBeLassoed);
		}

		public void Disperse()
		{
			if (IsSwimmer)
				SetAIState(_aiStateDisperseSwimmer);
			else
				SetAIState(_aiStateDisperseAttacker);
		}

		public void StartRepeatSwimmerBehaviour()
		{
			SetAIState(_aiStateWaitToRepeatSwim);
		}

		#endregion

		#region AI method implementations

		protected void EnterAIStateIdle(State oldState, object data)
		{
			SetMoveState(null);
		}

		protected void UpdateAIStateIdle()
		{
		}

		protected void EnterAIStateMillAbout(State oldState, object data)
		{
			_wanderSpeed = _wanderSpeedFast;
			_sine.Init(_homePos, _wanderRange, _wanderSpeed, 0.2f, true);
			// The secondary wave runs at 0.31 times the main speed with half-unit range, layering
			// a slower wobble over the wander.
			_secondarySine.Init(Vector3.zero, Vector3.one * 0.5f, Vector3.one * (_wanderSpeed * 0.31f), 0.2f, true);
			SetMoveState(_moveStateMillAboutDoubleSineWave);
		}

		protected void UpdateAIStateMillAbout()
		{
			if (IsHero)
			{
				// Check to start the interaction
				if (PlayerRig.Instance.SelectorBeam.LockedAndReadyObject == _interactiveObject)
				{
					SetAIState(_aiStateHeroLasso);
				}
			}
		}

		protected void EnterAIStateHeroLasso(State oldState, object data)
		{
			TickSlowBlend();
			_pathWaypointIndex = 0;
			SetMoveState(_moveStateFollowAroundPath, _path);
		}

		protected void UpdateAIStateHeroLasso()
		{
			PlayerRig rig = PlayerRig.Instance;
			bool isLassoed = rig.SelectorBeam.LockedAndReadyObject == _interactiveObject;

			// Only re-enter path following while lassoed and the path is unfinished; each entry
			// recomputes the closest waypoint ahead.
			if (isLassoed && MoveState != _moveStateFollowAroundPath && !_reachedTarget)
			{
				// Requires snap to movement due to the path following movement
				SetMoveState(_moveStateFollowAroundPath);
			}
			else if (!isLassoed && MoveState == _moveStateFollowAroundPath)
			{
				// Snap back to a more free-roaming state
				SetMoveState(_moveStateMillAboutAheadOfPlayer);
			}
		}

		protected void EnterAIStateAttackKrill(State oldState, object data)
		{
			_isGreeter = (bool)data;

			TickSlowBlend();
			SetMoveState(null);
			// The krill ball is told to avoid this squid; only one avoid object is held, so the
			// latest attacker wins.
			_krillBall.AvoidObject = transform;
			SequenceStep = 0;
			_animControl.Reverse = true;
			// Re-enabled in ExitAIStateAttackKrill, which runs on any state change away from the
			// attack.
			_movementControl.CreatureAvoidanceEnabled = false; // Disable ZAxis movement / roll during attack
		}

		protected void UpdateAIStateAttackKrill()
		{
			Vector3 myPos = transform.position;

			switch (SequenceStep)
			{
				case 0:
					// Move towards the edge of the ball
					Vector3 targetPos = _krillBall.CentrePos;
					Vector3 dirToTarget;
					float extraDistance = 1f;

					if (_isGreeter)
					{
						dirToTarget = PlayerRig.Instance.CameraTransform.position - targetPos;
						dirToTarget.Normalize();

						// If the squid happens to attack on the on the wrong side of the player
						// (ie: they crossed the camera plane when they spawned, we want to adjust
						// the attack slightly to compensate
						float backwardsDot = Vector3.Dot(dirToTarget, (targetPos - myPos).normalized);
						if (backwardsDot < 0)
						{
							backwardsDot = Mathf.Clamp01(-backwardsDot);
							Vector3 rightAttackDir = Vector3.Cross(dirToTarget, Vector3.right).normalized;
							dirToTarget = Vector3.Lerp(dirToTarget, -rightAttackDir, backwardsDot);
							extraDistance += 2f * backwardsDot;
						}
					}
					else
					{
						dirToTarget = targetPos - myPos;
						dirToTarget.Normalize();
					}
					// Target sits on the ball's surface plus the extra distance, on the side
					// facing the camera for greeters or the squid for attackers.
					targetPos -= dirToTarget * (_krillBall.BallRadius + extraDistance);

					// Smaller angular radius, so it moves up close to the krill ball
					_movementControl.SetVelocityBlendFast();
					// Turn around so we're looking back at the camera.
					Quaternion look = Quaternion.LookRotation(-dirToTarget); // Use look rotation for a space-efficient way to avoid gimbal lock
					_movementControl.MoveToTargetTransform(targetPos, look, _chaseSpeed);
					float nextStepThreshold = 0.2f;
					if (MathUtil.IsPositionClose(myPos, targetPos, nextStepThreshold))
					{
						_animControl.AttackGreet = _isGreeter;
						SequenceStep = 1;
					}
					break;
				case 1:
					// A little bit of a hover at the krill ball
					if (_movementControl.IsAtTarget(0.1f, 5f * Mathf.Deg2Rad)) // Higher angle, as squid will be rolling back and forth
					{
						_movementControl.StopMoving();
						// Start our attack (if no elegant termination point found, then force an animation here)
						_animControl.TriggerAttack = true;
						SequenceStep = 2;
					}
					break;
				case 2:
					// Move away after the tentacles have been deployed
					if (_animControl.AttackNormalizedTime > 0.44f)
					{
						Vector3 targetPoint;
						if (_isGreeter)
						{
							// Move back towards the camera along (roughly) the path we attacked from
							targetPoint = PlayerRig.Instance.CameraTransform.position;
							Vector3 moveDir = (myPos - targetPoint).normalized;
							targetPoint += moveDir * 0.75f;
							_movementControl.LockedBackBendTarget = PlayerRig.Instance.CameraTransform;
						}
						else
						{
							// Move back away from the krill ball along the path we attacked (to a distance outside our angular radius)
							targetPoint = myPos + (myPos - _krillBall.CentrePos).normalized * (_krillBall.BallRadius * 2f + 3f);
						}

						_movementControl.MoveToPoint(targetPoint, _chaseSpeed, false, false);
						SequenceStep = 3;
					}
					break;
				case 3:
					if (_movementControl.IsAtTarget(0.1f, 2f * Mathf.Deg2Rad))
					{
						_movementControl.SetVelocityBlendNormal();
						if (_isGreeter)
							SequenceStep = 4; // Wait for the greeting animation to finish
						else
							SetAIState(_aiStateOrbitKrill);
					}
					break;
				case 4:
					// Key fact is that we wait until the animation has finished, but we have to start returning before this point
					// otherwise the animation is noticeably cut off
					if (_animControl.AttackGreetingNormalizedTime > 0.9f)
					{
						SetAIState(_aiStateOrbitKrill);
					}
					break;
			}
		}

		protected void ExitAIStateAttackKrill(State newState)
		{
			// Clear the avoid object only if it is still this squid, since another attacker may
			// have claimed it since.
			if (_krillBall.AvoidObject == transform)
				_krillBall.AvoidObject = null;

			_animControl.AttackGreet = false;

			// Called on every exit, including interruptions, so the group controller always learns
			// this squid is done; it requires a group controller to be set.
			_attackerGroupController.OnSquidFinishedAttack(this);

			_animControl.Reverse = false;
			_movementControl.LockedBackBendTarget = null;

			_movementControl.CreatureAvoidanceEnabled = true; // Re-enable ZAxis movement / roll after attack
		}

		protected void EnterAIStateOrbitKrill(State oldState, object data)
		{
			_wanderSpeed = _wanderSpeedFast;
			_movementControl.SetVelocityBlendNormal();
			// Snap to appropriate movement (otherwise it'll look wrong!)
			SetMoveState(_moveStateMillAboutKrillBall);
		}

		protected void UpdateAIStateOrbitKrill()
		{
		}

		protected void EnterAIStateDisperseAttacker(State oldState, object data)
		{
			SetMoveState(null);

			// Move off-screen above and to left of the player
			Vector3 dest = transform.position;
			dest.x += Random.Range(-2f, 2f);
			dest.y += Random.Range(0f, 2f);
			dest.z -= 20f;

			_movementControl.MoveToPoint(dest, _wanderSpeedFast, false, true, true);
		}

		protected void UpdateAIStateDisperseAttacker()
		{
			if (_movementControl.IsAtTarget(0.01f, 2f * Mathf.Deg2Rad))
			{
				_movementControl.StopMoving(stopRate: 10f);
				// Clearing the AI state before deactivating stops further updates from running on
				// a hidden squid.
				SetAIState(null);
				gameObject.SetActive(false);
			}
		}

		protected void EnterAIStateDisperseSwimmer(State oldState, object data)
		{
			SetMoveState(null);

			// Move onto screen behind the player
			Vector3 dest = transform.position;
			// Swimmers scatter further (up to ten units sideways and up) and forwards along z,
			// while attackers move back along z.
			dest.x += Random.Range(-10f, 10f);
			dest.y += Random.Range(0f, 10f);
			dest.z += 20f;

			_movementControl.MoveToPoint(dest, _repeatSwimSpeedMax, false, true, true);
		}

		protected void UpdateAIStateDisperseSwimmer()
		{
			if (_movementControl.IsAtTarget(0.01f, 2f * Mathf.Deg2Rad))
			{
				_movementControl.StopMoving(stopRate: 10f);
				SetAIState(null);
				gameObject.SetActive(false);
			}
		}

		protected void EnterAIStateWaitToBeLassoed(State oldState, object data)
		{
			WaypointPath path = _attackerGroupController.SquidIntroPath;

			_movementControl.SetVelocityBlendFast();
			SetMoveState(_moveStateFollowPath, path);
		}

		protected void UpdateAIStateWaitToBeLassoed()
		{
			if (_interactiveObject.CanInteract)
			{
				// Check to start the interaction
				if (PlayerRig.Instance.SelectorBeam.LockedAndReadyObject == _interactiveObject)
				{
					// Start interaction
					_animControl.UpdateIdleToggle(false);
					_movementControl.SetVelocityBlendSlow();
					SetAIState(_aiStateHeroLasso);
				}
			}
			else
			{
				// Reaching the end of the intro path makes the squid lassoable; the next update
				// then takes the CanInteract branch.
				if (_reachedTarget)
				{
					// End of the path is the intro waiting spot
					SetMoveState(null);
					_movementControl.StopMoving(false, 2.5f);
					_interactiveObject.CanInteract = true;
					_animControl.UpdateIdleToggle(true);
				}
			}
		}

		protected void EnterAIStateRepeatSwim(State oldState, object data)
		{
			SetMoveState(null);

			Vector3 startPos = _swimmerGroupController.transform.position;
			// The tube is the line through the group controller along its forward axis; the circle
			// is centred on the point nearest the player.
			Vector3 closestPoint = MathUtil.ClosestPointOnLine(PlayerRig.Instance.transform.position, startPos, startPos + _swimmerTubeDir);

			// Initialise position relative to closest point
			_sine.Init(Vector3.zero, new Vector3(_swimmerTubeRadius, _swimmerTubeRadius, 0f) * Random.Range(1f, 1.5f), Random.Range(_repeatRotRateMin, _repeatRotRateMax), 0.2f, true);
			Vector3 offsetCirclePos = closestPoint +
				_swimmerTubeDirUp * _sine.Position.y +
				_swimmerTubeDirRight * _sine.Position.x;

			// Extend distance from camera
			offsetCirclePos -= _swimmerTubeDir * _swimmerRepeatDistanceFromCamera;

			Vector3 posAfterStart = offsetCirclePos;
			// Aim one tube radius further along the axis, so the first move heads forward rather
			// than towards the current position.
			posAfterStart += _swimmerTubeDir * _swimmerTubeRadius;

			// Kickstart acceleration
			_movementControl.StartGenericAccelerateCycle();

			// Move to the start position immediately
			transform.position = offsetCirclePos;

			float scalePerc = Random.value;
			transform.localScale = Vector3.one * Mathf.Lerp(_repeatScaleMin, _repeatScaleMax, scalePerc);
			// The same random value drives scale and speed, so larger squid always swim faster,
			// e.g. 0.5 gives scale 1.0 and speed 3 with the default ranges.
			_repeatSwimSpeed = Mathf.Lerp(_repeatSwimSpeedMin, _repeatSwimSpeedMax, scalePerc);

			_whaleRepelTimer = 0f;

			// Reset memory variables for squid movement control
			_movementControl.ResetRepeatSwim();
			_movementControl.MoveToPoint(posAfterStart, _repeatSwimSpeed, false, true, true);

			// Randomly animate the squid
			_animControl.RandomizeNormalizedTime();
		}

		protected void UpdateAIStateRepeatSwim()
		{
			float dt = Time.deltaTime;

			PlayerRig playerRig = PlayerRig.Instance;

			Vector3 myPos = transform.position;
			Vector3 groupPos = _swimmerGroupController.transform.position;
			Vector3 closestPoint = MathUtil.ClosestPointOnLine(myPos, groupPos, groupPos + _swimmerTubeDir);

			_sine.Update(dt);

			// The swimmer has passed the start point again along the tube axis; re-entering
			// RepeatSwim respawns it behind the camera, so the school loops endlessly.
			bool isPrePoint = myPos.z >= playerRig.CameraTransform.position.z + _swimmerRepeatDistanceFromCamera * _swimmerTubeDir.z;

			if (isPrePoint)
			{
				// Repeat swimming
				SetAIState(_aiStateRepeatSwim);
				return;
			}

			// Repelwhale uses a path at the start / end which pushes the squids outwards
			// towards the circumference of the circle they swim in (otherwise they'd get
			// snagged on the whale girder or pass through its land towers).
			// To compensate for this we need to flip the direction of the squids
			Vector3 movePoint = closestPoint +
				_swimmerTubeDirUp * _sine.Position.y +
				_swimmerTubeDirRight * _sine.Position.x;

			Transform repelWhale = _movementControl.RepelWhaleTransform;
			if (repelWhale != null)
			{
				Vector3 whalePos = repelWhale.position;
				Vector3 whaleClosestPoint = MathUtil.ClosestPointOnLine(myPos, whalePos, whalePos + _swimmerTubeDir);
				Vector3 flipMeNormalized = (myPos - whaleClosestPoint).normalized;
				// The outward push ramps in over four seconds (timer * 0.25 clamped to 1) and
				// peaks at eight tube radii; the timer is reset only on entering RepeatSwim.
				movePoint += flipMeNormalized * (_swimmerTubeRadius * MathUtil.EaseInAndOutBlendValue(Mathf.Clamp01(_whaleRepelTimer * 0.25f)) * 8);
				_whaleRepelTimer += dt;
			}

			// The repelwhale path positions us either directly before or directly after the whale,
			// therefore it won't line up with our sinewave swimming. So we extrapolate forwards
			// to ensure we continue to move at this point if the whale hasn't arrived yet.
			movePoint += _swimmerTubeDir * _swimmerTubeRadius;

			// Move to the point we swim at
			_movementControl.MoveToPoint(movePoint, _repeatSwimSpeed, false, true, true);
		}

		protected void EnterAIStateWaitToRepeatSwim(State oldState, object data)
		{
			SetMoveState(null);

			// Wait a random amount between [0,2 * tube half-diameter (ie: the distance between the camera and the point we start again from)]
			// This should spread them out a little, so they aren't simply spat out constantly.
			float maxWaitTime = _swimmerRepeatDistanceFromCamera * 2f / _repeatSwimSpeedMax;
			_repeatSwimWaitTime = Random.Range(0f, maxWaitTime);
		}

		protected void UpdateAIStateWaitToRepeatSwim()
		{
			// AIStateTime is measured from entering this state, so each wait starts counting at
			// zero.
			if (AIStateTime > _repeatSwimWaitTime)
			{
				SetAIState(_aiStateRepeatSwim);
			}
		}

		#endregion

		#region Move States

		protected void EnterMoveStateMillAboutPoint(State oldState, object data)
		{
		}

		protected void UpdateMoveStateMillAboutPoint()
		{
			float dt = Time.deltaTime;

			_sine.Update(dt);

			Vector3 pos = _sine.Position;
			float moveSpeed = _wanderSpeed;

			_movementControl.MoveToPoint(pos, moveSpeed);
		}

		protected void EnterMoveStateMillAboutDoubleSineWave(State oldState, object data)
		{
		}

		protected void UpdateMoveStateMillAboutDoubleSineWave()
		{
			float dt = Time.deltaTime;

			_sine.Update(dt);
			_secondarySine.Update(dt);

			Vector3 pos = _sine.Position + _secondarySine.Position;
			float moveSpeed = _wanderSpeed;

			_movementControl.MoveToPoint(pos, moveSpeed);
		}

		protected void CheckToggleAutoLockToPath()
		{
			// Check whether we've reached an auto-lock path point
			if (_interactiveObject != null)
			{
				// Auto-lock is looked up on the path being followed.
				if (_activePath.IsAutoLockWaypoint(_pathWaypointIndex))
				{
					// If we're not already auto-locked, start now
					if (!_interactiveObject.IsAutoLocked)
					{
						_interactiveObject.AutoLock();
					}
				}
				else if (_interactiveObject.IsAutoLocked)
				{
					// Release from auto lock
					_interactiveObject.ReleaseAutoLock();
				}
			}
		}

		protected void EnterMoveStateFollowPath(State newState, object data)
		{
			_activePath = (WaypointPath)data ?? _path;
			TickSlowBlend();
			float moveSpeed = _wanderSpeedFast;

			_pathWaypointIndex = _activePath.GetClosestPathWaypointIndex(transform.position);
			var points = _activePath.Points;
			Vector3 pathPoint = points[_pathWaypointIndex].position;

			// If it's behind us, skip to the next point along
			if (PathManager.Instance.IsClosestPointBehind(transform.position, points, _pathWaypointIndex))
			{
				// Clamped to the last index, so a squid near the end of the path targets the end
				// point instead of running past the array.
				_pathWaypointIndex = Mathf.Min(_pathWaypointIndex + 1, points.Length - 1);
				pathPoint = points[_pathWaypointIndex].position;
			}

			// The end point is passed as not-continuing, so movement settles there instead of
			// carrying its speed through.
			bool isEndPoint = _pathWaypointIndex >= points.Length - 1;
			_movementControl.MoveToPoint(pathPoint, moveSpeed, false, false, !isEndPoint);

			_reachedTarget = false;
			CheckToggleAutoLockToPath();
		}

		protected void UpdateMoveStateFollowPath()
		{
			if (_movementControl.IsAtTarget(0.5f, 2f * Mathf.Deg2Rad))
			{
				TickSlowBlend();
				_pathWaypointIndex++;

				// Running past the last waypoint only sets the flag; the owning AI state decides
				// what happens next and the squid stays at the final target.
				if (_pathWaypointIndex >= _activePath.Points.Length)
				{
					_reachedTarget = true;
					return;
				}

				Vector3 pathPoint = _activePath.Points[_pathWaypointIndex].position;
				float moveSpeed = _wanderSpeedSlow;
				
				bool isEndPoint = _pathWaypointIndex >= _activePath.Points.Length - 1;
				_movementControl.MoveToPoint(pathPoint, moveSpeed, false, false, !isEndPoint, true);

				CheckToggleAutoLockToPath();
			}
		}

		protected void ExitMoveStateFollowPath(State newState)
		{
			if (_interactiveObject != null && _interactiveObject.IsAutoLocked)
			{
				_interactiveObject.ReleaseAutoLock();
			}
		}

		protected void EnterMoveStateFollowAroundPath(State newState, object data)
		{
			_activePath = (WaypointPath)data ?? _path;

			_movementControl.SetVelocityBlendFast();

			// Force the squid to reach the next point as soon as possible (otherwise issues when you quickly lasso / release a squid)
			TickSlowBlend();
			float moveSpeed = PlayerRig.Instance.MoveSpeed;

			_pathWaypointIndex = _activePath.GetClosestPathWaypointIndex(transform.position);
			var points = _activePath.Points;
			Vector3 pathPoint = points[_pathWaypointIndex].position;

			// Ensure the target point is ahead of us (ideally by one unit at least)
			// Point can be closer than current position if squid has left the path
			// (BUT avoid 1) being near to the end of the path, 2) not checking eg for z being after the point depending on where it came to a complete stop)
			float threshold = transform.position.z + 1f;
			// Walks forward until the waypoint is at least one unit ahead in z; Mathf.Min plus the
			// end check stops the loop at the last point, even if no point lies ahead.
			while (pathPoint.z < threshold)
			{
				_pathWaypointIndex = Mathf.Min(_pathWaypointIndex + 1, points.Length-1);
				pathPoint = points[_pathWaypointIndex].position;

				// Without this break the loop would spin forever when the last waypoint is still
				// behind the threshold.
				if (_pathWaypointIndex == points.Length - 1)
					break; // At the end of the path, don't advance further
			}

			// At the end of the path?
			bool isEndPoint = _pathWaypointIndex >= points.Length - 1;

			// If it's lassoable, we're basically revelling in getting lassoed so we use a much smaller scale factor
			_sine.Init(Vector3.zero, new Vector3(1f, 1f, 0f), _millAboutPathFrequencyScale * moveSpeed, 0.2f, true);

			// Some waypoints forbid acceleration; the cycle is only started when the entry
			// waypoint allows it.
			if (!_activePath.IsForcedToDisableAcceleration(_pathWaypointIndex))
			{
				_movementControl.StartGenericAccelerateCycle();
			}

			_reachedTarget = false;
			CheckToggleAutoLockToPath();

			_movementControl.MoveToPoint(pathPoint, moveSpeed, false, true, !isEndPoint);
		}

		protected void UpdateMoveStateFollowAroundPath()
		{
			float moveSpeed = PlayerRig.Instance.MoveSpeed;

			if (_movementControl.IsAtTarget(0.5f, 2f * Mathf.Deg2Rad))
			{
				TickSlowBlend();
				_pathWaypointIndex++;

				// Same end-of-path rule as FollowPath; UpdateAIStateHeroLasso checks
				// _reachedTarget so a finished path is not restarted while still lassoed.
				if (_pathWaypointIndex >= _activePath.Points.Length)
				{
					_reachedTarget = true;
					return;
				}

				Vector3 pathPoint = _activePath.Points[_pathWaypointIndex].position;
				bool isEndPoint = _pathWaypointIndex >= _activePath.Points.Length - 1;

				_movementControl.MoveToPoint(pathPoint, moveSpeed, false, true, !isEndPoint, true);

				CheckToggleAutoLockToPath();

				// Acceleration is ended when a forced-off waypoint is reached, but never restarted
				// later on the same path.
				if (_activePath.IsForcedToDisableAcceleration(_pathWaypointIndex))
				{
					_movementControl.EndGenericAccelerateCycle();
				}
			}
		}

		protected void ExitMoveStateFollowAroundPath(State newState)
		{
			if (_interactiveObject != null && _interactiveObject.IsAutoLocked)
			{
				_interactiveObject.ReleaseAutoLock();
			}

			// Always end the acceleration cycle and drop to the slow blend so the next state
			// starts from a calm speed.
			_movementControl.EndGenericAccelerateCycle();

			_movementControl.SetVelocityBlendSlow();
		}

		protected void EnterMoveStateMillAboutAheadOfPlayer(State newState, object data)
		{
			// Slow the squid to their faster repeat time (if it gets lassoed they'll skip to the faster free-roaming speed as normal)
			TickSlowBlend();
			float moveSpeed = _millAboutPlayerSpeed;

			_sine.Init(Vector3.zero, new Vector3(_millAboutPlayerRadius, _millAboutPlayerRadius * 0.5f, _millAboutPlayerRadius), moveSpeed, 0.2f, true);
		}

		protected void UpdateMoveStateMillAboutAheadOfPlayer()
		{
			float dt = Time.deltaTime;

			var playerRig = PlayerRig.Instance;

			// Keep us ahead of the player
			Vector3 onTubePos = playerRig.transform.position;
			// If the player is within a second of the end of the path, we don't reposition
			// This gives a nice effect, but also ensures the player doesn't get ahead of them
			var beam = playerRig.SelectorBeam;
			if (beam.PreventFollow)
			{
				// End of the path - just snap them towards the end of the path
				onTubePos = _path.GetClosestPointOnPath(onTubePos);
			}
			
			// Keep the orbit centre two radii ahead in z so the squid stays in front of the
			// player.
			onTubePos.z += _millAboutPlayerRadius * 2f;
			_sine.UpdateAndSetCentre(onTubePos, dt);
			
			_movementControl.MoveToPoint(_sine.Position, _millAboutPlayerSpeed);
		}

		private bool _firstTimeMillAboutKrillBall = true;

		protected void EnterMoveStateMillAboutKrillBall(State newState, object data)
		{
			TickSlowBlend();

			// A negative fourth argument is passed here where other states use 0.2.
			_sine.Init(_krillBall.CentrePos, Vector3.one * _krillBallOrbitRadius, _wanderSpeed, -0.1f, true);

			// NOTE - first time causes the squids to snap
			if (_firstTimeMillAboutKrillBall)
			{
				_firstTimeMillAboutKrillBall = false;
			}
			else
			{
				// Start from current position to match the speeds as nicely as possible
				_sine.PhaseMatchPosition(transform.position, 1.5f);
			}

			// Kickstart the acceleration
			_movementControl.StartGenericAccelerateCycle();
		}

		protected void UpdateMoveStateMillAboutKrillBall()
		{
			float dt = Time.deltaTime;

			// Update krill ball position
			Vector3 krillBallPos = _krillBall.CentrePos;
			_sine.UpdateAndSetCentre(krillBallPos, dt);

			Vector3 posWithOffset = _sine.Position;

			// Arrange in circle
			Vector3 dirToOut = (posWithOffset - krillBallPos).normalized * _krillBallOrbitRadius;
			// Project the sine point onto a circle of the orbit radius so the squid keeps a fixed
			// distance from the ball centre.
			posWithOffset = krillBallPos + dirToOut;

			_movementControl.MoveToPoint(posWithOffset, _wanderSpeed);
		}

		protected void ExitMoveStateMillAboutKrillBall(State newState)
		{
			// Remove burst acceleration
			_movementControl.EndGenericAccelerateCycle();
		}
		#endregion
	}
}
