/*
 * Exposes the urchin's Moving, Eating and StopMotionEffect animator bools and a check for the Walk
 * state. It also measures a walking speed from root motion every time the animator moves.
 */
using UnityEngine;

namespace jalmebex.earth
{
    public class UrchinAnimControl : AnimControl
    {
        protected static readonly int ParameterMoving = Animator.StringToHash("Moving");
        protected static readonly int ParameterEating = Animator.StringToHash("Eating");
        protected static readonly int ParameterStopMotionEffect = Animator.StringToHash("StopMotionEffect");

        protected const string StateWalk = "Walk";

        // Properties
        public bool Moving
        {
            get { return _animator.GetBool(ParameterMoving); }
            set { _animator.SetBool(ParameterMoving, value); }
        }

        public bool Eating
        {
            get { return _animator.GetBool(ParameterEating); }
            set { _animator.SetBool(ParameterEating, value); }
        }

        public bool StopMotionEffect
        {
            get { return _animator.GetBool(ParameterStopMotionEffect); }
            set { _animator.SetBool(ParameterStopMotionEffect, value); }
        }
        
        public bool IsPlayingWalk
        {
            get { return IsStatePlaying(StateWalk); }
        }

        public float SpeedFromRootMotion
        {
            get { return _speedFromRootMotion; }
        }

        // Component References
        protected UrchinMovementControl _movementControl;

        // Variables
        protected float _speedFromRootMotion;
        /// <summary>
        /// Scales the speed measured from root motion.
        /// </summary>
        [SerializeField] private float _walkSpeedScale = 1.0f;

        protected override void Awake()
        {
            base.Awake();

            _movementControl = GetComponent<UrchinMovementControl>();
            
            _speedFromRootMotion = 0.0f;
        }

        /// <summary>
        /// Because this method is overridden, Unity does not apply root motion to the transform;
        /// only the speed is kept. Example: a deltaPosition of 0.02 over 0.02 s gives 1 unit per
        /// second, times _walkSpeedScale.
        /// </summary>
        public override void OnAnimatorMove()
        {
            // A zero deltaTime, as while paused, gives no speed rather than an infinite or NaN one.
            Vector3 vel = Time.deltaTime > 0f ? _animator.deltaPosition / Time.deltaTime : Vector3.zero;
            _speedFromRootMotion = vel.magnitude * _walkSpeedScale;
        }

        private void LateUpate()
        {
        }
    }
}
