using System.Collections.Generic;
using UnityEngine;

namespace jalmebex.earth {
    /// <summary>
    /// Steers a creature toward a target point or a target pose by blending velocity and angular
    /// velocity each frame. With _useRigidbody the physics body carries the motion, otherwise
    /// FixedUpdate integrates the internal velocities. Animation control suspends all of this until
    /// released.
    /// </summary>
    public class MovementControl : MonoBehaviour {
        // settings
        [SerializeField] protected bool _faceMovementDirection = true;
        [SerializeField] protected bool _predictMovementDirection = true;
        [SerializeField] protected bool _stayUpright = true;
        [SerializeField] protected bool _strafeAvoidance = true;
        [SerializeField] protected float _rotBlendRate = 300f; // deg/s for normal rot settings, given free mouvement (not in a move-specific animation cycle)
        [SerializeField] protected float _rotToTargetBlendRate = 300f; // deg/s for rotation to target rotation
        [SerializeField] protected bool _autoRotToTargetBlendRate = true; // auto-scale up rate when it looks like we would run out of time based on move speed and (point) distance
        [SerializeField] protected bool _useRigidbody;
        [SerializeField] protected bool _useBodyBendingSettings;
        /// <summary>
        /// When false, every target point passes through CheckClampToWaterLine, and Update damps
        /// upward speed near the surface.
        /// </summary>
        [SerializeField] protected bool _canGoAboveWater; // DEVNOTE: motion clamps y to <= 0f (water line) if this is false
        [SerializeField] protected CreatureGroupID _avoidGroup;
        // avoid camera constants
        protected const float _avoidCameraDistance = 0.5f;
        protected const float _avoidCameraFallOffDistance = 0.5f;
        // runtime consts
        protected const float _defaultSlowRange = 1f;
        // components
        protected Transform _transform;
        protected Rigidbody _rigidbody;
        // velocity control
        protected Vector3 _internalVelocity;
        protected Vector3 _internalAngularVelocity;
        // animation control
        protected bool _isUnderAnimationControl;
        protected bool _animationControlAffectsRotation;
        protected Vector3 _velocityFromAnimation;
        protected float _animationVelocityBlend;
        protected Vector3 _velocityWhenAnimationStarted;
        protected float _animationVelocityBlendTime;
        // free motion control
        protected float _blendRateScale = 1f;
        protected const float _blendRateScaleRampRate = 1f; // units of [blend scale] per second
        protected float _speedBlendRateScale = _speedBlendRateScaleNormal;
        protected const float _speedBlendRateScaleSlow = 1f;
        protected const float _speedBlendRateScaleNormal = 2f;
        protected const float _speedBlendRateScaleFast = 10f;
        protected Vector3 _targetPoint;
        protected Quaternion _targetRotation;
        protected float _moveSpeed;
        protected bool _snapRotation; // overrides normal rotation blending
        protected bool _snapRotationBlend; // true if we're blending on init for SnapRotation
        protected bool _useTargetRotation;
        protected bool _isApplyingTargetRotation;
        protected bool _avoidCamera;
        protected float _updateTargetRotationRange; // rough radius around target at which to start applying target rotation
        // meta state for movement
        protected bool _isStopping;
        protected bool _isStopped;
        protected float _stopRate;
        protected float _slowRange; // use subzero to disable deceleration in range
        protected bool _allowOvershoot;
        protected bool _hasOvershot;
        protected bool _directionLock; // locks movement to forward
        // avoidance
        protected Vector3 _moveVelocity;
        /// <summary>
        /// _moveVelocity is the forward part toward the target and _strafeVelocity is the avoidance
        /// offset. Update sets Velocity to their sum, so any code that zeroes one of them must zero
        /// Velocity as well.
        /// </summary>
        protected Vector3 _strafeVelocity; // these combined == _velocity as we know it
        // blend parameters
        protected bool _blendTargetPoint;
        protected Vector3 _blendTargetStartPoint;
        protected Vector3 _blendTargetStartDirection;
        protected Vector3 _blendTargetEndPoint;
        // velocity blend parameters (slowdown)
        protected bool _recordPositionHistory;
        protected LinkedList<Vector3> _positionHistory; // used to extrapolate points on our body
        protected LinkedList<Vector3> _directionHistory;
        // avoidance list
        protected List<GameObject> _avoidList = null;

        // accessors
        public Vector3 Velocity {
            // Both branches must be kept in step: with a rigidbody the internal fields go stale,
            // and without one the rigidbody is never written.
            get { return _useRigidbody ? _rigidbody.velocity : _internalVelocity; }
            protected set {
                if (_useRigidbody) {
                    _rigidbody.velocity = value;
                }
                else {
                    _internalVelocity = value;
                }
            }
        }
        public Vector3 AngularVelocity {
            get { return _useRigidbody ? _rigidbody.angularVelocity : _internalAngularVelocity; }
            protected set {
                if (_useRigidbody) {
                    _rigidbody.angularVelocity = value;
                }
                else {
                    _internalAngularVelocity = value;
                }
            }
        }
        public Vector3 TargetPoint { get { return _targetPoint; } }
        public bool AvoidCamera {
            get { return _avoidCamera; }
            set { _avoidCamera = value; }
        }
        public bool IsUnderAnimationControl { get { return _isUnderAnimationControl; } }
        public bool IsStopping { get { return _isStopping; } }
        public bool IsStopped { get { return _isStopped; } }
        public bool HasOvershot { get { return _hasOvershot; } }
        public float MoveSpeed {
            get { return _moveSpeed; }
            set { _moveSpeed = value; }
        }
        public bool DirectionLock {
            get { return _directionLock; }
            set {
                if (_directionLock != value) {
                    _directionLock = value;
                    // Only the change from locked to unlocked re-arms the snap blend. Setting the
                    // same value again does nothing.
                    if (!value) {
                        // going from director lock to normal - dreive rotation a bit harder to compensate from artifacts on blended non-move anims
                        if (_snapRotation) {
                            _snapRotationBlend = true;
                        }
                    }
                }
            }
        }

        private void Awake() {
            _transform = transform;
            _rigidbody = GetComponent<Rigidbody>();
            //
            _targetPoint = _transform.position;
            _avoidCamera = true;
            // The avoid list comes from a shared manager, so other creatures in the group are seen
            // live. It stays null for CreatureGroupID.None, which switches creature avoidance off.
            _avoidList = _avoidGroup == CreatureGroupID.None ? null : CreatureListManager.Instance.GetList(_avoidGroup);
            _internalVelocity = Vector3.zero;
            _internalAngularVelocity = Vector3.zero;
            //
            _moveVelocity = Vector3.zero;
            _strafeVelocity = Vector3.zero;
            //
            _isUnderAnimationControl = false;
            //
            _isStopping = false;
            _isStopped = false;
            //
            _allowOvershoot = false;
            _hasOvershot = false;
            _slowRange = _defaultSlowRange;
            //
            _snapRotationBlend = false;

            //
            if (_useBodyBendingSettings) {
                _snapRotation = true;
                _predictMovementDirection = false;
                _speedBlendRateScale = 1f;
            }
            else {
                _speedBlendRateScale = _speedBlendRateScaleFast;
            }
        }

        /// <summary>
        /// Seeds two history points, the current position and one backPointOffset behind along
        /// -forward. Directions point backward along the body. Both lists must stay the same length
        /// because UpdatePositionHistory walks them in lockstep.
        /// </summary>
        protected void InitPositionHistory(bool enableHistory, float backPointOffset) {
            //
            _recordPositionHistory = enableHistory;
            if (_recordPositionHistory) {
                Vector3 cPos = _transform.position;
                Vector3 cDir = _transform.forward;
                Vector3 prevPos = cPos - cDir * backPointOffset;
                //
                _positionHistory = new LinkedList<Vector3>();
                _directionHistory = new LinkedList<Vector3>();
                _positionHistory.AddFirst(cPos);
                _positionHistory.AddLast(prevPos);
                _directionHistory.AddFirst(-cDir);
                _directionHistory.AddLast(-cDir);
            }
            else {
                _positionHistory = null;
                _directionHistory = null;
            }
        }

        /// <summary>
        /// Only caps y from above. With the default offset, a point at y = 0.3 becomes -0.1, and a
        /// point at y = -2 is unchanged.
        /// </summary>
        public void CheckClampToWaterLine(ref Vector3 pos, float MASSIVE_HACK_OFFSET = -0.1f) {
            if (!_canGoAboveWater) {
                pos.y = Mathf.Min(pos.y, MASSIVE_HACK_OFFSET);
            }
        }

        public void SetVelocityBlendSlow() {
            _speedBlendRateScale = _speedBlendRateScaleSlow;
        }
        public void SetVelocityBlendNormal() {
            _speedBlendRateScale = _speedBlendRateScaleNormal;
        }
        public void SetVelocityBlendFast() {
            _speedBlendRateScale = _speedBlendRateScaleFast;
        }

        public void SetAvoidGroup(CreatureGroupID newGroup) {
            _avoidGroup = newGroup;
            _avoidList = _avoidGroup == CreatureGroupID.None ? null : CreatureListManager.Instance.GetList(_avoidGroup);
        }

        /// <summary>
        /// Sets a new point target and clears any target rotation and stop state. With
        /// blendTargetPoint, the aim starts straight ahead at the same distance and Update bends it
        /// toward the real end point as the creature travels.
        /// </summary>
        public virtual void MoveToPoint(
            Vector3 point,
            float speed,
            bool snap = false,
            bool avoidCamera = true,
            bool allowOvershoot = false,
            bool blendTargetPoint = false,
            float slowRange = _defaultSlowRange) {
            //
            CheckClampToWaterLine(ref point);
            //
            _targetPoint = point;
            _moveSpeed = speed;
            //
            _useTargetRotation = false;
            _isApplyingTargetRotation = false;
            _isStopping = false;
            _isStopped = false;
            _slowRange = slowRange;
            // A snap teleports to the point and zeroes all velocity parts, so no leftover momentum
            // carries past the target.
            if (snap) {
                _transform.position = point;
                Velocity = Vector3.zero;
                AngularVelocity = Vector3.zero;
                _moveVelocity = Vector3.zero;
                _strafeVelocity = Vector3.zero;
            }
            _avoidCamera = avoidCamera;
            _allowOvershoot = allowOvershoot;
            _hasOvershot = false;
            _blendTargetPoint = blendTargetPoint;
            if (blendTargetPoint) {
                _blendTargetStartPoint = transform.position;
                _blendTargetStartDirection = ModifyForwardDirForTurnAnim(transform.forward);
                _blendTargetEndPoint = _targetPoint;
                // Example: start (0,0,0), facing +z, real target (3,0,4) gives a distance of 5, so
                // the first aim point is (0,0,5).
                _targetPoint = _blendTargetStartPoint + _blendTargetStartDirection * (_targetPoint - _blendTargetStartPoint).magnitude;
            }
        }

        /// <summary>
        /// Without snap, Update eases velocities to zero at stopRate units per second and sets
        /// _isStopped once everything is near zero. With snap, it stops at once.
        /// </summary>
        public void StopMoving(bool snap = false, float stopRate = 10f) {
            _isStopping = true;
            _stopRate = stopRate;
            if (snap) {
                Velocity = Vector3.zero;
                AngularVelocity = Vector3.zero;
                _moveVelocity = Vector3.zero;
                _strafeVelocity = Vector3.zero;
                _isStopped = true;
            }
        }
        
        public void MoveToTargetTransform(Transform targetTransform, float speed, float updateRotationRange = 0.2f, bool snap = false, bool allowOvershoot = false) {
            MoveToTargetTransform(targetTransform.position, targetTransform.rotation, speed, updateRotationRange, snap, allowOvershoot);
        }

        /// <summary>
        /// Always turns camera avoidance off so that nothing steers the creature away from the
        /// exact pose.
        /// </summary>
        public void MoveToTargetTransform(Vector3 targetPoint, Quaternion targetRotation, float speed, float updateRotationRange = 0.2f, bool snap = false, bool allowOvershoot = false) {
            //
            CheckClampToWaterLine(ref targetPoint);
            //
            _targetPoint = targetPoint;
            _targetRotation = targetRotation;
            _moveSpeed = speed;
            _slowRange = _defaultSlowRange;
            //
            _useTargetRotation = true;
            _isApplyingTargetRotation = false;
            _isStopping = false;
            _isStopped = false;
            _updateTargetRotationRange = updateRotationRange;
            if (snap) {
                _transform.position = _targetPoint;
                _transform.rotation = _targetRotation;
                Velocity = Vector3.zero;
                AngularVelocity = Vector3.zero;
                _moveVelocity = Vector3.zero;
                _strafeVelocity = Vector3.zero;
            }
            _avoidCamera = false;
            _allowOvershoot = allowOvershoot;
            _hasOvershot = false;
            _blendTargetPoint = false;
        }  
        
        /// <summary>
        /// closeAngle is in radians; the default is 2 degrees. Overshoot counts as arrival. While
        /// stopping, arrival means fully stopped, whatever the distance.
        /// </summary>
        public virtual bool IsAtTarget(float closeDistance = 0.01f, float closeAngle = 2f*Mathf.Deg2Rad) {
            if (_hasOvershot) {
                return true;
            }
            if (_isStopping) {
                return _isStopped;
            }
            // With a blended target, _targetPoint is a moving aim point, so arrival is measured
            // against the real end point.
            Vector3 actualTarget = _blendTargetPoint ? _blendTargetEndPoint : _targetPoint;
            if (MathUtil.IsPositionClose(_transform.position, actualTarget, closeDistance)) {
                if (!_useTargetRotation) {
                    return true;
                }
                return MathUtil.IsRotationClose(_transform.rotation, _targetRotation, closeAngle);
            }
            return false;
        }

        /// <summary>
        /// Sets the cooperative scale to 0. Update ramps it back to 1 over one second at 1 unit per
        /// second, which slows blending during that time.
        /// </summary>
        public void TickSlowBlend() {
            _blendRateScale = 0f;
        }

        private void FixedUpdate() {
            if (_isUnderAnimationControl) {
                return;
            }
            // A rigidbody integrates itself, so this only runs for internal motion. Skipped under
            // animation control, where the animation places the transform directly.
            if (!_useRigidbody) {
                float fixedTimeStep = Time.fixedDeltaTime;
                _transform.position += _internalVelocity * fixedTimeStep;
                // The zero guard avoids dividing by a zero length when normalising the axis.
                if (!Mathf.Approximately(_internalAngularVelocity.sqrMagnitude, 0f)) {
                    Vector3 axis = _internalAngularVelocity;
                    float angle = axis.magnitude;
                    axis *= (1f / angle);
                    // The angular velocity is in rad/s. Example: a length of pi at 0.02 s per step
                    // turns 3.6 degrees around the normalised axis.
                    Quaternion addRot = Quaternion.AngleAxis(angle * Mathf.Rad2Deg * fixedTimeStep, axis);
                    _transform.rotation = addRot * _transform.rotation;
                }
            }
        }

        public void SetAnimationControl(float velocityBlendTime = 0f, bool affectRotation = true) {
            _isUnderAnimationControl = true;
            _animationControlAffectsRotation = affectRotation;
            _velocityFromAnimation = Vector3.zero;
            _velocityWhenAnimationStarted = Velocity;
            _animationVelocityBlendTime = velocityBlendTime;
            // A blend time of zero or less means no blending: the animation position applies from
            // the first update, and the blend step never divides by zero.
            _animationVelocityBlend = (_animationVelocityBlendTime <= 0f ? 1f : 0f);
            if (_useRigidbody) {
                _rigidbody.velocity = Vector3.zero;
                _rigidbody.angularVelocity = Vector3.zero;
                // The body is made kinematic so that physics does not fight the positions set by
                // the animation.
                _rigidbody.isKinematic = true;
            }
            else {
                _internalVelocity = Vector3.zero;
                _internalAngularVelocity = Vector3.zero;
            }
        }

        public void ReleaseAnimationControl() {
            _isUnderAnimationControl = false;
            if (_useRigidbody) {
                _rigidbody.isKinematic = false;
            }
            // Hands the last animation velocity back to free motion as forward velocity with no
            // strafe, so motion continues without a jump.
            Velocity = _velocityFromAnimation;
            _moveVelocity = _velocityFromAnimation;
            _strafeVelocity = Vector3.zero;
            if (_snapRotation) {
                _snapRotationBlend = true;
            }
        }

        public void ApplyAnimationUpdate(Vector3 newPosition, Quaternion newRotation, Vector3 animVelocity, Vector3 animAngularVelocity) {
            if (_isUnderAnimationControl) {
                // velocity
                _velocityFromAnimation = animVelocity;
                if (_animationVelocityBlend < 1f) {
                    float deltaTime = Time.deltaTime;
                    // While blending, the starting velocity fades out linearly and the animation
                    // velocity is added on top, with the position integrated here instead of taken
                    // from newPosition.
                    Vector3 combinedVelocity = _velocityWhenAnimationStarted * (1f - _animationVelocityBlend) + animVelocity;
                    _transform.position += combinedVelocity * deltaTime;
                    // Example: a blend time of 0.5 s at 60 fps advances the blend by about 0.033
                    // per frame, reaching 1 after 30 frames.
                    _animationVelocityBlend = Mathf.Min(_animationVelocityBlend + (deltaTime / _animationVelocityBlendTime), 1f);
                }
                else {
                    _transform.position = newPosition;
                }
                // rotation
                if (_animationControlAffectsRotation) {
                    _transform.rotation = newRotation;
                }
            }
        }

        // DEVNOTE: override to add additional functionality to velocity computation
        protected virtual void Update() {
            // dt
            float deltaTime = Time.deltaTime;
            // cooperative timing
            if (_blendRateScale < 1f) {
                // The ramp runs even under animation control, so a slow blend can recover while an
                // animation plays.
                _blendRateScale = Mathf.MoveTowards(_blendRateScale, 1f, _blendRateScaleRampRate * deltaTime);
            }
            // handle various animation movement modes
            if (_isUnderAnimationControl) {
                return; // done
            }
            // handle stopping
            if (_isStopping || _isStopped) {
                // Once _isStopped is set, velocities are left alone and only the snap rotation
                // re-arm below runs.
                if (!_isStopped) {
                    _moveVelocity = Vector3.MoveTowards(_moveVelocity, Vector3.zero, _stopRate * deltaTime);
                    _strafeVelocity = Vector3.MoveTowards(_strafeVelocity, Vector3.zero, _stopRate * deltaTime);
                    Velocity = _moveVelocity + _strafeVelocity;
                    // Angular velocity eases down at 600 degrees per second per second, written in
                    // radians.
                    AngularVelocity = Vector3.MoveTowards(AngularVelocity, Vector3.zero, 600 * Mathf.Deg2Rad * deltaTime);
                    if (Mathf.Approximately(_moveVelocity.sqrMagnitude, 0f) && Mathf.Approximately(_strafeVelocity.sqrMagnitude, 0f)) {
                        if (Mathf.Approximately(AngularVelocity.sqrMagnitude, 0f)) {
                            _isStopped = true;
                        }
                    }
                }
                // still need snap to rotation while stopping?
                if (_isStopped && _snapRotation) {
                    _snapRotationBlend = true;
                }
                return; // done          
            }
            // free movement
            float blendRateScale = _speedBlendRateScale * _blendRateScale;
            float posBlendRate = _moveSpeed * blendRateScale;
            Vector3 curPt = transform.position;
            // modify forward move speed for some animation. DEVNOTE: this is done relative to orig btlend rate, so things like snapping and slow-blending is also accelerated / randomized according to this
            float moveSpeed = _moveSpeed * GetMoveSpeedModifier();
            //
            if (_blendTargetPoint) {
                float totalSum = (_blendTargetEndPoint - _blendTargetStartPoint).magnitude;
                float curSum = (curPt - _blendTargetStartPoint).magnitude;
                // totalSum is zero when the move starts at the end point, and the division would
                // then give NaN or infinity.
                float t = Mathf.Clamp01(curSum / totalSum);
                t = MathUtil.DecelerateBlendValue(t);
                Vector3 startOffsetPt = _blendTargetStartPoint + _blendTargetStartDirection * totalSum;
                _targetPoint = Vector3.Lerp(startOffsetPt, _blendTargetEndPoint, t);
                // Keeps the aim point at the original start-to-end distance from the start point,
                // so it sweeps around an arc toward the end point.
                _targetPoint = MathUtil.SetPointDistanceFromOtherPoint(_targetPoint, _blendTargetStartPoint, totalSum);
            }
            //
            Vector3 newVelFwd;
            if (_hasOvershot) {
                newVelFwd = _moveVelocity;
            }
            else if (_allowOvershoot) {
                // normalized returns zero for a very short vector, which is treated as arriving.
                Vector3 targetDir = (_targetPoint - curPt).normalized;
                if (Mathf.Approximately(targetDir.sqrMagnitude, 0f)) {
                    // already at target - stop computing overshoot
                    newVelFwd = _moveVelocity;
                    _hasOvershot = true;
                }
                else {
                    Vector3 targetVel = targetDir * moveSpeed;
                    newVelFwd = Vector3.MoveTowards(_moveVelocity, targetVel, posBlendRate * deltaTime);
                    // may overshoot if we are close to target point
                    Vector3 ptNextFrame = curPt + targetVel * Time.fixedDeltaTime;
                    Vector3 refEndPt = (_blendTargetPoint ? _blendTargetEndPoint : _targetPoint);
                    Vector3 refStartFrom = (_blendTargetPoint ? _blendTargetStartPoint : curPt);
                    if (Vector3.Dot(refStartFrom - refEndPt, ptNextFrame - refEndPt) < 0f) {
                        _hasOvershot = true;
                        newVelFwd = _moveVelocity;
                    }
                }
            }
            else {
                newVelFwd = MathUtil.GetBlendedVelocityToTargetPoint(curPt, _targetPoint, moveSpeed, _slowRange, _moveVelocity, posBlendRate);
            }
            // disallow forward motion while having some anim turns
            if (IsPlayingTurnAnim()) {
                newVelFwd = Vector3.zero;
            }
            // select strafe vel
            Vector3 targetStrafeVel = newVelFwd;
            // avoid camera
            if (_avoidCamera) {
                // Reads the shared player rig every frame, so it must exist while camera avoidance
                // is on.
                targetStrafeVel = MathUtil.GetAvoidanceVelocity(curPt, newVelFwd, PlayerRig.Instance.CameraTransform.position, _avoidCameraDistance, _avoidCameraFallOffDistance);
            }
            // avoid water gaining speed if we are above the water line already
            if (!_canGoAboveWater) {
                // The damping band runs from y = -1 to y = 0. Upward velocity is cancelled in
                // proportion: fully at -1, half at -0.5 and not at all at 0.
                float waterLineY = -1f;
                float surfaceY = 0f;
                if (curPt.y > waterLineY && _moveVelocity.y > 0f) {
                    float remapY = MathUtil.Remap(curPt.y, waterLineY, surfaceY, 1f, 0f);
                    targetStrafeVel.y -= _moveVelocity.y * remapY;
                }   
            }
            // extra strafe vel for avoiding creatures and other stuff
            targetStrafeVel = ApplyAvoidanceVelocityVsCreatures(targetStrafeVel);
            targetStrafeVel = ApplyAvoidanceVelocityVsEnvironment(targetStrafeVel);
            // apply move vel
            _moveVelocity = newVelFwd;
            // The strafe part is stored as an offset from the forward velocity and blended at the
            // same rate, so avoidance eases in and out rather than snapping.
            _strafeVelocity = Vector3.MoveTowards(_strafeVelocity, targetStrafeVel - newVelFwd, posBlendRate * deltaTime);
            Velocity = newVelFwd + _strafeVelocity;
            //
            if (!_strafeAvoidance) {
                // disable strafing as well (strafe avoidance may still be applied when conputing forwards velocity)
                newVelFwd = Velocity;
            }
            // stable angular vel
            _isApplyingTargetRotation = false;
            // Target rotation takes over only within _updateTargetRotationRange of the target
            // point. Outside that range, the creature faces its movement direction.
            if (_useTargetRotation && MathUtil.IsPositionClose(curPt, _targetPoint, _updateTargetRotationRange)) {
                // we're close: apply target rotation
                _isApplyingTargetRotation = true;
                float rotBlendRate = _rotToTargetBlendRate;
                // override rate if doing automatic scaling (make sure to never let rotation lag behind too much - gets noticable)
                // DEVNOTE: this naively attempts to scale up the speed such that we'd reach the target rotation at the same time it ordinarily takes us to reach target
                // distance vs remainig rotation over time, but there are of course special cases - if we are already moving, we will already reach target rot sooner, if we're trying to turn a lot more we should blend faster, etc.
                if (_autoRotToTargetBlendRate) {
                    float approxMoveSpeed = newVelFwd.magnitude;
                    if (MathUtil.IsPositionClose(curPt, _targetPoint, 0.01f) || Mathf.Approximately(approxMoveSpeed, 0f)) {
                        rotBlendRate = 5f; // prevents artifacts if object is almost standing still, DEVNOTE: should this be a parameter
                    }
                    else {
                        // DEVNOTE: divide distance to point by velocity to get approx remaining time
                        float approxTimeToReachTargetRot = (curPt - _targetPoint).magnitude / approxMoveSpeed;
                        // Scales the turn rate to finish the rotation in the estimated time left
                        // to arrive. Example: 90 degrees left, 1 unit away at 2 units per second,
                        // gives 180 degrees per second. The rate never drops below 5 degrees per
                        // second.
                        rotBlendRate = Mathf.Max(5f, Mathf.Abs(Quaternion.Angle(_transform.rotation, _targetRotation)) / approxTimeToReachTargetRot);
                    }
                }
                // apply directly to angular vel
                AngularVelocity = MathUtil.GetAngularVelocityToTargetRotation(_transform.rotation, _targetRotation, rotBlendRate * Mathf.Deg2Rad);
            }
            else if (_faceMovementDirection) {
                // un-directed velocity / angular velocity for soft rotation drive
                Vector3 faceMovementDir = (_predictMovementDirection && !_hasOvershot ? _targetPoint - curPt : newVelFwd);
                if (Mathf.Approximately(faceMovementDir.magnitude, 0f)) {
                    AngularVelocity = Vector3.zero; // too small - not reliable
                }
                else {
                    if (_directionLock) {
                        AngularVelocity = Vector3.MoveTowards(AngularVelocity, Vector3.zero, 300 * Mathf.Deg2Rad * deltaTime); // stop rotation when facing locked
                    }
                    else {
                        // regular direction-driven rot blend
                        Vector3 faceDir = faceMovementDir.normalized;
                        if (faceDir.sqrMagnitude == 0f) {
                            faceDir = _transform.forward; // completely still - avoid rotation artifacts
                        }
                        Vector3 faceRef;
                        // Near vertical, world up is almost parallel to the facing direction and
                        // LookRotation would become unstable, so the current up is used.
                        if (_stayUpright && Mathf.Abs(faceDir.y) < 0.99f) {
                            faceRef = Vector3.up;
                        }
                        else {
                            // facing up or down: use current up dir instead of world up to avoid forcing weird z dir changes
                            faceRef = _transform.up;
                        }
                        Quaternion faceRotation = Quaternion.LookRotation(faceDir, faceRef);
                        faceRotation = ModifyRotForTurnAnim(faceRotation);
                        float refRotBlendRate = (IsPlayingTurnAnim() ? 300f : _rotBlendRate * _blendRateScale);
                        // if we want to snap rot harder (otherwise-no-motion state) just use blend orientation approx as facing rotation
                        if (_snapRotation && !_useRigidbody) {
                            Quaternion snapOrientation = ModifyRotForTurnAnim(Quaternion.LookRotation(faceDir, _transform.up));
                            if (_snapRotationBlend) {
                                _transform.rotation = Quaternion.RotateTowards(_transform.rotation, snapOrientation, 300f * deltaTime);
                                // While the blend runs, the flag is always true here, so the 1
                                // degree threshold applies.
                                if (MathUtil.IsRotationClose(_transform.rotation, snapOrientation, _snapRotationBlend ? 1f * Mathf.Deg2Rad : 10f * Mathf.Deg2Rad)) {
                                    _snapRotationBlend = false;
                                }
                            }
                            else {
                                _transform.rotation = snapOrientation;
                            }
                            // generally try to make disagreement with anim rot as little as possible
                            AngularVelocity = MathUtil.GetAngularVelocityToTargetRotation(_transform.rotation, faceRotation, refRotBlendRate * Mathf.Deg2Rad);
                        }
                        else {
                            //
                            AngularVelocity = MathUtil.GetAngularVelocityToTargetRotation(_transform.rotation, faceRotation, refRotBlendRate * Mathf.Deg2Rad);
                        }
                    }
                }
            }
        }

        // override
        protected virtual bool IsPlayingTurnAnim() {
            return false;
        }
        protected virtual Quaternion ModifyRotForTurnAnim(Quaternion rot) {
            return rot;
        }
        protected virtual Vector3 ModifyForwardDirForTurnAnim(Vector3 dir) {
            return dir;
        }
        protected virtual float GetMoveSpeedModifier() {
            return 1f;
        }
        protected virtual Vector3 ApplyAvoidanceVelocityVsEnvironment(Vector3 vel) {
            return vel;
        }
        protected virtual Vector3 ApplyAvoidanceVelocityVsCreatures(Vector3 vel) {
            if (_avoidList != null) {
                foreach (GameObject avoidObject in _avoidList) {
                    // Skips this creature's own entry and destroyed entries in the shared list.
                    // Each avoidance result feeds into the next one.
                    if (avoidObject != gameObject && avoidObject != null) { // DEVNOTE: not assigning to `self` here since we're using this from an object that ge-enables itself (e.g. on trigger in ScarerCreature)
                        vel = MathUtil.GetAvoidanceVelocity(transform.position, vel, avoidObject.transform.position, _avoidCameraDistance, _avoidCameraFallOffDistance);
                    }
                }
            }
            return vel;
        }
    }
}
