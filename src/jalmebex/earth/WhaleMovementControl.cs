/*
 * Whale movement: after the base update each frame, it bends the body toward the target point. It
 * bends along its current forward instead when bending forwards, under animation control, stopped,
 * or within 0.5 of the target.
 */
using UnityEngine;

namespace jalmebex.earth
{
	public class WhaleMovementControl : MovementControl
	{
		protected WhaleAnimControl _animControl;
		protected bool _bodyBendForwards;

		protected bool _updateBodyBend = true;

		public bool UpdateBodyBend { get { return _updateBodyBend; } set { _updateBodyBend = value; } }
		public bool BodyBendForwards { get { return _bodyBendForwards; } set { _bodyBendForwards = value; } }

		void Start()
		{
			_animControl = GetComponent<WhaleAnimControl>();
		}

		protected override void Update()
		{
			base.Update();
			
			bool isClose = MathUtil.IsPositionClose(transform.position, _targetPoint, 0.5f);

			if (_updateBodyBend)
			{
				if (_bodyBendForwards || _isUnderAnimationControl || isClose || _isStopped)
				{
					_animControl.UpdateBendToTargetDirection(transform.forward, 2.0f);
				}
				else
				{
					_animControl.UpdateBendToTargetPoint(_targetPoint, 2.0f);
				}
			}
		}
	}
}
