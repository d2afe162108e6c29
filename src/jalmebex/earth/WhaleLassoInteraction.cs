/*
 * Reuses the base lasso interaction unchanged except for the lock-release tracking hook, which
 * does nothing here.
 */
using UnityEngine;

namespace jalmebex.earth
{
    public class WhaleLassoInteraction : LassoInteraction
    {
        private const string _trackingLabel = "Whale";

        public override void TrackLockReleased(float lockTime)
        {
        }
    }
}
