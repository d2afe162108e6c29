/*
 * Drives the whale animator's BendX and BendY parameters toward a target direction expressed in
 * the whale's local space, with damping. The blend rate is multiplied by a scale that
 * TickSlowBlend drops to 0 and Update ramps back to 1 over one second, which softens sudden
 * retargets. While a timeline sequence holds control, Update copies the serialized _animateBend
 * values into the animator each frame. All parameter access goes through the base class's
 * _animator, using hashes computed once.
 */
namespace jalmebex.earth
{
    using UnityEngine;

    public class WhaleAnimControl : AnimControl
    {
		protected static readonly int ParameterBendX = Animator.StringToHash("BendX");
		protected static readonly int ParameterBendY = Animator.StringToHash("BendY");
		protected static readonly int ParameterTriggerBreachSurface = Animator.StringToHash("TriggerBreachSurface");

		protected const float DefaultBendBlendRate = 2.0f;

		[SerializeField]
		protected float _animateBendX;
		[SerializeField]
		protected float _animateBendY;

		protected const float _blendRateScaleRampRate = 1.0f;
		protected bool _timelineControl = false;

		protected float _blendRateScale = 1.0f;

		// Property convenience wrappers

		public float BendX
		{
			get { return this._animator.GetFloat(ParameterBendX); }
			set { this._animator.SetFloat(ParameterBendX, value); }
		}

		public float BendY
		{
			get { return this._animator.GetFloat(ParameterBendY); }
			set { this._animator.SetFloat(ParameterBendY, value); }
		}

		public bool TriggerBreachSurface
		{
			// Write-only: true fires the breach trigger, and false does nothing.
			set
			{
				if (value)
				{
					this._animator.SetTrigger(ParameterTriggerBreachSurface);
				}
			}
		}

		public float BendAmount
		{
			// The combined bend is clamped to 1. BendX 0.6 with BendY 0.8 gives 1.0, and 0.9 with
			// 0.9 (about 1.27) also reads as 1.
			get { return Mathf.Clamp01(new Vector2(this.BendX, this.BendY).magnitude); }
		}

		// MonoBehaviour functions

		private void Update()
		{
			float dt = Time.deltaTime;

			if (this._blendRateScale < 1.0f)
			{
				// At a ramp rate of 1 per second, the scale gets from 0 back to full in one
				// second.
				this._blendRateScale = Mathf.MoveTowards(this._blendRateScale, 1.0f, _blendRateScaleRampRate * dt);
			}

			if (this._timelineControl)
			{
				this.BendX = this._animateBendX;
				this.BendY = this._animateBendY;
			}
		}

		// Member methods

		public void TickSlowBlend()
		{
			this._blendRateScale = 0.0f;
		}

		public void UpdateBendToTargetPoint(Vector3 targetPoint, float blendRate = DefaultBendBlendRate)
		{
			Vector3 targetDirectionWS = (targetPoint - transform.position).normalized;

			// Normalizing a zero vector yields zero, so a target at the whale's own position falls
			// back to facing forward; that leaves zero bend as the goal.
			if (Mathf.Approximately(targetDirectionWS.sqrMagnitude, 0.0f))
			{
				targetDirectionWS = transform.forward;
			}

			this.UpdateBendToTargetDirection(targetDirectionWS, blendRate);
		}

		public void UpdateBendToTargetDirection(Vector3 worldDir, float blendRate = DefaultBendBlendRate)
		{
			float dt = Time.deltaTime;

			// Transform the target world direction to local space
			Transform myTransform = this.transform;
			Vector3 localDir = myTransform.InverseTransformDirection(worldDir);

			// If target direction is behind the whale, flatten it and re-normalize
			if (localDir.z < 0f)
			{
				localDir.z = 0f;
				localDir = localDir.normalized;
			}

			// Adjust the blend rate to scale the normal progress.
			blendRate *= this._blendRateScale;

			// Use MoveTowardsWithDamping() instead of simple MoveTowards() for a smooth effect with less jitter
			this.BendX = MathUtil.MoveTowardsWithDamping(this.BendX, localDir.x, (blendRate * dt), 0.5f, MathUtil.DefaultMinDampingScale);
			this.BendY = MathUtil.MoveTowardsWithDamping(this.BendY, localDir.y, (blendRate * dt), 0.5f, MathUtil.DefaultMinDampingScale);
		}

		private void OnTimelineSequenceStart()
		{
			this._timelineControl = true;
		}

		private void OnTimelineSequenceFinish()
		{
			this._timelineControl = false;
		}

	}
}
