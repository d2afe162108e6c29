/*
 * Moves the player rig as a single physics body: drag handlers set a target velocity each frame,
 * and LateUpdate steers it away from environment geometry, eases it back to zero when no drag
 * arrived, and writes it to the Rigidbody. Spline drags and FollowSpline instead drive a
 * SplineWalker on the same object. A TimelineController sends OnTimelineSequenceStart by message,
 * which makes the rig kinematic, turns avoidance off, enables its Animator and moves it to the
 * timeline's tracking target every frame. OnTimelineSequenceFinish restores physics. Awake
 * activates the Daydream arm, parents the subtitles to it and wires the selector beam and laser
 * renderer from that arm's ControllerDevice.
 */
using UnityEngine;

namespace jalmebex
{
	using System;
	using earth;

	public class PlayerRig : MonoBehaviour
	{
		#region Serialized/General

		[SerializeField]
		private GameObject _camera;

		[SerializeField]
		private GameObject _subtitles;

		[SerializeField]
		private GameObject _armDaydream;

		[SerializeField]
		private GameObject _armVirtualDaydream;

		[SerializeField]
		private GameObject _armOculus;

		[SerializeField]
		private float _defaultMoveSpeed = 1;

		[SerializeField]
		private float _slowRange = 0.1f;

		[SerializeField]
		private float _easeSpeedSlow = 0.4f;

		[SerializeField]
		private float _easeSpeedFast = 2;

		[SerializeField]
		private SelectorBeam _selectorBeam;
		
		[SerializeField]
		private float _fixedTargetTiltAngle = 30;

		[SerializeField]
		private bool _editorRightHanded = true;

		[SerializeField]
		private VerletSolver _rope;

		/// <summary>
		/// The sphere cast used for avoidance has this radius, and its length adds the falloff,
		/// which is scaled by current speed relative to _moveSpeed.
		/// </summary>
		private const float _avoidRadius = 0.5f;
		private const float _avoidFalloff = 1f;

		private Transform _cameraTransform;

		private GameObject _arm;
		private Rigidbody _rigidbody;

		private Animator _animator;

		private Transform _ropeStart;
		private Transform _ropeEnd;

		private Renderer _laserRenderer;
		
		public bool EchoMode;

		// drag interaction
		private bool _draggedThisFrame;
		/// <summary>
		/// Each drag call sets this from its override or from the default, and it also scales the
		/// ease back to zero and the avoidance falloff.
		/// </summary>
		private float _moveSpeed;
		private Vector3 _velocity;
		private bool _avoidanceEnabled;
		private bool _lockedMovement;
		private bool _useFastEase;

		// Rail on spline
		private SplineWalker _splineWalker;

		/// <summary>
		/// Unit direction tilted below forward (+Z) by _fixedTargetTiltAngle. A drag that does not
		/// preserve direction uses it instead of the direction to the target.
		/// </summary>
		private Vector3 _fixedOffsetDirection;

		private bool _timelineControl;

		private Transform _timelineTrackingTarget;

		private static PlayerRig _instance;

		public static PlayerRig Instance
		{
			get
			{
				return _instance;
			}
		}

		public UnityEngine.Transform CameraTransform
		{
			get
			{
				return _cameraTransform;
			}
		}

		public SelectorBeam SelectorBeam
		{
			get
			{
				return _selectorBeam;
			}
		}

		public GameObject Arm
		{
			get { return _arm; }
		}

		public bool EditorRightHanded
		{
			get
			{
				return _editorRightHanded;
			}
		}

		public bool UsingVirtualDaydream
		{
			get
			{
				return (_arm == _armVirtualDaydream);
			}
		}

		public float MoveSpeed
		{
			get
			{
				return _moveSpeed;
			}
		}

		public bool LockedMovement
		{
			get
			{
				return _lockedMovement;
			}
			set
			{
				_lockedMovement = value;
			}
		}

		public bool IsLaserVisible
		{
			get
			{
				return _laserRenderer.enabled;
			}
		}

		#endregion


		#region Setup

		private void Awake()
		{
			// A second rig destroys its own GameObject at once, so _instance always keeps the
			// first one.
			if (_instance != null)
			{
				UnityEngine.Object.DestroyImmediate(gameObject);
				return;
			}
			_instance = this;

			_cameraTransform = _camera.transform;
			_rigidbody = GetComponent<Rigidbody>();

			_draggedThisFrame = false;
			_velocity = Vector3.zero;
			_moveSpeed = _defaultMoveSpeed;
			_avoidanceEnabled = true;
			_lockedMovement = false;
			_useFastEase = false;

			_timelineControl = false;

			// setup animator
			_animator = GetComponent<Animator>();
			// The Animator stays off until a timeline sequence starts and takes over the rig.
			if (_animator != null)
			{
				_animator.enabled = false;
			}

			InitArm();

			_splineWalker = GetComponent<SplineWalker>();

			// With the default 30 degrees the direction is (0, -0.5, 0.866).
			float fixedOffsetDirectionRadians = _fixedTargetTiltAngle * Mathf.Deg2Rad;
			_fixedOffsetDirection = new Vector3(0, -Mathf.Sin(fixedOffsetDirectionRadians), Mathf.Cos(fixedOffsetDirectionRadians));

			InitCameraEffects();
		}

		void InitArm()
		{
			_armDaydream.SetActive(false);
			_armOculus.SetActive(false);
			_armVirtualDaydream.SetActive(false);

			// The Daydream arm is the one activated, and the Oculus and virtual Daydream arms stay
			// inactive.
			_arm = _armDaydream;

			_subtitles.SetActive(true);

			// Parenting the subtitles to the arm makes them follow the controller.
			_subtitles.transform.parent = _arm.transform;

			_arm.SetActive(true);

			// The arm must carry a ControllerDevice whose LaserObject has a Renderer, because both
			// are used without checks.
			ControllerDevice controllerDevice = _arm.GetComponent<ControllerDevice>();
			ControllerDevice.SetActive(controllerDevice);
			_laserRenderer = controllerDevice.LaserObject.GetComponent<Renderer>();

			_selectorBeam.Init(controllerDevice.SelectorBeamAttachTransform);
		}

		private void InitRope()
		{
			if (_rope != null)
			{
				RopeHandles[] handles = _rope.GetComponentsInChildren<RopeHandles>();
				// At least two RopeHandles must sit under the rope. The first one found is the
				// start and the second is the end.
				_ropeStart = handles[0].transform;
				_ropeEnd = handles[1].transform;

				DisableRope();

				// Unparenting keeps the rope from moving with whatever it was attached to.
				_rope.transform.parent = null;
			}
		}

		private void InitCameraEffects()
		{
			if (App.IsHighSpecDevice())
			{
			}
		}

		#endregion


		#region Update

		// This needs to happen before core game update
		private void LateUpdate()
		{
			float dt = Time.deltaTime;

			// Avoidance acts on the velocity left by the last drag, before decay, so the pushback
			// is included in what reaches the Rigidbody.
			_velocity = ApplyAvoidanceVelocityVsEnvironment(_velocity);

			// set our drag to interpolate to the desired pose for this frame based on chosen easing
			float easeSpeed = _useFastEase ? _easeSpeedFast : _easeSpeedSlow;

			// When no drag came in and the player is inside a voxel, the selector beam holds on to
			// the last object.
			if (!_draggedThisFrame && Voxel.InsideVoxel)
				_selectorBeam.LockToLastObject();

			// decelerate back to 0 in the absence of drag input
			if (!_draggedThisFrame)
				_velocity = Vector3.MoveTowards(_velocity, Vector3.zero, _moveSpeed * easeSpeed * dt);
			// The flag is cleared after use, so a drag call has to arrive again before the next
			// LateUpdate or the velocity starts decaying.
			_draggedThisFrame = false;

			// Under timeline control the Rigidbody velocity is not written and the rig copies the
			// tracking target's position. If the target is null, the position is left alone.
			if (_timelineControl)
			{
				if (_timelineTrackingTarget != null)
				{
					transform.position = _timelineTrackingTarget.position;
				}
			}
			else
			{
				_rigidbody.velocity = _velocity;
			}
		}

		/// <summary>
		/// Steers toward a point held closeRange short of targetPos. The call is ignored while
		/// movement is locked. It is also ignored when that point lies behind the rig in Z, unless
		/// allowReverseMovement is set. Speed is scaled by passing the distance through
		/// MathUtil.Remap from 0..longRange to 0..shortRange. allowCatchUp widens these ranges from
		/// 1 and 1 to 1.5 and 2.
		/// </summary>
		public void OnDragInteraction(Vector3 targetPos, float closeRange, bool preserveDirection = true, bool allowCatchUp = false, float overrideSpeed = 0, bool allowReverseMovement = false, bool fastEase = false)
		{
			Vector3 pos = transform.position;

			Vector3 direction = preserveDirection ? (targetPos - pos).normalized : _fixedOffsetDirection;
			// Subtracting direction times closeRange stops the rig short of the target. When
			// preserveDirection is false, the fixed tilted direction is used wherever the target
			// lies.
			targetPos -= (direction * closeRange);

			if (_lockedMovement || (!allowReverseMovement && targetPos.z < pos.z))
			{
				return;
			}

			// inputs
			_useFastEase = fastEase;
			// An overrideSpeed of zero or less falls back to the default speed.
			_moveSpeed = overrideSpeed > 0 ? overrideSpeed : _defaultMoveSpeed;

			// scale to slow rig down when near target
			float distance = (pos - targetPos).magnitude;
			float longRange = allowCatchUp ? 1.5f : 1;
			float shortRange = allowCatchUp ? 2 : 1;
			float scale = MathUtil.Remap(distance, 0, longRange, 0, shortRange);
			// The scaled speed, _slowRange and the current velocity feed the blend, and the last
			// argument passes twice _moveSpeed.
			_velocity = MathUtil.GetBlendedVelocityToTargetPoint(pos, targetPos, _moveSpeed * scale, _slowRange, _velocity, _moveSpeed * 2);

			// flag that velocity was set this frame, otherwise it eases back to 0
			_draggedThisFrame = true;
		}

		/// <summary>
		/// Spline drags skip the velocity path entirely: each call steps the walker once. The
		/// walker attaches to the given spline only after its previous motion completed, so passing
		/// a new spline mid-motion has no effect.
		/// </summary>
		public void OnDragInteraction(BezierSpline spline)
		{
			// restart spline if complete
			if (_splineWalker.MotionComplete)
				_splineWalker.AttachToSpline(spline);

			// move along spline
			_splineWalker.Step();
		}

		public void OnDragInteractionStopped()
		{
			_splineWalker.Stop();
		}

		/// <summary>
		/// Starts only when the walker is idle, and a call made during motion does nothing.
		/// </summary>
		public void FollowSpline(BezierSpline spline)
		{
			// try attach to spline
			if (_splineWalker.MotionComplete)
			{
				_splineWalker.AttachToSpline(spline);
				_splineWalker.Play();
			}
		}

		#region Avoidance

		/// <summary>
		/// Pushes velocity away from default-layer geometry found by a sphere cast along the
		/// direction of travel. The cast length is the radius plus a falloff that shrinks as speed
		/// drops below _moveSpeed. For example, at half speed the range is 0.5 + 0.5 = 1. On a hit
		/// facing the motion, the velocity gains the normal times speed times MathUtil.Remap01 of
		/// the hit distance between range and radius, times the incoming factor.
		/// </summary>
		private Vector3 ApplyAvoidanceVelocityVsEnvironment(Vector3 vel)
		{
			if (_moveSpeed <= 0 || !_avoidanceEnabled) { return vel; }

			// need magnitude of velocity too.
			float speed = vel.magnitude;

			// avoid null-velocity, do nothing
			if (Mathf.Approximately(speed, 0)) { return vel; }

			// divide by speed to get normalized direction.
			Vector3 dir = vel * (1 / speed);

			// SphereCast encompasses radius of player, plus falloff scaled by how close to move speed we are going
			float rad = _avoidRadius;
			float falloff = _avoidFalloff;
			falloff *= Mathf.Clamp01(speed / _moveSpeed);

			// build sphere cast parameters.
			RaycastHit contact;
			// The mask has one bit set, for the default layer index.
			int rayMask = 1 << App.Instance.GetDefaultLayerIndex();

			Vector3 origin = transform.position;
			float range = rad * 1 + falloff;

			if (Physics.SphereCast(origin, rad, dir, out contact, range, rayMask, QueryTriggerInteraction.Ignore))
			{
				// dot product will be pos if normal points toward incoming velocity
				float incoming = -Vector3.Dot(dir, contact.normal);

				// only push back if "incoming".
				if (incoming > 0)
				{
					float dist = MathUtil.Remap01(contact.distance, range, rad);

					// Scaling by incoming weakens glancing hits, where the normal is close to
					// perpendicular to the travel direction.
					dist *= incoming;

					// combine speed, output scale factor, and falloff.
					vel += contact.normal * (speed * dist);
				}
			}

			// output adjusted velocity.
			return vel;
		}

		#endregion

		#region Align Objects

		/// <summary>
		/// Returns the unit vector from pos to the camera. Assigning it as forward, as
		/// SnapOtherTransformToFaceCamera does, points the transform's +Z at the camera.
		/// </summary>
		public Vector3 CameraFacingDirection(Vector3 pos)
		{
			return (_cameraTransform.position - pos).normalized;
		}

		public void SnapOtherTransformToFaceCamera(Transform tr)
		{
			tr.forward = CameraFacingDirection(tr.position);
		}

		#endregion

		#endregion

		#region Ropes

		public void EnableRope()
		{
		}

		public void DisableRope()
		{
		}

		public void UpdateRope(Vector3 ropeStart, Vector3 ropeEnd)
		{
		}

		#endregion


		public void SetLaserVisibility(bool on)
		{
			// The renderer is written only when the state actually changes.
			if (_laserRenderer.enabled != on)
				_laserRenderer.enabled = on;
		}

		#region EVENTS

		/// <summary>
		/// Received by SendMessage from TimelineController. It zeroes and freezes the Rigidbody and
		/// turns off avoidance, so LateUpdate only tracks the target. The guard ignores a repeated
		/// start while the timeline already has control.
		/// </summary>
		private void OnTimelineSequenceStart(TimelineController controller)
		{
			if(!_timelineControl)
			{
				_timelineControl = true;
				_rigidbody.velocity = Vector3.zero;
				_rigidbody.isKinematic = true;
				_avoidanceEnabled = false;
				if (_animator != null)
				{
					_animator.enabled = true;
				}
				_timelineTrackingTarget = controller.PlayerRigTrackingTarget;
			}
		}

		/// <summary>
		/// Restores physics and clears _velocity, so the rig does not resume the motion it had
		/// before the timeline.
		/// </summary>
		private void OnTimelineSequenceFinish()
		{
			if (_timelineControl)
			{
				_timelineControl = false;
				_rigidbody.isKinematic = false;
				_velocity = Vector3.zero;
				_avoidanceEnabled = true;
				if (_animator != null)
				{
					_animator.enabled = false;
				}
				_timelineTrackingTarget = null;
			}
		}

		#endregion
	}
}
