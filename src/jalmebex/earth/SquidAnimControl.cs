/*
 * Drives the squid's Animator and the tentacle shader floats on its skinned mesh material. Bend
 * methods turn target points or directions into eased FrontBend/BackBend parameters, and the
 * Reverse parameter overrides them. Tentacle properties are given targets by
 * SetTentacleAnimProperties and its presets. Update then moves them toward those targets and
 * writes them to the material. TickSlowBlend and Update share _blendRateScale to briefly slow
 * bends.
 */
using UnityEngine;

namespace jalmebex.earth
{
    public class SquidAnimControl : AnimControl
    {
        protected const float DefaultBendBlendRate = 2.0f;

        protected static readonly int ParameterFrontBendX = Animator.StringToHash("FrontBendX");
        protected static readonly int ParameterFrontBendY = Animator.StringToHash("FrontBendY");
        protected static readonly int ParameterBackBendX = Animator.StringToHash("BackBendX");
        protected static readonly int ParameterBackBendY = Animator.StringToHash("BackBendY");
        protected static readonly int ParameterTriggerAttack = Animator.StringToHash("TriggerAttack");
        protected static readonly int ParameterAttackGreet = Animator.StringToHash("AttackGreet");
        protected static readonly int ParameterIdleSpread = Animator.StringToHash("IdleSpread");
        protected static readonly int ParameterAccelerateCurve = Animator.StringToHash("AccelerateCurve");
        protected static readonly int ParameterTriggerAccelerate = Animator.StringToHash("TriggerAccelerate");
        protected static readonly int ParameterReverse = Animator.StringToHash("Reverse");
        
        protected const string StateSwim = "Swim";
        protected const string StateAccelerate = "Accelerate";
        protected const string StateAttack = "Attack";
        protected const string StateAttackGreet = "AttackGreet";

        /// <summary>
        /// The first SkinnedMeshRenderer in the children; its material receives the tentacle
        /// floats.
        /// </summary>
        protected Renderer _renderer;

        /// <summary>
        /// TickSlowBlend zeroes this multiplier and Update raises it back to 1 at 1 per second.
        /// </summary>
        protected float _blendRateScale = 1.0f;
        protected const float _blendRateScaleRampRate = 1.0f;

        #region HeadTentacleParameterToggle

        /// <summary>
        /// Tracks one shader float. _value mirrors what was last written, because the material is
        /// written only while blending. _defaultValue is captured in Awake.
        /// </summary>
        public class TentacleAnimProperty
        {
            public string _name;
            public float _value;
            public float _defaultValue;
            public bool _isBlending;
            public float _targetValue;
            public float _blendRate;

            public TentacleAnimProperty(string name)
            {
                _name = name;
            }
        }

        /// <summary>
        /// There are always two entries: index 0 is "_Strength" and index 1 is "_Speed".
        /// SetTentacleAnimProperties depends on this order.
        /// </summary>
        protected TentacleAnimProperty[] _tentacleAnimProperties;
        /// <summary>
        /// Multiplying by the remaining distance makes every change take 0.5 s, whatever its size.
        /// </summary>
        protected const float _tentacleAnimPropertyBlendRate = 2.0f;

        #endregion

        #region PublicInterface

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

        public bool TriggerAttack
        {
            set { if (value) _animator.SetTrigger(ParameterTriggerAttack); }
        }

        public bool AttackGreet
        {
            get { return _animator.GetBool(ParameterAttackGreet); }
            set { _animator.SetBool(ParameterAttackGreet, value); }
        }

        public bool IdleSpread
        {
            get { return _animator.GetBool(ParameterIdleSpread); }
            set { _animator.SetBool(ParameterIdleSpread, value); }
        }

        public float AccelerateCurve
        {
            get { return _animator.GetFloat(ParameterAccelerateCurve); }
            set { _animator.SetFloat(ParameterAccelerateCurve, value); }
        }

        public bool TriggerAccelerate
        {
            set { if (value) _animator.SetTrigger(ParameterTriggerAccelerate); }
        }

        public bool Reverse
        {
            get { return _animator.GetBool(ParameterReverse); }
            set { _animator.SetBool(ParameterReverse, value); }
        }
        
        public bool IsPlayingSwim
        {
            get { return IsStatePlaying(StateSwim); }
        }

        public bool IsPlayingAttack
        {
            get { return IsStatePlaying(StateAttack); }
        }

        public float AccelerateNormalizedTime
        {
            get { return GetStateNormalizedTime(StateAccelerate); }
        }

        public float AttackNormalizedTime
        {
            get { return GetStateNormalizedTime(StateAttack); }
        }

        public float AttackGreetingNormalizedTime
        {
            get { return GetStateNormalizedTime(StateAttackGreet); }
        }

        #endregion

        #region Methods
        
        protected override void Awake()
        {
            base.Awake();

            _renderer = GetComponentInChildren<SkinnedMeshRenderer>();

            _tentacleAnimProperties = new TentacleAnimProperty[2];
            _tentacleAnimProperties[0] = new TentacleAnimProperty("_Strength");
            _tentacleAnimProperties[1] = new TentacleAnimProperty("_Speed");
            // _Speed is set before the defaults are read, so its default becomes 0.6, while
            // _Strength keeps whatever the material holds.
            _renderer.material.SetFloat("_Speed", 0.6f);

            {
                foreach (TentacleAnimProperty tap in _tentacleAnimProperties)
                {
                    // Seeding _value from the material means the first blend starts from the
                    // material's actual state.
                    tap._value = tap._defaultValue = _renderer.material.GetFloat(tap._name);
                }
            }
        }

        private void Update()
        {
            float deltaTime = Time.deltaTime;

            if (_blendRateScale < 1.0f)
                _blendRateScale = Mathf.MoveTowards(_blendRateScale, 1.0f, _blendRateScaleRampRate * deltaTime);

            // Only properties that are blending are written. The frame that reaches the target
            // still writes the final value before the flag clears.
            foreach (TentacleAnimProperty tap in _tentacleAnimProperties)
            {
                if (tap._isBlending)
                {
                    tap._value = Mathf.MoveTowards(tap._value, tap._targetValue, tap._blendRate * deltaTime);
                    if (Mathf.Approximately(tap._value, tap._targetValue))
                        tap._isBlending = false;

                    _renderer.material.SetFloat(tap._name, tap._value);
                }
            }
        }

        /// <summary>
        /// After this call, bends barely move and then regain full speed over one second.
        /// </summary>
        public void TickSlowBlend()
        {
            _blendRateScale = 0.0f;
        }

        public void UpdateFrontBendToTargetPoint(Vector3 targetPoint, float blendRate = DefaultBendBlendRate)
        {
            Vector3 worldDir = (targetPoint - transform.position).normalized;

            if (Mathf.Approximately(worldDir.sqrMagnitude, 0.0f))
                worldDir = transform.forward;

            UpdateFrontBendToTargetDirection(worldDir, blendRate);
        }

        public void UpdateFrontBendToTargetDirection(Vector3 worldDir, float blendRate = DefaultBendBlendRate)
        {
            // In Reverse the direction becomes forward, which is local (0, 0, 1) with zero x and
            // y, so the front straightens whatever direction was passed.
            if (Reverse)
                worldDir = transform.forward;

            float deltaTime = Time.deltaTime;
            Transform t = transform;

            Vector3 localDir = t.InverseTransformDirection(worldDir);
            // A direction behind is flattened and scaled up; for example local (0.6, 0, -0.8)
            // becomes 1.8 in x before halving.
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
            // The front rate is also halved, giving 1 per second at the default.
            blendRate *= 0.5f;

            FrontBendX = MathUtil.MoveTowardsWithDamping(FrontBendX, localDir.x, blendRate * deltaTime, 0.5f, 0.5f * 0.25f);
            FrontBendY = MathUtil.MoveTowardsWithDamping(FrontBendY, localDir.y, blendRate * deltaTime, 0.5f, 0.5f * 0.25f);
        }

        /// <summary>
        /// If the point is at the squid's own position, the fallback is -forward, which gives zero
        /// back bend.
        /// </summary>
        public void UpdateBackBendToPosition(Vector3 backPosition, float blendRate = DefaultBendBlendRate, bool allowInReverse = false)
        {
            Vector3 worldDir = (backPosition - transform.position).normalized;

            if (Mathf.Approximately(worldDir.sqrMagnitude, 0.0f))
                worldDir = -transform.forward;

            UpdateBackBendToDirection(worldDir, blendRate, allowInReverse);
        }

        public void UpdateBackBendToDirection(Vector3 worldDir, float blendRate = DefaultBendBlendRate, bool allowInReverse = false)
        {
            // In Reverse without allowInReverse, -forward becomes local (0, 0, 1) after the
            // negation below, so the back straightens.
            if (Reverse && !allowInReverse)
                worldDir = -transform.forward;

            float deltaTime = Time.deltaTime;
            Transform t = transform;

            Vector3 localDir = t.InverseTransformDirection(worldDir);
            // Negating z makes directions behind the squid count as ahead for the back.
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
            // In Reverse with allowInReverse, the halving is skipped and x and y go through
            // MathUtil.Clamp11. A sideways direction then targets 1 instead of 0.5.
            if (Reverse && allowInReverse)
            {
                // Allow to hinge more
                localDir.x = MathUtil.Clamp11(localDir.x);
                localDir.y = MathUtil.Clamp11(localDir.y);
            }
            else
            {
                localDir *= 0.5f;
            }

            blendRate *= _blendRateScale;
            blendRate *= 0.5f;

            BackBendX = MathUtil.MoveTowardsWithDamping(BackBendX, localDir.x, blendRate * deltaTime, 0.5f, 0.5f * 0.25f);
            BackBendY = MathUtil.MoveTowardsWithDamping(BackBendY, localDir.y, blendRate * deltaTime, 0.5f, 0.5f * 0.25f);
        }

        /// <summary>
        /// It acts only on a change, so calling it every frame does not restart the tentacle
        /// blends.
        /// </summary>
        public void UpdateIdleToggle(bool idle)
        {
            if (IdleSpread != idle)
            {
                IdleSpread = idle;
                if (idle)
                    SetTentacleAnimIdleSpread();
                else
                    SetTentacleAnimDefault();
            }
        }

        /// <summary>
        /// Each blend rate comes from the current distance, so both properties finish together.
        /// Example: strength 2 → 6 blends at 8 per second for 0.5 s.
        /// </summary>
        public void SetTentacleAnimProperties(float strength, float speed)
        {
            for (int i = 0; i < 2; ++i)
            {
                TentacleAnimProperty tap = _tentacleAnimProperties[i];
                tap._targetValue = (i == 0) ? strength : speed;

                // A property already at its target stops blending and is not rewritten.
                if (Mathf.Approximately(tap._value, tap._targetValue))
                {
                    tap._isBlending = false;
                }
                else
                {
                    tap._blendRate = Mathf.Abs(tap._value - tap._targetValue) * _tentacleAnimPropertyBlendRate;
                    tap._isBlending = true;
                }
            }
        }

        public void SetTentacleAnimDefault()
        {
            SetTentacleAnimProperties(_tentacleAnimProperties[0]._defaultValue, _tentacleAnimProperties[1]._defaultValue);
        }

        /// <summary>
        /// Hunting uses the same targets as idle spread: strength 6, speed 0.6.
        /// </summary>
        public void SetTentacleAnimHunting()
        {
            SetTentacleAnimProperties(6.0f, 0.6f);
        }

        public void SetTentacleAnimIdleSpread()
        {
            SetTentacleAnimProperties(6.0f, 0.6f);
        }

        public void RandomizeNormalizedTime()
        {
            int layer = 0;
            // During a transition the next state is used, so the jump lands in the state being
            // entered. Play ends the transition.
            AnimatorStateInfo curState = _animator.IsInTransition(layer) ? _animator.GetNextAnimatorStateInfo(layer) : _animator.GetCurrentAnimatorStateInfo(layer);
            // Random.value, in 0..1, is used as the normalized time, so the state restarts at a
            // random point in its cycle.
            _animator.Play(curState.fullPathHash, layer, UnityEngine.Random.value);
        }

        #endregion
    }
}
