/*
 * Makes a child transform bob with the wave surface while this object sits near the global water
 * level. A blend weight rises at 1 per second near the surface and falls at 0.5 per second away
 * from it. Each frame, Update first zeroes the child's local position, then LateUpdate adds the
 * blended, smoothed wave height plus Offset. Because of that order, the offset never builds up
 * across frames.
 */
using UnityEngine;

namespace jalmebex.earth {
	public class WaterHeightAffector : MonoBehaviour {
		[SerializeField]
		private Transform _affectedChild;

		private const float _atSurfaceToleranceBelow = 0.1f;
		private const float _atSurfaceToleranceAbove = 0.25f;
		private const float _blendInRate = 1.0f;
		private const float _blendOutRate = 0.5f;

		[SerializeField]
		private float _smoothBlendRate = _blendInRate;

		private float _blend = 0f;
		private bool _isBlendingOut = false;
		private float _oldLocalHeight = 0f;
		private float _smoothedHeightVal = 0f;
		
		public Vector3 Offset;
		private bool _isLocked;
		public bool IsLocked
		{
			get
			{
				return _isLocked;
			}
			set
			{
				_isLocked = value;
			}
		}

		// Use this for initialization
		void Start () {
			if(IsAtSurface()) {
				_blend = 1.0f;
				UpdateWaterHeightForCurrentBlend();
			} else {
				_blend = 0.0f;
			}
			_isBlendingOut = false;
			_oldLocalHeight = 0.0f;
			_isLocked = false;
		}

		private bool IsAtSurface() {
	
			float waterHeight = WaterSurfaceManager.GlobalWaterHeight;
			float heightAboveWater = this.transform.position.y - waterHeight;
			// The at-surface band is from 0.1 below to 0.25 above the water height. At y = 0.3 the
			// object is out, at y = −0.05 it is in. A locked affector never counts as at the
			// surface.
			return !_isLocked && heightAboveWater >= -_atSurfaceToleranceBelow && heightAboveWater <= _atSurfaceToleranceAbove;
		}

		private void UpdateWaterHeightForCurrentBlend() {

			if (!IsAtSurface()) {
				_isBlendingOut = true;
			}

			// Once blending out, the last sampled wave height is frozen, so the child eases down
			// from that height instead of following the moving waves.
			float localHeight = _isBlendingOut ? _oldLocalHeight : (WaterSurfaceManager.Instance.WaterHeight(transform.position) - transform.position.y);
			_oldLocalHeight = localHeight;

			localHeight *= _blend;
			Vector3 newPos = _affectedChild.position;

			// The lerp factor is clamped to [0,1]. With a rate of 1 and a 0.016 s frame, the
			// smoothed value moves 1.6% of the way toward its target.
			_smoothedHeightVal = Mathf.Lerp(_smoothedHeightVal, localHeight, Mathf.Clamp01(_smoothBlendRate * Time.deltaTime));

			newPos.y += _smoothedHeightVal;
			_affectedChild.position = newPos + Offset;
		}

		// Update is called once per frame
		void LateUpdate () {
			float deltaT = Time.deltaTime;
			bool wasBlending = _blend > 0.0f;
			//Are we out of water?
			if (!wasBlending) {
				// Blend reached zero on an earlier frame, so the blend-out latch is cleared and
				// the surface can blend in again.
				_isBlendingOut = false;
			}
			//Increase/decrease blend value to get smoother transition when shifting between surface and not
			if (IsAtSurface() && !_isBlendingOut) {
				// A full blend-in from 0 to 1 takes one second, and a blend-out takes two.
				_blend = Mathf.Min(_blend + _blendInRate * deltaT, 1.0f);
			} else {
				_blend = Mathf.Max(_blend - _blendOutRate * deltaT, 0.0f);
			}

			// wasBlending lets one more update run on the frame the blend drops to zero.
			if(_blend > 0.0f || wasBlending) {
				UpdateWaterHeightForCurrentBlend();
			}
		}

		void Update() {
			// this stops the position of object from getting messed up : overriding of the values by multiple Hover flock scripts
			_affectedChild.localPosition = Vector3.zero;
		}
	}
}
