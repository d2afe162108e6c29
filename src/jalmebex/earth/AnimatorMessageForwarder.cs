/*
 * Placed on the Animator's object, it passes the root-motion callback straight to the given
 * AnimControl. Animation events are re-sent by SendMessage to that control's object, where a
 * missing receiver is ignored.
 */
using UnityEngine;

namespace jalmebex.earth
{
	public class AnimatorMessageForwarder : MonoBehaviour
	{
		private AnimControl _animControl;

		public void Init(AnimControl animControl)
		{
			_animControl = animControl;
		}

		private void OnAnimatorMove()
		{
			_animControl.OnAnimatorMove();
		}

		private void AnimEventPickUp()
		{
			_animControl.gameObject.SendMessage("AnimEventPickUp", SendMessageOptions.DontRequireReceiver);
		}

		private void AnimEventSFX(string sfx)
		{
			_animControl.gameObject.SendMessage("AnimEventSFX", sfx, SendMessageOptions.DontRequireReceiver);
		}

		private void AnimEventLookAtPlayer()
		{
			_animControl.gameObject.SendMessage("AnimEventLookAtPlayer", SendMessageOptions.DontRequireReceiver);
		}
	}
}
