using UnityEngine;

namespace jalmebex.earth
{
    /// <summary>
    /// Freezes the player's own movement for the whole lasso, unlocking it only once the squid's
    /// motion shows the player is out of its path.
    /// </summary>
    public class SquidLassoInteraction : LassoInteraction
    {
        private SquidMovementControl _movementControl;
        private const string _trackingLabel = "Squid";

        protected override void Awake()
        {
            // Fetched before base.Awake in case the base setup or a subclass reads it.
            _movementControl = GetComponent<SquidMovementControl>();
            base.Awake();
        }

        protected override void OnClickInteractionStart()
        {
            // Set before the base start so the lock is already in place on the first drag update.
            PlayerRig.Instance.LockedMovement = true;

            base.OnClickInteractionStart();
        }

        protected override void UpdateDragToTarget()
        {
            PlayerRig playerRig = PlayerRig.Instance;
            // Once unlocked, the lock stays off for the rest of this lasso; only a new click sets
            // it again.
            if (playerRig.LockedMovement)
            {
                // If the player is behind the squid and in its "drawing path" then allow the player to move
                float safetyRadius = 2f;
                float playerDistanceSqr = (transform.position - playerRig.transform.position).sqrMagnitude;
                // Squared distances avoid a square root. With a radius of 2, the player must be
                // more than 2 units away (more than 4 squared).
                if (playerDistanceSqr > safetyRadius * safetyRadius)
                {
                    // The player is behind the squid, check if the squid is going away from the player
                    Vector3 squidVelocity = _movementControl.Velocity;
                    if (squidVelocity.z > 0)
                    {
                        // Squid going away from the player, is it also going to the right?
                        if (Mathf.Abs(squidVelocity.normalized.x) < 0.7f)
                        {
                            // Squid going right, is it still drawing?
                            if (transform.forward.z > 0f)
                            {
                                // Squid not drawing allow the player to move
                                playerRig.LockedMovement = false;
                            }
                        }
                    }
                }
            }

            base.UpdateDragToTarget();
        }

        protected override void OnClickInteractionEnd()
        {
            // Cleared on every release, including when the squid never released the lock itself.
            PlayerRig.Instance.LockedMovement = false;

            base.OnClickInteractionEnd();
        }

        public override void TrackLockReleased(float lockTime)
        {
            Tracking.TrackCreatureLassoed(_trackingLabel, lockTime);
        }
    }
}
