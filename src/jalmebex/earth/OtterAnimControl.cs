/*
 * Drives the otter's Animator and adjusts its skeleton after animation runs. Properties map cached
 * parameter IDs and state names onto the animator. Root motion captured in OnAnimatorMove is
 * handed to OtterMovementControl in LateUpdate, since Unity calls OnAnimatorMove first in a frame.
 * Callers feed target points or directions into the bend methods, which ease the front and back
 * bend parameters. LateUpdate also turns the neck toward LookTarget, overriding the animated pose.
 * TickSlowBlend and Update share _blendRateScale: the first zeroes it and the second ramps it
 * back, which briefly slows every bend.
 */
using UnityEngine;

namespace jalmebex.earth
{
    public class OtterAnimControl : AnimControl
    {
        /// <summary>
        /// Used as the exclusive upper bound of the integer Random.Range, so the surface idle
        /// variant is 0, 1 or 2.
        /// </summary>
        protected const int NumSurfaceIdleVariants = 3;
        protected const float DefaultBendBlendRate = 2.0f;

        /// <summary>
        /// Parameter names are hashed once, so the per-frame Animator calls avoid hashing strings;
        /// each name must match a parameter in the animator controller.
        /// </summary>
        protected static readonly int ParameterFrontBendX = Animator.StringToHash("FrontBendX");
        protected static readonly int ParameterFrontBendY = Animator.StringToHash("FrontBendY");
        protected static readonly int ParameterBackBendX = Animator.StringToHash("BackBendX");
        protected static readonly int ParameterBackBendY = Animator.StringToHash("BackBendY");
        protected static readonly int ParameterFrontBendAmount = Animator.StringToHash("FrontBendAmount");
        protected static readonly int ParameterBackBendAmount = Animator.StringToHash("BackBendAmount");
        protected static readonly int ParameterSurfaceIdle = Animator.StringToHash("SurfaceIdle");
        protected static readonly int ParameterSurfaceIdleVariant = Animator.StringToHash("SurfaceIdleVariant");
        protected static readonly int ParameterSurfaceIdleOnBack = Animator.StringToHash("SurfaceIdleOnBack");
        protected static readonly int ParameterSurfaceReady = Animator.StringToHash("SurfaceReady");
        protected static readonly int ParameterTriggerPaddle = Animator.StringToHash("TriggerPaddle");
        protected static readonly int ParameterTriggerPickUpUrchin = Animator.StringToHash("TriggerPickUpUrchin");
        protected static readonly int ParameterHoldingUrchin = Animator.StringToHash("HoldingUrchin");
        protected static readonly int ParameterTriggerAccelerate = Animator.StringToHash("TriggerAccelerate");
        protected static readonly int ParameterTriggerSearchForUrchin = Animator.StringToHash("TriggerSearchForUrchin");

        /// <summary>
        /// Names passed to the base class's IsStatePlaying and GetStateNormalizedTime.
        /// </summary>
        protected const string StateSwim = "Swim";
        protected const string StatePaddle = "Paddle";
        protected const string StateSwimToBob = "SwimToBob";
        protected const string StateSwimToReady = "SwimToReady";
        protected const string StateSwimWithUrchin = "SwimWithUrchin";
        protected const string StateAccelerate = "Accelerate";
        protected const string StateSearchForUrchin = "SearchForUrchin";

        // Properties
        public float FrontBendX
        {
            get { return _animator.GetFloat(ParameterFrontBendX); }
            set { _animator.SetFloat(ParameterFrontBendX, value); }
        }

        public float FrontBendY
        {
            get { return _animator.GetFloat(ParameterFrontBendY); }
            set { _animator.SetFloat(ParameterFrontBendY, value); }
        }

        /// <summary>
        /// The setter is protected because the value is derived from FrontBendX/FrontBendY inside
        /// UpdateFrontBendToTargetDirection; BackBendAmount works the same way.
        /// </summary>
        public float FrontBendAmount
        {
            get { return _animator.GetFloat(ParameterFrontBendAmount); }
            protected set { _animator.SetFloat(ParameterFrontBendAmount, value); }
        }

        public float BackBendX
        {
            get { return _animator.GetFloat(ParameterBackBendX); }
            set { _animator.SetFloat(ParameterBackBendX, value); }
        }

        public float BackBendY
        {
            get { return _animator.GetFloat(ParameterBackBendY); }
            set { _animator.SetFloat(ParameterBackBendY, value); }
        }

        public float BackBendAmount
        {
            get { return _animator.GetFloat(ParameterBackBendAmount); }
            protected set { _animator.SetFloat(ParameterBackBendAmount, value); }
        }

        public bool SurfaceIdle
        {
            get { return _animator.GetBool(ParameterSurfaceIdle); }
            set { _animator.SetBool(ParameterSurfaceIdle, value); }
        }

        public int SurfaceIdleVariant
        {
            get { return _animator.GetInteger(ParameterSurfaceIdleVariant); }
            set { _animator.SetInteger(ParameterSurfaceIdleVariant, value); }
        }

        public bool SurfaceIdleOnBack
        {
            get { return _animator.GetBool(ParameterSurfaceIdleOnBack); }
            set { _animator.SetBool(ParameterSurfaceIdleOnBack, value); }
        }

        public bool SurfaceReady
        {
            get { return _animator.GetBool(ParameterSurfaceReady); }
            set { _animator.SetBool(ParameterSurfaceReady, value); }
        }

        /// <summary>
        /// The trigger properties are write-only. Assigning true sets the trigger. Assigning false
        /// does nothing, so it never clears a trigger that is already pending.
        /// </summary>
        public bool TriggerPaddle
        {
            set { if (value) _animator.SetTrigger(ParameterTriggerPaddle); }
        }

        public bool TriggerPickUpUrchin
        {
            set { if (value) _animator.SetTrigger(ParameterTriggerPickUpUrchin); }
        }

        public bool HoldingUrchin
        {
            get { return _animator.GetBool(ParameterHoldingUrchin); }
            set { _animator.SetBool(ParameterHoldingUrchin, value); }
        }

        public bool TriggerAccelerate
        {
            set { if (value) _animator.SetTrigger(ParameterTriggerAccelerate); }
        }

        public bool TriggerSearchForUrchin
        {
            set { if (value) _animator.SetTrigger(ParameterTriggerSearchForUrchin); }
        }


        public bool IsPlayingSwim
        {
            get { return IsStatePlaying(StateSwim); }
        }

        public bool IsPlayingAccelerate
        {
            get { return IsStatePlaying(StateAccelerate); }
        }

        public bool IsPlayingPaddle
        {
            get { return IsStatePlaying(StatePaddle); }
        }

        public bool IsPlayingTransitionFromSwimToSurfaceIdle
        {
            get { return IsStatePlaying(StateSwimToBob); }
        }

        public bool IsPlayingTransitionFromSwimToSurfaceReady
        {
            get { return IsStatePlaying(StateSwimToReady); }
        }

        public bool IsPlayingSwimWithUrchin
        {
            get { return IsStatePlaying(StateSwimWithUrchin); }
        }

        public bool IsPlayingSearchForUrchin
        {
            get { return IsStatePlaying(StateSearchForUrchin); }
        }


        public float AccelerateNormalizedTime
        {
            get { return GetStateNormalizedTime(StateAccelerate); }
        }

        [SerializeField]
        protected Transform _propJoint;
        public Transform PropJoint
        {
            get { return _propJoint; }
        }

        [SerializeField]
        protected Transform _neckJoint;
        public Transform NeckJoint
        {
            get { return _neckJoint; }
        }

        [SerializeField]
        protected Transform _neckChildJoint;
        public Transform NeckChildJoint
        {
            get { return _neckChildJoint; }
        }

        // Component References
        protected OtterMovementControl _movementControl;

        // Variables
        protected Vector3 _rootUpdatedPosition;
        /// <summary>
        /// Root motion is written by OnAnimatorMove and read by LateUpdate later in the same frame.
        /// </summary>
        protected Quaternion _rootUpdatedRotation;
        protected Vector3 _rootVelocity;
        protected Vector3 _rootAngularVelocity;

        /// <summary>
        /// Multiplies every bend blend rate. TickSlowBlend sets it to 0 and Update raises it by 1
        /// per second, so bends freeze and reach full speed again after one second.
        /// </summary>
        protected float _blendRateScale = 1.0f;
        protected const float _blendRateScaleRampRate = 1.0f;

        /// <summary>
        /// A negative value means idle. SetRandomSurfaceIdle arms it with 1 to 6 seconds, and
        /// Update counts it down.
        /// </summary>
        protected float _toggleSurfaceIdleOnBackTimer = -1.0f;

        protected Transform _lookTarget;
        public Transform LookTarget
        {
            get { return _lookTarget; }
            set { _lookTarget = value; }
        }
        /// <summary>
        /// _lookLocalDir is the smoothed look direction in the neck's local space, kept across
        /// frames. _lookBlend, in 0..1, is how strongly the look rotation overrides the animated
        /// neck.
        /// </summary>
        protected Vector3 _lookLocalDir;
        protected float _lookBlend;
        protected const float _lookDirRotRate = 100.0f * Mathf.Deg2Rad;
        protected const float _lookToggleOnBlendRate = 1.0f;
        protected const float _lookToggleOffBlendRate = 0.5f;
        protected const float _lookConstrainAngleHorizontal = 80.0f;
        /// <summary>
        /// The limits are stored as sines. For a unit direction, x is the sine of its angle out of
        /// the neck's local y-z plane, so |x| &lt; sin 80° ≈ 0.985 allows up to 80° sideways.
        /// Likewise z must be below sin 45° ≈ 0.707.
        /// </summary>
        protected float _lookConstrainDotHorizontal = Mathf.Sin(_lookConstrainAngleHorizontal * Mathf.Deg2Rad);
        protected const float _lookConstrainAngleVertical = 45.0f;
        protected float _lookConstrainDotVertical = Mathf.Sin(_lookConstrainAngleVertical * Mathf.Deg2Rad);

        protected override void Awake()
        {
            base.Awake();

            // LateUpdate uses this reference without a null check, so the component must be on the
            // same GameObject.
            _movementControl = GetComponent<OtterMovementControl>();

            _lookTarget = null;
            // Starting from up with zero blend means the first target fades in from the untouched
            // animated pose.
            _lookLocalDir = Vector3.up;
            _lookBlend = 0.0f;
        }

        private void Update()
        {
            float deltaTime = Time.deltaTime;

            if (_blendRateScale < 1.0f)
                _blendRateScale = Mathf.MoveTowards(_blendRateScale, 1.0f, _blendRateScaleRampRate * deltaTime);

            if (_toggleSurfaceIdleOnBackTimer > 0.0f)
            {
                _toggleSurfaceIdleOnBackTimer -= deltaTime;
                if (_toggleSurfaceIdleOnBackTimer <= 0.0f)
                {
                }
            }
        }

        /// <summary>
        /// Call this when bends should not snap. For example, 0.25 s later the scale is 0.25, so
        /// the default rate of 2 acts as 0.5.
        /// </summary>
        public void TickSlowBlend()
        {
            _blendRateScale = 0.0f;
        }

        /// <summary>
        /// Because OnAnimatorMove is overridden, Unity does not apply root motion to the transform.
        /// The values are only stored here.
        /// </summary>
        public override void OnAnimatorMove()
        {
            // Store root motion
            _rootUpdatedPosition = _animator.rootPosition;
            _rootUpdatedRotation = _animator.rootRotation;
            _rootVelocity = _animator.velocity;
            _rootAngularVelocity = _animator.angularVelocity;
        }

        private void LateUpdate()
        {
            // Process root motion by feeding back into physics system
            if (_movementControl.IsUnderAnimationControl)
            {
                _movementControl.ApplyAnimationUpdate(
                    _rootUpdatedPosition, _rootUpdatedRotation, _rootVelocity, _rootAngularVelocity);
            }

            // The look update keeps running after the target is cleared, for as long as _lookBlend
            // is above zero, so the head fades back instead of snapping.
            if (_neckJoint != null)
            {
                // Update neck rotation to look at look target
                if (_lookTarget != null || _lookBlend > 0.0f)
                    UpdateNeckLook();
            }
        }

        /// <summary>
        /// This runs in LateUpdate after the animator has posed the bones, so each frame blends
        /// from the animated neck rotation and does not accumulate.
        /// </summary>
        protected void UpdateNeckLook()
        {
            float deltaTime = Time.deltaTime;

            // Get look dir in local space of neck bone
            // Default to "up"
            Vector3 lookLocalDir = _neckJoint.localRotation * Vector3.up;
            bool hasTarget = false;
            if (_lookTarget != null)
            {
                Vector3 lookDirNorm = _neckJoint.InverseTransformPoint(_lookTarget.position).normalized;
                
                // Constrain target within angle
                if (lookDirNorm.y > 0.0f &&
                    Mathf.Abs(lookDirNorm.x) < _lookConstrainDotHorizontal && Mathf.Abs(lookDirNorm.z) < _lookConstrainDotVertical)
                {
                    lookLocalDir = lookDirNorm;
                    hasTarget = true;
                }
            }
            
            // A max magnitude delta of 0 keeps the vector's length. The direction turns at 100°/s
            // toward a target and 40°/s back; at 60 fps that is about 1.67° and 0.67° per frame.
            _lookLocalDir = Vector3.RotateTowards(
                _lookLocalDir, lookLocalDir, (hasTarget ? _lookDirRotRate : (40.0f * Mathf.Deg2Rad)) * deltaTime, 0.0f);

            // The look blends in fully in 1 s and out fully in 2 s.
            if (hasTarget)
                _lookBlend = Mathf.MoveTowards(_lookBlend, 1.0f, _lookToggleOnBlendRate * deltaTime);
            else
                _lookBlend = Mathf.MoveTowards(_lookBlend, 0.0f, _lookToggleOffBlendRate * deltaTime);

            // Calculate the correct local axes at the neck bone
            Vector3 neckLocalForward = _neckJoint.localRotation * Vector3.forward;
            // The two cross products build an orthonormal basis with _lookLocalDir as up and
            // forward as close as possible to the neck's own forward.
            Vector3 neckLocalRight = Vector3.Cross(neckLocalForward, _lookLocalDir).normalized;
            neckLocalForward = Vector3.Cross(_lookLocalDir, neckLocalRight).normalized;

            // Rebuild global axis
            Vector3 dstDir = _neckJoint.TransformDirection(neckLocalForward);
            Vector3 dstUp = _neckJoint.TransformDirection(_lookLocalDir);
            // LookRotation gives a world rotation whose up axis points along the look direction
            // and whose forward is the rebuilt forward.
            Quaternion targetRot = Quaternion.LookRotation(dstDir, dstUp);

            float lookBlendEased = MathUtil.EaseInAndOutBlendValue(_lookBlend);

            // Below full blend, the rotation is slerped from this frame's animated rotation by the
            // eased amount. At 1 it is set exactly.
            if (_lookBlend < 1.0f)
                _neckJoint.rotation = Quaternion.Slerp(_neckJoint.rotation, targetRot, lookBlendEased);
            else
                _neckJoint.rotation = targetRot;

            // The child joint is slerped toward its identity local rotation by the same eased
            // amount, so its animated bend flattens as the look takes over.
            if (_neckChildJoint != null && _lookBlend > 0.0f)
            {
                _neckChildJoint.localRotation = Quaternion.Slerp(
                    _neckChildJoint.localRotation, Quaternion.identity, lookBlendEased);
            }
        }

        /// <summary>
        /// If the target sits at the otter's own position, normalized returns the zero vector. The
        /// fallback to forward then produces a zero bend.
        /// </summary>
        public void UpdateFrontBendToTargetPoint(Vector3 targetPoint, float blendRate = DefaultBendBlendRate)
        {
            Vector3 worldDir = (targetPoint - transform.position).normalized;

            if (Mathf.Approximately(worldDir.sqrMagnitude, 0.0f))
                worldDir = transform.forward;

            UpdateFrontBendToTargetDirection(worldDir, blendRate);
        }

        /// <summary>
        /// The target bend is the local direction's x and y, halved. A direction straight ahead
        /// gives 0 and one straight to the side gives 0.5.
        /// </summary>
        public void UpdateFrontBendToTargetDirection(Vector3 worldDir, float blendRate = DefaultBendBlendRate)
        {
            float deltaTime = Time.deltaTime;
            Transform t = transform;
            
            Vector3 localDir = t.InverseTransformDirection(worldDir);
            // Example: local (0.6, 0, -0.8) gives scale 1.8, normalizes to (1, 0, 0), becomes 1.8
            // after scaling and 0.9 after halving. Directions behind therefore bend past 0.5,
            // toward 1. An exactly backward direction normalizes to zero and gives no bend.
            if (localDir.z < 0.0f)
            {
                // Scale down x/y to account for z behind
                float scale = 1.0f - localDir.z;
                localDir.z = 0.0f;
                localDir = localDir.normalized;
                localDir.x *= scale;
                localDir.y *= scale;
            }
            localDir *= 0.5f;

            // The default rate is 2 per second, scaled by the ramp from TickSlowBlend.
            blendRate *= _blendRateScale;

            // X and Y are eased separately toward their targets by up to blendRate × deltaTime per
            // frame, using MathUtil's damping with fixed settings.
            FrontBendX = MathUtil.MoveTowardsWithDamping(FrontBendX, localDir.x, blendRate * deltaTime, 0.5f, 0.5f * 0.25f);
            FrontBendY = MathUtil.MoveTowardsWithDamping(FrontBendY, localDir.y, blendRate * deltaTime, 0.5f, 0.5f * 0.25f);
            
            // Blend out offset when bends go back to zero
            float frontBendAmount = Mathf.Clamp01(new Vector2(FrontBendX, FrontBendY).magnitude);
            FrontBendAmount = MathUtil.MoveTowardsWithDamping(
                FrontBendAmount, frontBendAmount, 0.5f * deltaTime, 0.2f, 0.5f * 0.25f);
        }

        /// <summary>
        /// The fallback is -forward, which the back bend maps to zero bend.
        /// </summary>
        public void UpdateBackBendToPosition(Vector3 backPosition, float blendRate = DefaultBendBlendRate)
        {
            Vector3 worldDir = (backPosition - transform.position).normalized;

            if (Mathf.Approximately(worldDir.sqrMagnitude, 0.0f))
                worldDir = -transform.forward;

            UpdateBackBendToDirection(worldDir, blendRate);
        }

        public void UpdateBackBendToDirection(Vector3 worldDir, float blendRate = DefaultBendBlendRate)
        {
            float deltaTime = Time.deltaTime;
            Transform t = transform;

            Vector3 localDir = t.InverseTransformDirection(worldDir);
            // Negating z makes "behind the otter" count as ahead for the back. So -forward becomes
            // local (0, 0, 1) with zero bend, and forward directions go through the scaling
            // branch.
            localDir.z = -localDir.z;
            if (localDir.z < 0.0f)
            {
                // Scale down x/y to account for z behind
                float scale = 1.0f - localDir.z;
                localDir.z = 0.0f;
                localDir = localDir.normalized;
                localDir.x *= scale;
                localDir.y *= scale;
            }
            localDir *= 0.5f;

            blendRate *= _blendRateScale;
            // Halving gives 1 per second at the default, so the back follows more slowly than the
            // front.
            blendRate *= 0.5f;

            BackBendX = MathUtil.MoveTowardsWithDamping(BackBendX, localDir.x, blendRate * deltaTime, 0.5f, 0.5f * 0.25f);
            BackBendY = MathUtil.MoveTowardsWithDamping(BackBendY, localDir.y, blendRate * deltaTime, 0.5f, 0.5f * 0.25f);
            
            // Blend out offset when bends go back to zero
            float backBendAmount = Mathf.Clamp01(new Vector2(BackBendX, BackBendY).magnitude);
            BackBendAmount = MathUtil.MoveTowardsWithDamping(
                BackBendAmount, backBendAmount, 0.5f * deltaTime, 0.2f, 0.5f * 0.25f);
        }

        public void SetRandomSurfaceIdle()
        {
            SurfaceIdleVariant = UnityEngine.Random.Range(0, NumSurfaceIdleVariants);
            SurfaceIdle         = true;
            SurfaceIdleOnBack   = false;

            // The countdown runs in Update.
            _toggleSurfaceIdleOnBackTimer = UnityEngine.Random.Range(1.0f, 6.0f);
        }

        public void StopSurfaceIdle()
        {
            SurfaceIdle = false;
        }

        /// <summary>
        /// This overload hashes the name on each call, unlike the cached IDs above.
        /// </summary>
        public void SetTrigger(string triggerName)
        {
            _animator.SetTrigger(triggerName);
        }
    }
}
