/*
 * Drives one otter with two layered state machines: AI states decide what the otter is doing, and
 * move states steer it toward a point, a transform, a path or a sine-wave wander. Awake builds
 * every state object and caches sibling components. Start picks the first AI state from the
 * behaviour type, and Update advances timers before ticking the machines and the bubble emitter.
 * AI-state updates start move states through SetMoveState and then poll the shared _reachedTarget
 * flag that move-state updates set on arrival. Multi-step AI states count through SequenceStep,
 * and each change of step restarts _sequenceStepTime.
 */
using System;
using UnityEngine;
using jalmebex.fsm;

namespace jalmebex.earth
{
	/// <summary>
	/// Each State is built from enter, update and exit delegates plus a name. Most AI-state enter
	/// methods call TickSlowBlend before choosing a move state, so that movement and animation ease
	/// into the new behaviour.
	/// </summary>
	public class AIOtter : AI
	{
		/// <summary>
		/// Runs before Start, so every state object exists and the components are cached before
		/// Start selects the first AI state.
		/// </summary>
		private void Awake()
		{
			// The spawn position becomes the anchor for wandering, surfacing, diving and going
			// away. OnPlayerArrivedAtSeaBed can later move it to the group controller.
			this._homePos = base.transform.position;
			this._movementControl = base.GetComponent<OtterMovementControl>();
			this._animControl = base.GetComponent<OtterAnimControl>();
			this._audioControl = base.GetComponent<OtterAudioControl>();
			// A null delegate means that phase does nothing for that state. MillAbout, for
			// example, has no update and leaves all per-frame work to its move state.
			this._aiStateHeroIntro = new State(new State.EnterMethod(this.EnterAIStateHeroIntro), new State.UpdateMethod(this.UpdateAIStateHeroIntro), null, "HeroIntro");
			this._aiStateHeroSurfacePrepareForLasso = new State(new State.EnterMethod(this.EnterAIStateHeroSurfacePrepareForLasso), new State.UpdateMethod(this.UpdateAIStateHeroSurfacePrepareForLasso), null, "HeroSurfacePrepareForLasso");
			this._aiStateHeroSurfaceWaitForLasso = new State(new State.EnterMethod(this.EnterAIStateHeroSurfaceWaitForLasso), new State.UpdateMethod(this.UpdateAIStateHeroSurfaceWaitForLasso), null, "HeroSurfaceWaitForLasso");
			this._aiStateHeroDive = new State(new State.EnterMethod(this.EnterAIStateHeroDive), new State.UpdateMethod(this.UpdateAIStateHeroDive), new State.ExitMethod(this.ExitAIStateHeroDive), "HeroDive");
			this._aiStateMillAbout = new State(new State.EnterMethod(this.EnterAIStateMillAbout), null, new State.ExitMethod(this.ExitAIStateMillAbout), "MillAbout");
			this._aiStateInteractWithPlayer = new State(new State.EnterMethod(this.EnterAIStateInteractWithPlayer), new State.UpdateMethod(this.UpdateAIStateInteractWithPlayer), new State.ExitMethod(this.ExitAIStateInteractWithPlayer), "InteractWithPlayer");
			this._aiStateSwimToSurface = new State(new State.EnterMethod(this.EnterAIStateSwimToSurface), new State.UpdateMethod(this.UpdateAIStateSwimToSurface), null, "SwimToSurface");
			this._aiStateWaitAtSurface = new State(new State.EnterMethod(this.EnterAIStateWaitAtSurface), new State.UpdateMethod(this.UpdateAIStateWaitAtSurface), null, "WaitAtSurface");
			this._aiStateDive = new State(new State.EnterMethod(this.EnterAIStateDive), new State.UpdateMethod(this.UpdateAIStateDive), null, "Dive");
			this._aiStateHuntForUrchinSpecific = new State(new State.EnterMethod(this.EnterAIStateHuntForUrchinSpecific), new State.UpdateMethod(this.UpdateAIStateHuntForUrchinSpecific), null, "HuntForUrchinSpecific");
			this._aiStateHuntForUrchinGeneric = new State(new State.EnterMethod(this.EnterAIStateHuntForUrchinGeneric), new State.UpdateMethod(this.UpdateAIStateHuntForUrchinGeneric), new State.ExitMethod(this.ExitAIStateHuntForUrchinGeneric), "HuntForUrchinGeneric");
			this._aiStateGoAway = new State(new State.EnterMethod(this.EnterAIStateGoAway), new State.UpdateMethod(this.UpdateAIStateGoAway), null, "GoAway");
			// Move states get their target through the data argument of SetMoveState. Their enter
			// methods cast it, as EnterMoveStateGoToPoint does to Vector3.
			this._moveStateMillAboutPoint = new State(new State.EnterMethod(this.EnterMoveStateMillAboutPoint), new State.UpdateMethod(this.UpdateMoveStateMillAboutPoint), null, "MillAboutPoint");
			this._moveStateSurfaceIdle = new State(new State.EnterMethod(this.EnterMoveStateSurfaceIdle), new State.UpdateMethod(this.UpdateMoveStateSurfaceIdle), new State.ExitMethod(this.ExitMoveStateSurfaceIdle), "SurfaceIdle");
			this._moveStateSurfaceReady = new State(new State.EnterMethod(this.EnterMoveStateSurfaceReady), new State.UpdateMethod(this.UpdateMoveStateSurfaceReady), new State.ExitMethod(this.ExitMoveStateSurfaceReady), "SurfaceReady");
			this._moveStateGoToPoint = new State(new State.EnterMethod(this.EnterMoveStateGoToPoint), new State.UpdateMethod(this.UpdateMoveStateGoToPoint), null, "GoToPoint");
			this._moveStateGoToPointAndStop = new State(new State.EnterMethod(this.EnterMoveStateGoToPointAndStop), new State.UpdateMethod(this.UpdateMoveStateGoToPointAndStop), null, "GoToPointAndStop");
			this._moveStateGoToPointBlended = new State(new State.EnterMethod(this.EnterMoveStateGoToPointBlended), new State.UpdateMethod(this.UpdateMoveStateGoToPointBlended), null, "GoToPointBlended");
			this._moveStateGoToPointAndMatchTargetDirection = new State(new State.EnterMethod(this.EnterMoveStateGoToPointAndMatchTargetDirection), new State.UpdateMethod(this.UpdateMoveStateGoToPointAndMatchTargetDirection), null, "GoToPointAndMatchTargetDirection");
			this._moveStateGoToTransform = new State(new State.EnterMethod(this.EnterMoveStateGoToTransform), new State.UpdateMethod(this.UpdateMoveStateGoToTransform), null, "GoToTransform");
			this._moveStateGoToTransformAndStop = new State(new State.EnterMethod(this.EnterMoveStateGoToTransformAndStop), new State.UpdateMethod(this.UpdateMoveStateGoToTransformAndStop), null, "GoToTransformAndStop");
			this._moveStateDoubleSineWave = new State(new State.EnterMethod(this.EnterMoveStateDoubleSineWave), new State.UpdateMethod(this.UpdateMoveStateDoubleSineWave), null, "DoubleSineWave");
			this._moveStateMillAboutAndChaseBeam = new State(new State.EnterMethod(this.EnterMoveStateMillAboutAndChaseBeam), new State.UpdateMethod(this.UpdateMoveStateMillAboutAndChaseBeam), new State.ExitMethod(this.ExitMoveStateMillAboutAndChaseBeam), "MillAboutAndChaseBeam");
			this._moveStateFollowPath = new State(new State.EnterMethod(this.EnterMoveStateFollowPath), new State.UpdateMethod(this.UpdateMoveStateFollowPath), new State.ExitMethod(this.ExitMoveStateFollowPath), "FollowPath");
			this._moveStateMillAboutAheadOfPlayer = new State(new State.EnterMethod(this.EnterMoveStateMillAboutAheadOfPlayer), new State.UpdateMethod(this.UpdateMoveStateMillAboutAheadOfPlayer), null, "MillAboutAheadOfPlayer");
			// Only hero otters look up the lasso interaction and listen for these events. The hero
			// states that dereference _interactiveObject depend on this.
			if (this.IsHero)
			{
				this._interactiveObject = base.GetComponent<OtterLassoInteraction>();
				this._waterHeightAffector = base.GetComponent<WaterHeightAffector>();
				GameEventManager.Instance.RegisterListener("OnLassoReachedHeroOtter", new Action(this.OnLassoReachedHeroOtter));
				GameEventManager.Instance.RegisterListener("OnPlayerArrivedAtSeaBed", new Action(this.OnPlayerArrivedAtSeaBed));
				GameEventManager.Instance.RegisterListener("OnReadyToStart", new Action(this.OnReadyToStart));
			}
		}

		/// <summary>
		/// Writing the step, even to the same value, resets _sequenceStepTime to zero. Checks such
		/// as "_sequenceStepTime &gt; 1f" therefore measure time since the step was entered.
		/// </summary>
		private int SequenceStep
		{
			get
			{
				return this._sequenceStep;
			}
			set
			{
				this._sequenceStep = value;
				this._sequenceStepTime = 0f;
			}
		}

		/// <summary>
		/// Decided only by the serialized behaviour type.
		/// </summary>
		public bool IsHero
		{
			get
			{
				return this._behaviourType == AIOtter.BehaviourType.Hero;
			}
		}

		public bool IsUrchinEater
		{
			get
			{
				return this._behaviourType == AIOtter.BehaviourType.UrchinEater;
			}
		}

		public bool IsInWaitingToBeLassoedState
		{
			get
			{
				// True while the hero is at the surface with lasso interaction enabled.
				return this.AIState == this._aiStateHeroSurfaceWaitForLasso;
			}
		}

		public bool IsInInteractWithPlayerState
		{
			get
			{
				return this.AIState == this._aiStateInteractWithPlayer;
			}
		}

		public bool HasPlayerInterestPoint
		{
			get
			{
				// None is the default, so an otter chases nothing until SendToApproachPlayer sets
				// Hand.
				return this._playerInterestPoint != AIOtter.PlayerInterestPoint.None;
			}
		}

		public bool IsApproachingPlayer
		{
			get
			{
				// Set to 5 by SendToApproachPlayer. It counts down only while the otter holds
				// position near the player's hand, and it is zeroed when the approach ends.
				return this._approachPlayerTimer > 0f;
			}
		}

		/// <summary>
		/// Removes this object from every event it registered for. Non-hero otters registered
		/// nothing, so for them this call finds nothing of theirs to remove.
		/// </summary>
		protected void OnDestroy()
		{
			GameEventManager.Instance.UnregisterListenerObjectFromAllEvents(this);
		}

		/// <summary>
		/// InteractWithPlayer, both urchin hunts and the hand approach use the controller without a
		/// null check, so it must be set before any of them runs.
		/// </summary>
		public void SetGroupController(OtterGroupController controller)
		{
			this._groupController = controller;
		}

		/// <summary>
		/// Starts from a zero blend so the first movement eases in. Both generic behaviour types
		/// begin in MillAbout.
		/// </summary>
		protected void Start()
		{
			this.TickSlowBlend();
			this._sequenceStepTime = 0f;
			this._genericUrchinSearchCoolDownTimer = 0f;
			switch (this._behaviourType)
			{
			case AIOtter.BehaviourType.Hero:
				this.SetAIState(this._aiStateHeroIntro, null);
				break;
			case AIOtter.BehaviourType.GenericSurface:
				this.SetAIState(this._aiStateMillAbout, null);
				break;
			case AIOtter.BehaviourType.GenericSeaBed:
				this.SetAIState(this._aiStateMillAbout, null);
				break;
			case AIOtter.BehaviourType.UrchinEater:
				this.SetAIState(this._aiStateHuntForUrchinSpecific, null);
				break;
			}
		}

		/// <summary>
		/// After TickSlowBlend sets _blendRateScale to 0, it climbs at 1 per second. It reaches 0.5
		/// after half a second and 1 after a full second. Step time is advanced before the state
		/// machines tick, so step checks see this frame's time.
		/// </summary>
		protected void Update()
		{
			float deltaTime = Time.deltaTime;
			if (this._blendRateScale < 1f)
			{
				this._blendRateScale = Mathf.MoveTowards(this._blendRateScale, 1f, _blendRateScaleRampRate * deltaTime);
			}
			this._sequenceStepTime += deltaTime;
			this.UpdateStateMachines();
			this.UpdateBubbleEmitter();
		}

		/// <summary>
		/// Picks a point in a box centred on _homePos with half-extents _wanderRange. With the
		/// default range (5, 2.5, 2.5), x falls between home.x-5 and home.x+5.
		/// </summary>
		private Vector3 RandomPointInWanderRange()
		{
			float offsetX = UnityEngine.Random.Range(-this._wanderRange.x, this._wanderRange.x);
			float offsetY = UnityEngine.Random.Range(-this._wanderRange.y, this._wanderRange.y);
			float offsetZ = UnityEngine.Random.Range(-this._wanderRange.z, this._wanderRange.z);
			return this._homePos + new Vector3(offsetX, offsetY, offsetZ);
		}

		/// <summary>
		/// The emitter is optional. Bubbles play while the neck joint is below y = -0.5. Play or
		/// Stop is called only when the emitter's state differs from that test, so it switches once
		/// per crossing and is not restarted every frame. For example, a neck at y = -0.6 with the
		/// emitter idle triggers Play.
		/// </summary>
		protected void UpdateBubbleEmitter()
		{
			if (this._bubbleEmitter != null)
			{
				float bubbleDepth = -0.5f;
				bool underwater = this._animControl.NeckJoint.position.y < bubbleDepth;
				bool isEmitting = this._bubbleEmitter.isEmitting;
				if (isEmitting != underwater)
				{
					if (underwater)
					{
						this._bubbleEmitter.Play();
					}
					else
					{
						this._bubbleEmitter.Stop();
					}
				}
			}
		}

		/// <summary>
		/// Restarts the blend ramp in Update and tells the movement and animation controls to blend
		/// slowly as well, so each behaviour change eases in instead of snapping.
		/// </summary>
		protected void TickSlowBlend()
		{
			this._blendRateScale = 0f;
			this._movementControl.TickSlowBlend();
			this._animControl.TickSlowBlend();
		}

		protected Vector3 GetBeamHitPosition()
		{
			return PlayerRig.Instance.SelectorBeam.RayHitPoint;
		}

		protected Vector3 GetBeamStartPosition()
		{
			return PlayerRig.Instance.SelectorBeam.BeamStartPoint;
		}

		/// <summary>
		/// Face uses the camera position and Hand uses the beam start. None and Pointer both fall
		/// back to the beam's dot point.
		/// </summary>
		protected Vector3 GetPlayerInterestPosition()
		{
			PlayerRig instance = PlayerRig.Instance;
			switch (this._playerInterestPoint)
			{
			case AIOtter.PlayerInterestPoint.Pointer:
				return instance.SelectorBeam.DotPoint;
			case AIOtter.PlayerInterestPoint.Hand:
				return instance.SelectorBeam.BeamStartPoint;
			case AIOtter.PlayerInterestPoint.Face:
				return instance.CameraTransform.position;
			default:
				return instance.SelectorBeam.DotPoint;
			}
		}

		/// <summary>
		/// Passing null makes EnterAIStateSwimToSurface use the home position at surface height.
		/// </summary>
		public void SendToSurface()
		{
			this.SetAIState(this._aiStateSwimToSurface, null);
		}

		/// <summary>
		/// Changes no AI state. It takes effect through UpdateMoveStateMillAboutAndChaseBeam, which
		/// reads the Hand interest point, and while the timer is positive
		/// UpdateAIStateInteractWithPlayer starts no urchin searches.
		/// </summary>
		public void SendToApproachPlayer()
		{
			this._playerInterestPoint = AIOtter.PlayerInterestPoint.Hand;
			this._approachPlayerTimer = 5f;
			this.TickSlowBlend();
		}

		/// <summary>
		/// Urchin eaters ignore this and keep their own sequence.
		/// </summary>
		public void OnPlayerArrived()
		{
			if (!this.IsUrchinEater)
			{
				this.SetAIState(this._aiStateInteractWithPlayer, null);
			}
		}

		public void GoAway()
		{
			this.SetAIState(this._aiStateGoAway, null);
		}

		/// <summary>
		/// Acts only during the intro. Setting step 3 matches no case in UpdateAIStateHeroIntro, so
		/// that update does nothing afterwards.
		/// </summary>
		protected void OnLassoReachedHeroOtter()
		{
			if (this.AIState == this._aiStateHeroIntro)
			{
				this._interactiveObject.CanInteract = false;
				this._interactiveObject.UseSavedValues();
				this._movementControl.BodyBendForwards = false;
				this.TickSlowBlend();
				this.SetMoveState(null, null);
				this.SequenceStep = 3;
			}
		}

		/// <summary>
		/// Re-anchors _homePos on the group controller so later wandering centres on the group. It
		/// then disables lassoing and hands over to player interaction.
		/// </summary>
		protected void OnPlayerArrivedAtSeaBed()
		{
			if (this._groupController != null)
			{
				this._groupController.OnHeroOtterArrived(this);
				this._homePos = this._groupController.transform.position;
			}
			this._interactiveObject.CanInteract = false;
			this.TickSlowBlend();
			this.SetAIState(this._aiStateInteractWithPlayer, null);
		}

		/// <summary>
		/// Unblocks step 0 of the hero intro.
		/// </summary>
		protected void OnReadyToStart()
		{
			this._gameStarted = true;
		}

		/// <summary>
		/// Without toSeaBed, places the hero straight at the surface, one unit past home in z, and
		/// puts it in the waiting-for-lasso state. With toSeaBed, runs the sea-bed arrival
		/// directly.
		/// </summary>
		public void PlayMakerHack(bool toSeaBed = false)
		{
			if (!toSeaBed)
			{
				this._fixedTargetPos = new Vector3(this._homePos.x, 0f, this._homePos.z + 1f);
				base.transform.position = this._fixedTargetPos;
				this._animControl.SurfaceReady = true;
				this.SetAIState(this._aiStateHeroSurfaceWaitForLasso, null);
			}
			else
			{
				this.OnPlayerArrivedAtSeaBed();
			}
		}

		/// <summary>
		/// Places the hero level with the player in x, at surface depth, at z = 24. A player at (1,
		/// 3, 0) gives (1, -0.9755, 24). Movement is then stopped until the game starts.
		/// </summary>
		protected void EnterAIStateHeroIntro(State oldState, object data)
		{
			this._wanderSpeed = this._wanderSpeedFast;
			this.TickSlowBlend();
			this.SequenceStep = 0;
			this._interactiveObject.CanInteract = false;
			float startZ = 24f;
			Vector3 position = PlayerRig.Instance.transform.position;
			position.y = _surfaceMoveDepth;
			position.z = startZ;
			base.transform.position = position;
			this._movementControl.StopMoving(false, 10f);
			this.SetMoveState(null, null);
		}

		/// <summary>
		/// Step 0 waits for OnReadyToStart, step 1 waits for arrival, and step 2 waits for the
		/// surface idle move state.
		/// </summary>
		protected void UpdateAIStateHeroIntro()
		{
			switch (this.SequenceStep)
			{
			case 0:
				if (this._gameStarted)
				{
					this.SequenceStep = 1;
					Vector3 position = base.transform.position;
					// Only z changes. With the player at z = 0 the target is z = 3, so a hero
					// starting at 24 swims 21 units toward the player.
					position.z = PlayerRig.Instance.transform.position.z + _introLassoableStartOffset;
					this.SetMoveState(this._moveStateGoToPoint, position);
				}
				break;
			case 1:
				// Looser than the 0.1 tolerance used by GoToPoint's own arrival check, so the
				// intro can move on before _reachedTarget is set.
				if (this._movementControl.IsAtTarget(1f, 2f * Mathf.Deg2Rad))
				{
					this.SetAIState(this._aiStateHeroSurfacePrepareForLasso, null);
				}
				break;
			case 2:
				if (this.MoveState == this._moveStateSurfaceIdle)
				{
					this._animControl.SurfaceReady = true;
					this.SetAIState(this._aiStateHeroSurfaceWaitForLasso, null);
				}
				break;
			}
		}

		/// <summary>
		/// Slows the otter and keeps lassoing off until the surface pose is set up.
		/// </summary>
		protected void EnterAIStateHeroSurfacePrepareForLasso(State oldState, object data)
		{
			this._wanderSpeed = this._wanderSpeedSlow;
			this.TickSlowBlend();
			this.SequenceStep = 0;
			this._interactiveObject.CanInteract = false;
		}

		protected void UpdateAIStateHeroSurfacePrepareForLasso()
		{
			switch (this.SequenceStep)
			{
			// Step 0 runs once. It starts the surface-ready pose and jumps straight to step 4.
			case 0:
				this.TickSlowBlend();
				this.SetMoveState(this._moveStateSurfaceReady, null);
				this.SequenceStep = 4;
				break;
			case 4:
				// EnterMoveStateSurfaceReady clears this flag and UpdateMoveStateSurfaceReady sets
				// it unconditionally, so this waits until that move-state update has run once.
				if (this._reachedTarget)
				{
					this.SetAIState(this._aiStateHeroSurfaceWaitForLasso, null);
				}
				break;
			}
		}

		/// <summary>
		/// Lassoing becomes possible only in this state.
		/// </summary>
		protected void EnterAIStateHeroSurfaceWaitForLasso(State oldState, object data)
		{
			this.TickSlowBlend();
			this._interactiveObject.CanInteract = true;
			if (this._audioControl != null)
			{
				this._audioControl.PlayRandomSqueaks(5, 1f);
			}
		}

		protected void UpdateAIStateHeroSurfaceWaitForLasso()
		{
			// The dive begins once the player's selector beam reports this otter's interaction as
			// locked and ready.
			if (PlayerRig.Instance.SelectorBeam.LockedAndReadyObject == this._interactiveObject)
			{
				this.SetAIState(this._aiStateHeroDive, null);
			}
		}

		/// <summary>
		/// The waypoint index is reset here, but EnterMoveStateFollowPath recomputes it from the
		/// otter's position. The accelerate cycle started here is ended in ExitAIStateHeroDive.
		/// </summary>
		protected void EnterAIStateHeroDive(State oldState, object data)
		{
			this.TickSlowBlend();
			this._pathWaypointIndex = 0;
			this._movementControl.SetAnimationControl(0f, true);
			this.SetMoveState(this._moveStateFollowPath, null);
			if (this._audioControl != null)
			{
				this._audioControl.PlaySqueaks = false;
				this._audioControl.PlayDive(1f);
			}
			GameEventManager.Instance.BroadcastEvent("OnStartedHeroDive");
			this._movementControl.StartGenericAccelerateCycle();
		}

		protected void UpdateAIStateHeroDive()
		{
			// Movement stays under animation control until the swim animation plays, and then
			// returns to the movement control with a slow blend.
			if (this._movementControl.IsUnderAnimationControl && this._animControl.IsPlayingSwim)
			{
				this._movementControl.ReleaseAnimationControl();
				this.TickSlowBlend();
			}
			PlayerRig instance = PlayerRig.Instance;
			bool beamLocked = instance.SelectorBeam.LockedAndReadyObject == this._interactiveObject;
			// When the beam re-locks mid-dive, path following resumes from the nearest waypoint
			// ahead. Once the path has finished, _reachedTarget stays true, because the
			// ahead-of-player move state never touches it, so the path is not restarted.
			if (beamLocked && this.MoveState != this._moveStateFollowPath && !this._reachedTarget)
			{
				this.SetMoveState(this._moveStateFollowPath, null);
				this._animControl.LookTarget = null;
				return;
			}
			// When the beam drops, the otter remembers where the player stood and mills about
			// ahead of them while looking at the camera.
			if (!beamLocked && this.MoveState == this._moveStateFollowPath)
			{
				this._playerSafePosition = instance.transform.position;
				this.SetMoveState(this._moveStateMillAboutAheadOfPlayer, null);
				this._animControl.LookTarget = instance.CameraTransform;
			}
		}

		protected void ExitAIStateHeroDive(State newState)
		{
			this._movementControl.EndGenericAccelerateCycle();
			this._animControl.LookTarget = null;
		}

		protected void EnterAIStateMillAbout(State oldState, object data)
		{
			this._wanderSpeed = this._wanderSpeedFast;
			this._sine.Init(this._homePos, this._wanderRange, this._wanderSpeed, 0.2f, true);
			// DoubleSineWave sets up both sine generators itself in its enter method, and centres
			// the secondary one on _homePos.
			this.SetMoveState(this._moveStateDoubleSineWave, null);
			this._movementControl.StartGenericAccelerateCycle();
		}

		protected void ExitAIStateMillAbout(State newState)
		{
			this._movementControl.EndGenericAccelerateCycle();
		}

		protected void EnterAIStateInteractWithPlayer(State oldState, object data)
		{
			this._wanderSpeed = this._wanderSpeedFast;
			this.SetMoveState(this._moveStateMillAboutAndChaseBeam, null);
			this._movementControl.StartGenericAccelerateCycle();
		}

		/// <summary>
		/// Looks for a generic urchin search once the otter has been here for more than two
		/// seconds. It needs no active hand approach, no group-wide specific grab, and an expired
		/// cooldown. A failed attempt retries after 0.1 to 0.2 seconds, while
		/// ExitAIStateHuntForUrchinGeneric sets a longer 7 to 10 second cooldown after a hunt.
		/// </summary>
		protected void UpdateAIStateInteractWithPlayer()
		{
			float deltaTime = Time.deltaTime;
			this._genericUrchinSearchCoolDownTimer = Mathf.Max(this._genericUrchinSearchCoolDownTimer - deltaTime, 0f);
			bool urchinGrabSequenceActive = this._groupController.UrchinGrabSequenceActive;
			// The conditions short-circuit, so TrySetAIStateHuntForUrchinGeneric is only called
			// when all the earlier ones hold.
			if (!this.IsApproachingPlayer && base.AIStateTime > 2f && this._genericUrchinSearchCoolDownTimer <= 0f && !urchinGrabSequenceActive && !this.TrySetAIStateHuntForUrchinGeneric())
			{
				this._genericUrchinSearchCoolDownTimer = UnityEngine.Random.Range(0.1f, 0.2f);
			}
		}

		protected void ExitAIStateInteractWithPlayer(State newState)
		{
			this._movementControl.EndGenericAccelerateCycle();
		}

		protected void EnterAIStateSwimToSurface(State oldState, object data)
		{
			// Data, when given, must be a boxed Vector3. Its height is forced to 0 so the target
			// lies at the surface.
			Vector3 target = (data == null) ? this._homePos : ((Vector3)data);
			target.y = 0f;
			this.TickSlowBlend();
			this.SetMoveState(this._moveStateGoToPoint, target);
		}

		protected void UpdateAIStateSwimToSurface()
		{
			if (this._reachedTarget)
			{
				// Surfacing ends the urchin hold. The animation flag is cleared and the reparented
				// prop is hidden rather than destroyed.
				if (this._animControl.HoldingUrchin)
				{
					this._animControl.HoldingUrchin = false;
					if (this._heldProp != null)
					{
						this._heldProp.gameObject.SetActive(false);
					}
				}
				this.SetAIState(this._aiStateWaitAtSurface, null);
			}
		}

		protected void EnterAIStateWaitAtSurface(State oldState, object data)
		{
			this.TickSlowBlend();
			this._movementControl.StopMoving(false, 10f);
			this.SetMoveState(null, null);
		}

		protected void UpdateAIStateWaitAtSurface()
		{
			// The otter waits at the surface for five seconds before diving again.
			if (base.AIStateTime > 5f)
			{
				this.SetAIState(this._aiStateDive, null);
			}
		}

		protected void EnterAIStateDive(State oldState, object data)
		{
			this.TickSlowBlend();
			// Aims one unit above home.
			this.SetMoveState(this._moveStateGoToPoint, this._homePos + new Vector3(0f, 1f, 0f));
			if (this._audioControl != null)
			{
				this._audioControl.PlayDive(1f);
			}
		}

		protected void UpdateAIStateDive()
		{
			if (this._reachedTarget)
			{
				// Urchin eaters skip the group notification but still move to InteractWithPlayer.
				// After their specific hunt, the surface wait and the dive, they end up in the
				// same loop as the others.
				if (this._groupController != null && !this.IsUrchinEater)
				{
					this._groupController.OnOtterReturnedFromDive(this);
				}
				this.SetAIState(this._aiStateInteractWithPlayer, null);
			}
		}

		/// <summary>
		/// MillAboutPoint has an empty enter method, so the sine set up here is what the otter
		/// follows while waiting.
		/// </summary>
		protected void EnterAIStateHuntForUrchinSpecific(State oldState, object data)
		{
			this._wanderSpeed = this._wanderSpeedSlow;
			this._sine.Init(this._homePos, this._wanderRange, this._wanderSpeed, 0.2f, true);
			this.SetMoveState(this._moveStateMillAboutPoint, null);
			this.SequenceStep = 0;
		}

		protected void UpdateAIStateHuntForUrchinSpecific()
		{
			switch (this.SequenceStep)
			{
			case 0:
				// Step 0 waits until the group has an urchin point free and has started the grab.
				// Setting UrchinGrabSequenceActive stops every InteractWithPlayer otter in the
				// group from starting generic searches.
				if (this._groupController.AreAnyUrchinPointsAvailable() && this._groupController.UrchinGrabStarted)
				{
					this._groupController.UrchinGrabSequenceActive = true;
					this.TickSlowBlend();
					this._transformTarget = this._groupController.PickRandomUrchinPoint(false);
					this._fixedTargetDirection = this._transformTarget.transform.forward;
					// Approaches the canned target's waypoint along a curve that ends facing along
					// the target's forward. Avoidance is switched off and culling is disabled for
					// the scripted part.
					this.SetMoveState(this._moveStateGoToPointAndMatchTargetDirection, this._transformTarget.Waypoint);
					this._movementControl.AvoidanceEnabled = false;
					this._animControl.TempDisableCulling();
					this.SequenceStep = 1;
				}
				break;
			case 1:
				if (this._reachedTarget)
				{
					this.TickSlowBlend();
					// Step 1 is the arrival at the waypoint. Speed switches to the canned
					// animation's approximate root-motion speed so the final move to the exact
					// transform blends into the animation.
					this._wanderSpeed = this._transformTarget.RootMotionApproxSpeed;
					this._movementControl.SetVelocityBlendFast();
					this._movementControl.TurnDetectionEnabled = false;
					this.SetMoveState(this._moveStateGoToTransform, this._transformTarget.transform);
					this.SequenceStep = 2;
				}
				break;
			case 2:
				if (this._reachedTarget)
				{
					this.SetMoveState(null, null);
					// Step 2 is the arrival at the transform. Movement is handed to animation over
					// the target's blend time and the canned animation's trigger is fired.
					this._movementControl.SetAnimationControl(this._transformTarget.RootMotionBlendTime, true);
					this._animControl.SetTrigger(this._transformTarget.AnimTriggerName);
					this.SequenceStep = 3;
				}
				break;
			case 3:
				// Step 3 waits for a swim animation to return, at least one second after the
				// trigger. It then restores every setting changed in steps 0 and 1 and frees the
				// grab for the group.
				if ((this._animControl.IsPlayingSwim || this._animControl.IsPlayingSwimWithUrchin) && this._sequenceStepTime > 1f)
				{
					this._groupController.UrchinGrabSequenceActive = false;
					this.TickSlowBlend();
					this._wanderSpeed = this._wanderSpeedSlow;
					this._movementControl.SetVelocityBlendSlow();
					this._movementControl.TurnDetectionEnabled = true;
					this._movementControl.ReleaseAnimationControl();
					this._movementControl.AvoidanceEnabled = true;
					this._animControl.RestoreCulling();
					this._animControl.LookTarget = null;
					Vector3 position = base.transform.position;
					position.y = 0f;
					// Surfaces five units back in z from where the grab ended, at height 0.
					position.z -= 5f;
					this.SetAIState(this._aiStateSwimToSurface, position);
				}
				break;
			}
		}

		/// <summary>
		/// Reparents the target prop under the prop joint so it moves with the otter, and keeps it
		/// in _heldProp for hiding on surfacing. HoldingUrchin is set even when either transform is
		/// missing. _transformTarget must already be set by the specific hunt.
		/// </summary>
		protected void AnimEventPickUp()
		{
			Transform targetProp = this._transformTarget.TargetProp;
			Transform propJoint = this._animControl.PropJoint;
			if (targetProp != null && propJoint != null)
			{
				targetProp.parent = propJoint;
				this._heldProp = targetProp;
			}
			this._animControl.HoldingUrchin = true;
		}

		protected void AnimEventLookAtPlayer()
		{
			this._animControl.LookTarget = PlayerRig.Instance.CameraTransform;
		}

		/// <summary>
		/// Asks the group controller for the best search point near this otter. On null it returns
		/// false and leaves the AI state unchanged. The chosen point is released through
		/// UnlockUrchinSearchPoint in step 2 of the generic hunt.
		/// </summary>
		protected bool TrySetAIStateHuntForUrchinGeneric()
		{
			this._genericUrchinSearchPoint = this._groupController.PickBestUrchinSearchPoint(base.transform);
			if (this._genericUrchinSearchPoint == null)
			{
				return false;
			}
			this.SetAIState(this._aiStateHuntForUrchinGeneric, null);
			return true;
		}

		protected void EnterAIStateHuntForUrchinGeneric(State oldState, object data)
		{
			// Targets a spot 0.2 above the search point.
			Vector3 searchPos = this._genericUrchinSearchPoint.position;
			searchPos.y += 0.2f;
			this.TickSlowBlend();
			this._wanderSpeed = this._wanderSpeedSlow;
			Vector3 position = base.transform.position;
			// Normalizes again after flattening, because zeroing y shortens the vector. From (0,
			// 0, 0) to a target at (3, -3.8, 0), the direction is (0.62, -0.78, 0), then (0.62, 0,
			// 0), then (1, 0, 0).
			Vector3 direction = (searchPos - position).normalized;
			direction.y = 0f;
			direction = direction.normalized;
			this._fixedTargetDirection = direction;
			this._fixedTargetPos = searchPos;
			this._fixedTargetRotation = Quaternion.LookRotation(direction, Vector3.up);
			// Null data makes GoToTransformAndStop keep the position and level rotation stored
			// just above.
			this.SetMoveState(this._moveStateGoToTransformAndStop, null);
			this.SequenceStep = 0;
		}

		protected void UpdateAIStateHuntForUrchinGeneric()
		{
			switch (this.SequenceStep)
			{
			case 0:
				// Step 0 turns avoidance off within five units so the otter can reach the spot. It
				// fires the search animation within one unit, once, while the animation is not
				// already playing.
				if (this._movementControl.AvoidanceEnabled && MathUtil.IsPositionClose(base.transform.position, this._fixedTargetPos, 5f))
				{
					this._movementControl.AvoidanceEnabled = false;
				}
				if (MathUtil.IsPositionClose(base.transform.position, this._fixedTargetPos, 1f) && !this._animControl.IsPlayingSearchForUrchin)
				{
					this._animControl.TriggerSearchForUrchin = true;
				}
				// On arrival the otter stops, drops its move state and bends forwards for the
				// search.
				if (this._reachedTarget)
				{
					this._movementControl.StopMoving(false, 10f);
					this.SetMoveState(null, null);
					this._movementControl.BodyBendForwards = true;
					this.SequenceStep = 1;
				}
				break;
			case 1:
				// Step 1 waits until the otter has stopped and the search animation has given way
				// to swim or accelerate.
				if (this._movementControl.IsStopped && (this._animControl.IsPlayingSwim || this._animControl.IsPlayingAccelerate) && !this._animControl.IsPlayingSearchForUrchin)
				{
					Vector3 forward = base.transform.forward;
					forward.y = 0f;
					forward = forward.normalized;
					// Forcing y to 1 on a flattened unit vector before normalizing gives a 45
					// degree upward heading. A forward of (0, 0, 1) becomes about (0, 0.707,
					// 0.707), and the rise target lies one unit along it.
					forward.y = 1f;
					forward = forward.normalized;
					float riseDistance = 1f;
					Vector3 position = base.transform.position + forward * riseDistance;
					this._movementControl.BodyBendForwards = false;
					this._movementControl.SetVelocityBlendSlow();
					this.SetMoveState(this._moveStateGoToPoint, position);
					this.SequenceStep = 2;
				}
				break;
			case 2:
				if (this._reachedTarget)
				{
					// Step 2 is the end of the rise. The search point goes back to the group
					// before the otter returns to player interaction.
					this._groupController.UnlockUrchinSearchPoint(this._genericUrchinSearchPoint);
					this._genericUrchinSearchPoint = null;
					this.TickSlowBlend();
					this.SetAIState(this._aiStateInteractWithPlayer, null);
				}
				break;
			}
		}

		/// <summary>
		/// Runs on every exit from the generic hunt, so avoidance and posture are restored and the
		/// 7 to 10 second cooldown applies whichever way the hunt ends.
		/// </summary>
		protected void ExitAIStateHuntForUrchinGeneric(State newState)
		{
			this._movementControl.AvoidanceEnabled = true;
			this._movementControl.BodyBendForwards = false;
			this._genericUrchinSearchCoolDownTimer = UnityEngine.Random.Range(7f, 10f);
		}

		protected void EnterAIStateGoAway(State oldState, object data)
		{
			this.TickSlowBlend();
			Vector3 position = this._homePos;
			position.y = 0f;
			this.SetMoveState(this._moveStateGoToPoint, position);
		}

		/// <summary>
		/// The otter deactivates its whole GameObject once it reaches the surface above home.
		/// </summary>
		protected void UpdateAIStateGoAway()
		{
			if (this._reachedTarget)
			{
				base.gameObject.SetActive(false);
			}
		}

		protected void EnterMoveStateMillAboutPoint(State oldState, object data)
		{
		}

		/// <summary>
		/// Follows _sine around whatever centre the calling AI state initialised it with.
		/// </summary>
		protected void UpdateMoveStateMillAboutPoint()
		{
			float deltaTime = Time.deltaTime;
			this._sine.Update(deltaTime);
			Vector3 position = this._sine.Position;
			float wanderSpeed = this._wanderSpeed;
			this._movementControl.MoveToPoint(position, wanderSpeed, false, true, false, false, 1f);
		}

		/// <summary>
		/// Hands movement to the animator with a 0.25 blend while the surface idle plays.
		/// </summary>
		protected void EnterMoveStateSurfaceIdle(State oldState, object data)
		{
			this._animControl.SetRandomSurfaceIdle();
			this._movementControl.StopMoving(false, 10f);
			if (this._audioControl != null)
			{
				this._audioControl.PlaySurface(1f);
			}
			this._movementControl.SetAnimationControl(0.25f, false);
		}

		protected void UpdateMoveStateSurfaceIdle()
		{
			// Gives control back once neither the swim-to-idle transition nor swim is playing.
			if (this._movementControl.IsUnderAnimationControl && !this._animControl.IsPlayingTransitionFromSwimToSurfaceIdle && !this._animControl.IsPlayingSwim)
			{
				this._movementControl.ReleaseAnimationControl();
			}
		}

		protected void ExitMoveStateSurfaceIdle(State newState)
		{
			this._animControl.StopSurfaceIdle();
			if (this._audioControl != null)
			{
				this._audioControl.PlaySplash(1f);
			}
		}

		protected void EnterMoveStateSurfaceReady(State oldState, object data)
		{
			// Clears _reachedTarget so the waiting AI state cannot see a stale arrival from an
			// earlier move state.
			this._animControl.SurfaceReady = true;
			this._movementControl.StopMoving(false, 10f);
			if (this._audioControl != null)
			{
				this._audioControl.PlaySurface(1f);
			}
			this._movementControl.SetAnimationControl(0.25f, false);
			this._movementControl.BodyBendForwards = true;
			this._reachedTarget = false;
		}

		/// <summary>
		/// Releases animation control once neither the swim-to-surface-ready transition nor swim is
		/// playing. It marks arrival on every update.
		/// </summary>
		protected void UpdateMoveStateSurfaceReady()
		{
			if (this._movementControl.IsUnderAnimationControl && !this._animControl.IsPlayingTransitionFromSwimToSurfaceReady && !this._animControl.IsPlayingSwim)
			{
				this._movementControl.ReleaseAnimationControl();
			}
			this._reachedTarget = true;
		}

		protected void ExitMoveStateSurfaceReady(State newState)
		{
			// Undoes the surface pose and bend set on entry.
			this._animControl.SurfaceReady = false;
			this._movementControl.BodyBendForwards = false;
			if (this._audioControl != null)
			{
				this._audioControl.PlaySplash(1f);
			}
		}

		/// <summary>
		/// Data must be a boxed Vector3, because the unboxing cast throws on null or on any other
		/// type. The move command is issued once here, and the update only checks for arrival.
		/// </summary>
		protected void EnterMoveStateGoToPoint(State oldState, object data)
		{
			this._fixedTargetPos = (Vector3)data;
			this._reachedTarget = false;
			this._movementControl.MoveToPoint(this._fixedTargetPos, this._wanderSpeed, false, true, true, false, 1f);
		}

		protected void UpdateMoveStateGoToPoint()
		{
			// Arrival needs both 0.1 units of distance and 2 degrees, converted to radians.
			if (this._movementControl.IsAtTarget(0.1f, 2f * Mathf.Deg2Rad))
			{
				this._reachedTarget = true;
			}
		}

		/// <summary>
		/// Same as GoToPoint except for the flags passed to MoveToPoint.
		/// </summary>
		protected void EnterMoveStateGoToPointAndStop(State oldState, object data)
		{
			this._fixedTargetPos = (Vector3)data;
			this._reachedTarget = false;
			this._movementControl.MoveToPoint(this._fixedTargetPos, this._wanderSpeed, false, false, false, false, 1f);
		}

		protected void UpdateMoveStateGoToPointAndStop()
		{
			if (this._movementControl.IsAtTarget(0.1f, 2f * Mathf.Deg2Rad))
			{
				this._reachedTarget = true;
			}
		}

		/// <summary>
		/// Again the same as GoToPoint except for the flags passed to MoveToPoint.
		/// </summary>
		protected void EnterMoveStateGoToPointBlended(State oldState, object data)
		{
			this._fixedTargetPos = (Vector3)data;
			this._reachedTarget = false;
			this._movementControl.MoveToPoint(this._fixedTargetPos, this._wanderSpeed, false, false, true, true, 1f);
		}

		protected void UpdateMoveStateGoToPointBlended()
		{
			if (this._movementControl.IsAtTarget(0.1f, 2f * Mathf.Deg2Rad))
			{
				this._reachedTarget = true;
			}
		}

		/// <summary>
		/// Places a control point behind the target, against _fixedTargetDirection, at the otter's
		/// current distance. The caller must set that direction first. From (0, 0, 0) to a target
		/// at (0, 0, 10) with direction (1, 0, 0), the control point is (-10, 0, 10).
		/// </summary>
		protected void EnterMoveStateGoToPointAndMatchTargetDirection(State oldState, object data)
		{
			this._fixedTargetPos = (Vector3)data;
			Vector3 position = base.transform.position;
			float magnitude = (position - this._fixedTargetPos).magnitude;
			this._targetControlPoint = this._fixedTargetPos - this._fixedTargetDirection * magnitude;
			this._targetStartPoint = position;
			this._reachedTarget = false;
		}

		protected void UpdateMoveStateGoToPointAndMatchTargetDirection()
		{
			// Progress is the distance travelled from the start divided by the control-to-target
			// length. In that example, five units travelled gives 0.5 and an aim point of (-5, 0,
			// 10), so the otter ends its approach moving along the target direction.
			float progress = Mathf.Clamp01((base.transform.position - this._targetStartPoint).magnitude / (this._fixedTargetPos - this._targetControlPoint).magnitude);
			Vector3 targetPoint = Vector3.Lerp(this._targetControlPoint, this._fixedTargetPos, progress);
			bool notGenericHunt = this.AIState != this._aiStateHuntForUrchinGeneric;
			// The movement command is reissued every frame with a 0.25 final argument. One flag
			// differs when the AI state is HuntForUrchinGeneric.
			this._movementControl.MoveToPoint(targetPoint, this._wanderSpeed, false, false, notGenericHunt, false, 0.25f);
			if (MathUtil.IsPositionClose(base.transform.position, this._fixedTargetPos, 0.1f))
			{
				this._reachedTarget = true;
			}
		}

		protected void EnterMoveStateGoToTransform(State oldState, object data)
		{
			// Null data keeps the previously stored position and rotation. A given transform is
			// sampled once here and not tracked afterwards.
			Transform transform = (Transform)data;
			if (data != null)
			{
				this._fixedTargetPos = transform.position;
				this._fixedTargetRotation = transform.rotation;
			}
			this._reachedTarget = false;
			this._movementControl.MoveToTargetTransform(this._fixedTargetPos, this._fixedTargetRotation, this._wanderSpeed, 1f, false, true);
		}

		protected void UpdateMoveStateGoToTransform()
		{
			// Uses the tight 0.01 tolerance so the otter ends exactly on the canned animation's
			// start transform.
			if (this._movementControl.IsAtTarget(0.01f, 2f * Mathf.Deg2Rad))
			{
				this._reachedTarget = true;
			}
		}

		/// <summary>
		/// Same as GoToTransform except for the final flag passed to MoveToTargetTransform.
		/// </summary>
		protected void EnterMoveStateGoToTransformAndStop(State oldState, object data)
		{
			Transform transform = (Transform)data;
			if (data != null)
			{
				this._fixedTargetPos = transform.position;
				this._fixedTargetRotation = transform.rotation;
			}
			this._reachedTarget = false;
			this._movementControl.MoveToTargetTransform(this._fixedTargetPos, this._fixedTargetRotation, this._wanderSpeed, 1f, false, false);
		}

		protected void UpdateMoveStateGoToTransformAndStop()
		{
			if (this._movementControl.IsAtTarget(0.01f, 2f * Mathf.Deg2Rad))
			{
				this._reachedTarget = true;
			}
		}

		protected void EnterMoveStateDoubleSineWave(State oldState, object data)
		{
			// The primary sine wobbles within 1.5 units of zero at wander speed. The secondary
			// wanders the home range at 0.31 times that speed. Their sum gives a small fast wiggle
			// riding on a slow drift around home.
			this._sine.Init(Vector3.zero, new Vector3(1.5f, 1.5f, 1.5f), new Vector3(this._wanderSpeed * 1f, this._wanderSpeed * 1f, this._wanderSpeed * 1f), 0.2f, true);
			this._secondarySine.Init(this._homePos, this._wanderRange, this._wanderSpeed * 0.31f, 0.2f, true);
		}

		/// <summary>
		/// Both sines advance by the frame time and the summed point is sent as a fresh target each
		/// frame.
		/// </summary>
		protected void UpdateMoveStateDoubleSineWave()
		{
			float deltaTime = Time.deltaTime;
			this._sine.Update(deltaTime);
			this._secondarySine.Update(deltaTime);
			Vector3 position = this._sine.Position + this._secondarySine.Position;
			float wanderSpeed = this._wanderSpeed;
			this._movementControl.MoveToPoint(position, wanderSpeed, false, true, false, false, 1f);
		}

		protected void EnterMoveStateMillAboutAndChaseBeam(State oldState, object data)
		{
			// Sets up the same two sines as DoubleSineWave. It also seeds the filter with the
			// current interest position so the first filtered frame does not jump from a stale
			// value.
			this._sine.Init(Vector3.zero, new Vector3(1.5f, 1.5f, 1.5f), new Vector3(this._wanderSpeed * 1f, this._wanderSpeed * 1f, this._wanderSpeed * 1f), 0.2f, true);
			this._secondarySine.Init(this._homePos, this._wanderRange, this._wanderSpeed * 0.31f, 0.2f, true);
			this._movementControl.UpdateBodyBend = false;
			this._filteredBeamPosition = this.GetPlayerInterestPosition();
			this._chaseBeamLastBlend = 0f;
		}

		protected void UpdateMoveStateMillAboutAndChaseBeam()
		{
			float deltaTime = Time.deltaTime;
			// The chase weight moves toward 1 while there is an interest point and toward 0
			// otherwise, at 0.5 per second, so a full switch takes two seconds.
			float chaseBlend = this.HasPlayerInterestPoint ? 1f : 0f;
			chaseBlend = Mathf.MoveTowards(this._chaseBeamLastBlend, chaseBlend, 0.5f * deltaTime);
			this._chaseBeamLastBlend = chaseBlend;
			// While chasing, the wander slows to half speed for the pointer and three quarters for
			// other points. The scale also applies to the sines, so the wiggle slows too.
			float chaseSpeedScale = (this._playerInterestPoint == AIOtter.PlayerInterestPoint.Pointer) ? 0.5f : 0.75f;
			float speedScale = Mathf.Lerp(1f, chaseSpeedScale, chaseBlend);
			this._sine.Update(deltaTime * speedScale);
			this._secondarySine.Update(deltaTime * speedScale);
			Vector3 position = this._sine.Position + this._secondarySine.Position;
			Vector3 playerInterestPosition = this.GetPlayerInterestPosition();
			// The look target keeps the raw position, taken before the height clamp and the
			// smoothing.
			Vector3 lookPosition = playerInterestPosition;
			if (this._playerInterestPoint == AIOtter.PlayerInterestPoint.Hand)
			{
				// A hand target is kept no lower than half a unit below the rig, so the otter does
				// not dive under a lowered hand.
				float minHeight = PlayerRig.Instance.transform.position.y - 0.5f;
				playerInterestPosition.y = Mathf.Max(playerInterestPosition.y, minHeight);
			}
			float filter = 0.1f;
			// Moves 10% of the way to the new position each frame. This smoothing depends on the
			// frame rate.
			playerInterestPosition = playerInterestPosition * filter + this._filteredBeamPosition * (1f - filter);
			this._filteredBeamPosition = playerInterestPosition;
			Vector3 normalized = (playerInterestPosition - base.transform.position).normalized;
			float standOff = 0.5f;
			if (this._playerInterestPoint == AIOtter.PlayerInterestPoint.Face)
			{
				standOff = 0.9f;
			}
			else if (this._playerInterestPoint == AIOtter.PlayerInterestPoint.Pointer)
			{
				standOff = 0.7f;
			}
			// Stops short of the interest point along the line from the otter: 0.9 for the face,
			// 0.7 for the pointer, 0.5 otherwise. With the face at (0, 1.6, 0) and the otter at
			// (0, 1.6, 3), the chase point is (0, 1.6, 0.9).
			Vector3 chasePosition = playerInterestPosition - normalized * standOff;
			Vector3 targetPosition = Vector3.Lerp(position, chasePosition, chaseBlend);
			bool avoidCamera = this._playerInterestPoint != AIOtter.PlayerInterestPoint.Hand && this._playerInterestPoint != AIOtter.PlayerInterestPoint.Face;
			float wanderSpeed = this._wanderSpeed * speedScale;
			this._movementControl.MoveToPoint(targetPosition, wanderSpeed, false, avoidCamera, false, false, 1f);
			// Above half weight the body bends toward what the player presents, and otherwise
			// toward where it is heading.
			if (chaseBlend > 0.5f)
			{
				this._animControl.UpdateFrontBendToTargetPoint(lookPosition, 2f);
			}
			else
			{
				this._animControl.UpdateFrontBendToTargetPoint(targetPosition, 2f);
			}
			if (this._playerInterestPoint == AIOtter.PlayerInterestPoint.Hand)
			{
				bool endApproach = false;
				// A hand approach ends at once if the beam has locked anything or the group has
				// disabled approaching.
				if (PlayerRig.Instance.SelectorBeam.LockedAndReadyObject != null || !this._groupController.ApproacherEnabled)
				{
					endApproach = true;
				}
				else if (MathUtil.IsPositionClose(chasePosition, base.transform.position, 1f))
				{
					// Near the hand, it also ends if the otter is pitched past about 45 degrees or
					// sits less than 0.25 in front of the camera in z. Otherwise the heading is
					// locked and the five-second budget runs down.
					if (Mathf.Abs(base.transform.forward.y) > 0.71f)
					{
						endApproach = true;
					}
					else if (base.transform.position.z - PlayerRig.Instance.CameraTransform.position.z < 0.25f)
					{
						endApproach = true;
					}
					else
					{
						this._movementControl.DirectionLock = true;
						this._approachPlayerTimer -= deltaTime;
						if (this._approachPlayerTimer <= 0f)
						{
							endApproach = true;
						}
					}
				}
				// Ending the approach hands the otter back to the group and delays urchin searches
				// by 7 to 10 seconds.
				if (endApproach)
				{
					this._approachPlayerTimer = 0f;
					this._playerInterestPoint = AIOtter.PlayerInterestPoint.None;
					this._groupController.OnOtterReturnedFromPlayerApproach(this);
					this._movementControl.DirectionLock = false;
					this._genericUrchinSearchCoolDownTimer = UnityEngine.Random.Range(7f, 10f);
					this.TickSlowBlend();
				}
			}
		}

		/// <summary>
		/// Restores the body-bend updates switched off on entry, and clears any direction lock left
		/// by a hand approach.
		/// </summary>
		protected void ExitMoveStateMillAboutAndChaseBeam(State oldState)
		{
			this._movementControl.UpdateBodyBend = true;
			this._movementControl.DirectionLock = false;
		}

		/// <summary>
		/// Keeps the lasso's auto-lock matching whether the current waypoint is flagged for it. It
		/// does nothing for otters without an interaction component.
		/// </summary>
		protected void CheckToggleAutoLockToPath()
		{
			if (this._interactiveObject != null)
			{
				if (this._path.IsAutoLockWaypoint(this._pathWaypointIndex))
				{
					if (!this._interactiveObject.IsAutoLocked)
					{
						this._interactiveObject.AutoLock();
					}
				}
				else if (this._interactiveObject.IsAutoLocked)
				{
					this._interactiveObject.ReleaseAutoLock();
				}
			}
		}

		/// <summary>
		/// Speed follows the player rig so the otter keeps pace. Starting from the closest
		/// waypoint, it skips forward past waypoints whose z is behind the otter. With waypoints at
		/// z 0, 5 and 10 and the otter at z 6, the closest is index 1, and since 5 is less than 6
		/// it moves to index 2 and stops at the last point.
		/// </summary>
		protected void EnterMoveStateFollowPath(State newState, object data)
		{
			this.TickSlowBlend();
			float moveSpeed = PlayerRig.Instance.MoveSpeed;
			this._pathWaypointIndex = this._path.GetClosestPathWaypointIndex(base.transform.position);
			Transform[] points = this._path.Points;
			Vector3 position = points[this._pathWaypointIndex].position;
			while (position.z < base.transform.position.z)
			{
				this._pathWaypointIndex = Mathf.Min(this._pathWaypointIndex + 1, points.Length - 1);
				position = points[this._pathWaypointIndex].position;
				if (this._pathWaypointIndex == points.Length - 1)
				{
					break;
				}
			}
			bool isLastPoint = this._pathWaypointIndex >= points.Length - 1;
			// One flag is set only when the target is not the last waypoint.
			this._movementControl.MoveToPoint(position, moveSpeed, false, true, !isLastPoint, false, 1f);
			this._reachedTarget = false;
			this.CheckToggleAutoLockToPath();
		}

		protected void UpdateMoveStateFollowPath()
		{
			// Advances once within half a unit. Stepping past the last index sets _reachedTarget
			// and leaves the last move command in place. With three waypoints, arriving at index 2
			// makes the index 3 and ends the path.
			if (this._movementControl.IsAtTarget(0.5f, 2f * Mathf.Deg2Rad))
			{
				this.TickSlowBlend();
				this._pathWaypointIndex++;
				if (this._pathWaypointIndex >= this._path.Points.Length)
				{
					this._reachedTarget = true;
					return;
				}
				Vector3 position = this._path.Points[this._pathWaypointIndex].position;
				float moveSpeed = PlayerRig.Instance.MoveSpeed;
				bool isLastPoint = this._pathWaypointIndex >= this._path.Points.Length - 1;
				this._movementControl.MoveToPoint(position, moveSpeed, false, true, !isLastPoint, true, 1f);
				this.CheckToggleAutoLockToPath();
			}
		}

		protected void ExitMoveStateFollowPath(State newState)
		{
			// Leaving the path always drops any auto-lock it applied.
			if (this._interactiveObject != null && this._interactiveObject.IsAutoLocked)
			{
				this._interactiveObject.ReleaseAutoLock();
			}
		}

		protected void EnterMoveStateMillAboutAheadOfPlayer(State newState, object data)
		{
			this.TickSlowBlend();
			// Wobbles within 2 units in x and z and 1 unit in y, at _millAboutPlayerSpeed.
			this._sine.Init(Vector3.zero, new Vector3(2f, 1f, 2f), this._millAboutPlayerSpeed, 0.2f, true);
		}

		protected void UpdateMoveStateMillAboutAheadOfPlayer()
		{
			float deltaTime = Time.deltaTime;
			PlayerRig instance = PlayerRig.Instance;
			// Centres 2.6 units ahead of the player in z. It uses the position saved when the beam
			// dropped while the beam reports PreventFollow.
			Vector3 position = instance.SelectorBeam.PreventFollow ? this._playerSafePosition : instance.transform.position;
			position.z += 2.6f;
			this._sine.UpdateAndSetCentre(position, deltaTime);
			this._movementControl.MoveToPoint(this._sine.Position, this._millAboutPlayerSpeed, false, true, false, false, 1f);
		}

		[SerializeField]
		private float _randomizer;

		/// <summary>
		/// Chooses the first AI state in Start and whether Awake does the hero-only setup.
		/// </summary>
		[SerializeField]
		private AIOtter.BehaviourType _behaviourType = AIOtter.BehaviourType.GenericSeaBed;

		/// <summary>
		/// Per-axis half-extents of the wander box around _homePos.
		/// </summary>
		[SerializeField]
		private Vector3 _wanderRange = new Vector3(5f, 2.5f, 2.5f);

		[SerializeField]
		private float _wanderSpeedSlow = 1.5f;

		[SerializeField]
		private float _wanderSpeedFast = 2f;

		[SerializeField]
		private float _chaseSpeed = 4f;

		/// <summary>
		/// Waypoints for the hero dive, read by the FollowPath move state.
		/// </summary>
		[SerializeField]
		private WaypointPath _path;

		/// <summary>
		/// Optional, since UpdateBubbleEmitter skips a null emitter.
		/// </summary>
		[SerializeField]
		private ParticleSystem _bubbleEmitter;

		private OtterMovementControl _movementControl;

		private OtterAnimControl _animControl;

		private OtterLassoInteraction _interactiveObject;

		private OtterAudioControl _audioControl;

		private WaterHeightAffector _waterHeightAffector;

		private Vector3 _homePos;

		/// <summary>
		/// Shared target for several move states. The generic urchin hunt writes it before entering
		/// GoToTransformAndStop with null data.
		/// </summary>
		private Vector3 _fixedTargetPos;

		private Quaternion _fixedTargetRotation;

		/// <summary>
		/// Final approach direction read by GoToPointAndMatchTargetDirection. The hunts set it
		/// before entering that state.
		/// </summary>
		private Vector3 _fixedTargetDirection;

		private Vector3 _targetControlPoint;

		private Vector3 _targetStartPoint;

		/// <summary>
		/// Re-initialised by each state that uses it, so its centre and range depend on the state
		/// that set it last.
		/// </summary>
		private SineMovement _sine = new SineMovement();

		private SineMovement _secondarySine = new SineMovement();

		/// <summary>
		/// Current speed. AI states set it before starting a move state, and move states read it on
		/// entry or every frame.
		/// </summary>
		private float _wanderSpeed = 1f;

		private float _millAboutPlayerSpeed = 1f;

		/// <summary>
		/// Canned target picked by the specific urchin hunt, and also read by AnimEventPickUp.
		/// </summary>
		private CannedAnimTarget _transformTarget;

		/// <summary>
		/// Arrival flag shared by all move states. Entering a move state with an arrival check
		/// clears it, and AI-state updates poll it.
		/// </summary>
		private bool _reachedTarget;

		private int _pathWaypointIndex;

		private const float _introLassoableStartOffset = 3f;

		private const float _millAboutPlayerRadius = 2f;

		/// <summary>
		/// Height the hero is placed at for the intro.
		/// </summary>
		private const float _surfaceMoveDepth = -0.9755f;

		private const float _surfaceDiveDepth = -1.5f;

		/// <summary>
		/// Set by OnReadyToStart, and never cleared in this class.
		/// </summary>
		private bool _gameStarted;

		private float _randomTimer;

		/// <summary>
		/// Prop reparented on pickup and hidden on surfacing.
		/// </summary>
		private Transform _heldProp;

		/// <summary>
		/// Chase weight carried between frames so it ramps instead of jumping.
		/// </summary>
		private float _chaseBeamLastBlend;

		private int _sequenceStep;

		private float _sequenceStepTime;

		private OtterGroupController _groupController;

		private Vector3 _playerSafePosition;

		private AIOtter.PlayerInterestPoint _playerInterestPoint;

		private Vector3 _filteredBeamPosition;

		private float _approachPlayerTimer;

		/// <summary>
		/// While positive, InteractWithPlayer does not try a generic urchin search.
		/// </summary>
		private float _genericUrchinSearchCoolDownTimer;

		/// <summary>
		/// Search point taken from the group. It is held until step 2 of the generic hunt hands it
		/// back.
		/// </summary>
		private Transform _genericUrchinSearchPoint;

		private State _aiStateHeroIntro;

		private State _aiStateHeroSurfacePrepareForLasso;

		private State _aiStateHeroSurfaceWaitForLasso;

		private State _aiStateHeroDive;

		private State _aiStateMillAboutAboveAndBelowSurface;

		private State _aiStateMillAbout;

		private State _aiStateInteractWithPlayer;

		private State _aiStateSwimToSurface;

		private State _aiStateWaitAtSurface;

		private State _aiStateDive;

		private State _aiStateHuntForUrchinSpecific;

		private State _aiStateHuntForUrchinGeneric;

		private State _aiStateGoAway;

		private State _moveStateMillAboutPoint;

		private State _moveStateSurfaceIdle;

		private State _moveStateSurfaceReady;

		private State _moveStateGoToPoint;

		private State _moveStateGoToPointAndStop;

		private State _moveStateGoToPointBlended;

		private State _moveStateGoToPointAndMatchTargetDirection;

		private State _moveStateGoToTransform;

		private State _moveStateGoToTransformAndStop;

		private State _moveStateDoubleSineWave;

		private State _moveStateMillAboutAndChaseBeam;

		private State _moveStateFollowPath;

		private State _moveStateMillAboutAheadOfPlayer;

		protected const float _blendRateScaleRampRate = 1f;

		/// <summary>
		/// Set to 0 by TickSlowBlend and raised back to 1 in Update at _blendRateScaleRampRate per
		/// second.
		/// </summary>
		protected float _blendRateScale = 1f;

		/// <summary>
		/// Read in Start to choose the first AI state, and through IsHero and IsUrchinEater
		/// elsewhere.
		/// </summary>
		public enum BehaviourType
		{
			Hero,
			GenericSurface,
			GenericSeaBed,
			UrchinEater
		}

		/// <summary>
		/// What the otter chases in MillAboutAndChaseBeam, resolved to a position by
		/// GetPlayerInterestPosition.
		/// </summary>
		public enum PlayerInterestPoint
		{
			None,
			Pointer,
			Hand,
			Face
		}
	}
}
