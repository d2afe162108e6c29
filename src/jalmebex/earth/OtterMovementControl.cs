/*
 * Otter subclass of the base movement control. Each frame its Update advances an optional
 * accelerate cycle and a 180-degree turn detector, then runs the base velocity step. After that it
 * walks a trail of past positions to find where a point one body length behind lies, and sends
 * front and back bend directions to the sibling OtterAnimControl. Overrides scale forward speed
 * during accelerate cycles, gate creature avoidance on a flag, and bend velocity away from
 * static-world surfaces found by a forward raycast. Turn detection writes the base class's
 * _snapRotation and _snapRotationBlend, which the base Update reads.
 */
using System.Collections.Generic;
using UnityEngine;
namespace jalmebex.earth {
    public class OtterMovementControl : MovementControl {
        // settings
        [SerializeField] protected bool _avoidEnvironmentCollision = true;
        [SerializeField] protected float _genericAccelerateMoveSpeedScaleMin = 0.3f;
        [SerializeField] protected float _genericAccelerateMoveSpeedScaleMax = 2f;
        [SerializeField] protected float _genericAccelerateCyclePeriodMin = 2f; // seconds
        [SerializeField] protected float _genericAccelerateCyclePeriodMax = 5f;
        // components
        protected OtterAnimControl _animControl;
        // settings (runtime)
        protected bool _updateBodyBend = true;
        protected bool _bodyBendForwards;
        protected bool _avoidanceEnabled = true;
        protected bool _turnDetectionEnabled = true;
        // body rendering
        protected const float _approxRadius = 0.2f;
        protected const float _approxHeight = 1.3f;
        protected const float _backBodyLength = 0.75f;
        // generic animation accelerate control (for non-move related accelerate cycles when running around)
        protected bool _isInGenericAccelerateCycle;
        protected float _genericAccelerateCyclePeriod;
        protected float _genericAccelerateCycleTime;
        protected float _genericAccelerateMoveSpeedScale;
        // metastate
        protected bool _doingTurn;

        // accessors
        public bool UpdateBodyBend {
            get { return _updateBodyBend; }
            set { _updateBodyBend = value; }
        }
        public bool BodyBendForwards {
            get { return _bodyBendForwards; }
            set { _bodyBendForwards = value; }
        }
        public bool AvoidanceEnabled {
            get { return _avoidanceEnabled; }
            set { _avoidanceEnabled = value; }
        }
        public bool TurnDetectionEnabled {
            get { return _turnDetectionEnabled; }
            set { _turnDetectionEnabled = value; }
        }

        /// <summary>
        /// Seeds the trail with two points: the current position and one _backBodyLength (0.75)
        /// behind along -forward. This lets the first UpdatePositionHistory call find the back
        /// point straight away.
        /// </summary>
        private void Start() {
            //
            _animControl = GetComponent<OtterAnimControl>();
            //
            _isInGenericAccelerateCycle = false;
            // Overwrites the inspector value, so the accelerate-cycle lerp runs from the min (0.3
            // by default) up to 1.
            _genericAccelerateMoveSpeedScaleMax = 1f;
            _doingTurn = false;
            //
            InitPositionHistory(true, _backBodyLength);
        }

        /// <summary>
        /// The accelerate cycle and turn detection run before base.Update, so the speed modifier
        /// and snap-rotation flags they set are the ones read this frame.
        /// </summary>
        protected override void Update() {
            //
            UpdateGenericAccelerateCycle();
            UpdateTurn180Detection();
            //
            base.Update();
            //
            UpdatePositionHistory();
            //
            if (_updateBodyBend) {
                // When bending forwards or under animation control, the front bend follows the
                // current facing instead of the target point.
                if (_bodyBendForwards || _isUnderAnimationControl) {
                    _animControl.UpdateFrontBendToTargetDirection(transform.forward, 2f);
                }
                else {
                    _animControl.UpdateFrontBendToTargetPoint(_targetPoint, 2f);
                }
            }
        }

        /// <summary>
        /// Starts a turn when the target is more than 90 degrees off forward (dot &lt; 0) and ends
        /// it only once within about 25.8 degrees (dot &gt; 0.9); the gap keeps the state from
        /// flickering. Clearing _snapRotation during the turn makes the base class drive rotation
        /// through angular velocity. Re-enabling it with _snapRotationBlend makes the base class
        /// rotate toward the snap orientation at 300 deg/s instead of jumping. If the target sits
        /// exactly at our position, the normalized direction is zero, so no turn starts and an
        /// active one does not end.
        /// </summary>
        protected void UpdateTurn180Detection() {
            if (_turnDetectionEnabled) {
                if (!_doingTurn) {
                    if (!_isStopping && !_directionLock) {
                        // if we're moving away from target point: update turning detection (DEVONLY: magic number)
                        if (Vector3.Dot(_transform.forward, (_targetPoint - _transform.position).normalized) < 0f) {
                            _doingTurn = true;
                            _snapRotation = false;
                        }
                    }
                }
                else {
                    // if we're facing towards target point: stop doing turn
                    if (Vector3.Dot(_transform.forward, (_targetPoint - _transform.position).normalized) > 0.9f) {
                        _doingTurn = false;
                        _snapRotation = true;
                        _snapRotationBlend = true;
                    }
                }
            }
        }

        protected void UpdatePositionHistory() {
            // short circuit
            if (!_recordPositionHistory) {
                return;
            }
            // dt
            float dt = Time.deltaTime;
            // find points on our body (extrapolated from our position history)
            Vector3 prevPos = _transform.position;
            // A new trail point is added only after moving more than 0.02 from the newest one. Its
            // stored direction points backwards, from the new point toward the previous one.
            Vector3 prevPosHistory = _positionHistory.First.Value;
            float distToPrevPosHistory = (prevPos - prevPosHistory).magnitude;
            if (distToPrevPosHistory > 0.02f) { // DEVONLY: magic numbers
                _positionHistory.AddFirst(prevPos);
                _directionHistory.AddFirst((prevPosHistory - prevPos).normalized);
                //
                distToPrevPosHistory = 0f;
            }
            // Walks back from the current position through the trail, summing segment lengths
            // until they reach 0.75. For example, segments of 0.5 then 0.4 give a sum of 0.9, an
            // overStep of 0.15 and t = 1 - 0.15/0.4 = 0.625. The back direction is then slerped
            // 62.5% of the way from the previous node's direction to this node's. If the trail is
            // shorter than 0.75, no back bend is sent and nothing is trimmed.
            Vector3 curSearchPos = prevPos;
            Vector3 curSearchDir = _directionHistory.First.Value;
            float totalSum = 0f; // total sum along history points
            LinkedListNode<Vector3> curSearchDirNode = _directionHistory.First;
            for (LinkedListNode<Vector3> curSearchPosNode = _positionHistory.First; curSearchPosNode != null; curSearchPosNode = curSearchPosNode.Next) {
                //
                Vector3 hpos = curSearchPosNode.Value;
                Vector3 hdir = curSearchDirNode.Value;
                float dist = (hpos - curSearchPos).magnitude;
                totalSum += dist;
                if (totalSum >= _backBodyLength) {
                    // blending point is on current segment
                    float overStep = totalSum - _backBodyLength;
                    float t = 1f - (overStep / dist);
                    Vector3 blendDir = Vector3.Slerp(curSearchDir, hdir, t);
                    if (_bodyBendForwards || _isUnderAnimationControl) {
                        _animControl.UpdateBackBendToDirection(-transform.forward, 2f);
                    }
                    else {
                        _animControl.UpdateBackBendToDirection(blendDir, 2f);
                    }
                    // remove unnecessary history points at end
                    while (curSearchPosNode != _positionHistory.Last) {
                        _positionHistory.RemoveLast();
                        _directionHistory.RemoveLast();
                    }
                    break;
                }
                curSearchPos = hpos;
                curSearchDir = hdir;
                curSearchDirNode = curSearchDirNode.Next;
            }
        }

        /// <summary>
        /// Setting the time equal to the period makes the next UpdateGenericAccelerateCycle trigger
        /// the accelerate animation at once. Until then, the speed scale stays at the min.
        /// </summary>
        public void StartGenericAccelerateCycle() {
            _isInGenericAccelerateCycle = true;
            _genericAccelerateCyclePeriod = Random.Range(_genericAccelerateCyclePeriodMin, _genericAccelerateCyclePeriodMax);
            _genericAccelerateCycleTime = _genericAccelerateCyclePeriod;
            _genericAccelerateMoveSpeedScale = _genericAccelerateMoveSpeedScaleMin;
        }

        public void EndGenericAccelerateCycle() {
            _isInGenericAccelerateCycle = false;
        }

        protected void UpdateGenericAccelerateCycle() {
            // dt
            float dt = Time.deltaTime;
            // handle generic accelerate
            if (!_isInGenericAccelerateCycle) {
                return;
            }
            // move speed normalized blend value
            float t = 0f;
            _genericAccelerateCycleTime += dt;
            // At the end of each period, the code triggers the accelerate animation and picks a
            // new random period between the min and max (2 and 5 s by default). Both branches
            // below also set t to 1, so while a cycle runs the scale becomes the max.
            if (_genericAccelerateCycleTime >= _genericAccelerateCyclePeriod) {
                // restart accelerate anim
                _animControl.TriggerAccelerate = true;
                _genericAccelerateCyclePeriod = Random.Range(_genericAccelerateCyclePeriodMin, _genericAccelerateCyclePeriodMax);
                _genericAccelerateCycleTime = 0f;
                t = 1f;
            }
            else {
                t = _animControl.AccelerateNormalizedTime;
                if (t < 0f || t > 1f) {
                    t = 1f;
                }
                else {
                    t = 1f; // DEVNOTE: hack - just set 1, since the widget now has an accelerate-towards type behaviour we want to respond as much as possible
                }
            }
            //
            _genericAccelerateMoveSpeedScale = Mathf.Lerp(_genericAccelerateMoveSpeedScaleMin, _genericAccelerateMoveSpeedScaleMax, t);
        }

        /// <summary>
        /// The base Update multiplies _moveSpeed by this value to get the target forward speed.
        /// </summary>
        protected override float GetMoveSpeedModifier() {
            return (_isInGenericAccelerateCycle ? _genericAccelerateMoveSpeedScale : 1f);
        }

        /// <summary>
        /// When avoidance is off, creature avoidance is skipped and the strafe target passes
        /// through unchanged.
        /// </summary>
        protected override Vector3 ApplyAvoidanceVelocityVsCreatures(Vector3 vel) {
            return (_avoidanceEnabled ? base.ApplyAvoidanceVelocityVsCreatures(vel) : vel);
        }

        protected override Vector3 ApplyAvoidanceVelocityVsEnvironment(Vector3 vel) {
            //
            if (!_avoidEnvironmentCollision || _moveSpeed <= 0f || !_avoidanceEnabled) {
                return vel;
            }
            //
            float moveSpeed = vel.magnitude;
            // A zero velocity has no direction to normalize, so it is returned as is.
            if (Mathf.Approximately(moveSpeed, 0f)) {
                return vel; // not moving
            }
            Vector3 velDir = vel * (1f / moveSpeed);
            RaycastHit hitInfo;
            // The ray hits only the static world layers and ignores triggers.
            int layerMask = EarthVRApp.LayerBitsStaticWorld;
            Vector3 rayOrigin = transform.position;
            float otterFwdRayDist = _approxHeight * 0.5f;
            float addRayDist = 1f; // additional amount to trace with (shorten with decreasing speed)
            // The extra reach shrinks with current speed relative to requested speed. For example,
            // a speed of 1 against a _moveSpeed of 2 adds 0.5, giving a ray of 0.65 + 0.5 = 1.15.
            addRayDist *= Mathf.Clamp01(moveSpeed / _moveSpeed);
            float rayDist = otterFwdRayDist + addRayDist;
            if (Physics.Raycast(rayOrigin, velDir, out hitInfo, rayDist, layerMask, QueryTriggerInteraction.Ignore)) {
                float normalDot = -Vector3.Dot(velDir, hitInfo.normal);
                // normalDot is positive only when moving into the surface; grazing or receding
                // hits are ignored.
                if (normalDot > 0f) {
                    // correct heading
                    float dist01 = MathUtil.Remap01(hitInfo.distance, rayDist, otterFwdRayDist - _approxRadius);
                    dist01 *= normalDot;
                    vel += hitInfo.normal * (moveSpeed * dist01);
                }
            }
            return vel;
        }
    }
}
