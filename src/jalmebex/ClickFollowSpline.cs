/*
 * When a click starts on this object, the player rig follows the assigned spline.
 */
using UnityEngine;

namespace jalmebex
{
    public class ClickFollowSpline : InteractiveObject
    {
        public BezierSpline spline;

        protected override void OnClickInteractionStart()
        {
            PlayerRig.Instance.FollowSpline(spline);
        }
    }
}
