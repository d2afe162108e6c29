/*
 * Each frame the click stays held, sends this object's position and close range to the player
 * rig's drag handling.
 */
using UnityEngine;

namespace jalmebex
{
    public class ClickHoldLasso : InteractiveObject
    {
        private float _closeRange = 0.5f;

        protected override void Update()
        {
            base.Update();

            if (_isClickHeld)
            {
                PlayerRig.Instance.OnDragInteraction(transform.position, _closeRange );
            }
        }
    }
}
