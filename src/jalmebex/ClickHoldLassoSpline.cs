/*
 * Each held frame hands the assigned spline to the player rig's drag handling; the first frame
 * after release tells the rig the drag stopped.
 */
using UnityEngine;

namespace jalmebex
{
    public class ClickHoldLassoSpline : InteractiveObject
    {
        public BezierSpline spline;

        private bool _wasInteracting = false;
        private float _closeRange = 0.5f;

        protected override void Update()
        {
            base.Update();

            if (_isClickHeld)
            {
                PlayerRig.Instance.OnDragInteraction(spline);
                _wasInteracting = true;
            }
            else if (_wasInteracting)
            {
                // _wasInteracting makes the stop call fire once per release, not on every idle
                // frame.
                _wasInteracting = false;
                PlayerRig.Instance.OnDragInteractionStopped();
            }
        }
    }
}
