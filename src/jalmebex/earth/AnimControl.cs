/*
 * Finds the Animator to drive: the override if one is set, otherwise the first one in the
 * children. When enabled, it attaches a forwarder to that Animator's object so root motion and
 * animation events reach this component, and Init must run before those callbacks. The starting
 * culling mode is remembered so it can be forced to AlwaysAnimate and restored later.
 */
using UnityEngine;

namespace jalmebex.earth
{
	public class AnimControl : MonoBehaviour
	{
		[SerializeField]
		protected bool _receiveAnimatorMessages;

		[SerializeField]
		protected Animator _overrideAnimator;

		protected Animator _animator;

		protected AnimatorCullingMode _initCullingMode;

		protected virtual void Awake()
		{
			_animator = _overrideAnimator != null ? _overrideAnimator : GetComponentInChildren<Animator>();
			if (_receiveAnimatorMessages)
			{
				AnimatorMessageForwarder animatorMessageForwarder = _animator.gameObject.AddComponent<AnimatorMessageForwarder>();
				animatorMessageForwarder.Init(this);
			}
			_initCullingMode = _animator.cullingMode;
		}

		/// <summary>
		/// Checks layer 0 only: the current state, and, if allowed, the destination of a transition
		/// in progress.
		/// </summary>
		protected bool IsStatePlaying(string stateName, bool includeTransition = true)
		{
			int layerIndex = 0;
			if (_animator.GetCurrentAnimatorStateInfo(layerIndex).IsName(stateName))
			{
				return true;
			}
			if (includeTransition && _animator.IsInTransition(layerIndex))
			{
				return _animator.GetNextAnimatorStateInfo(layerIndex).IsName(stateName);
			}
			return false;
		}

		/// <summary>
		/// Returns -1 when the state is neither current nor the transition's destination on layer
		/// 0. For looping states, Unity's normalizedTime can exceed 1, with the whole part counting
		/// loops.
		/// </summary>
		protected float GetStateNormalizedTime(string stateName)
		{
			int layerIndex = 0;
			AnimatorStateInfo animatorStateInfo = _animator.GetCurrentAnimatorStateInfo(layerIndex);
			if (animatorStateInfo.IsName(stateName))
			{
				return animatorStateInfo.normalizedTime;
			}
			if (_animator.IsInTransition(layerIndex))
			{
				animatorStateInfo = _animator.GetNextAnimatorStateInfo(layerIndex);
				if (animatorStateInfo.IsName(stateName))
				{
					return animatorStateInfo.normalizedTime;
				}
			}
			return -1f;
		}

		public void TempDisableCulling()
		{
			_animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
		}

		public void RestoreCulling()
		{
			_animator.cullingMode = _initCullingMode;
		}

		/// <summary>
		/// An empty hook for subclasses. The forwarder calls it when the Animator reports root
		/// motion.
		/// </summary>
		public virtual void OnAnimatorMove()
		{
		}
	}
}
