/*
 * Computes a target point orbiting the shoal without moving the object itself. Each member keeps a
 * random offset inside the unit sphere, scaled by the shoal radius. That offset spins about the
 * shoal's shared axis at a quarter turn per second from a random starting phase. When the member
 * is locked to the beam, the orbit centre becomes a point on the player's selector beam instead of
 * the shoal.
 */
using System;
using UnityEngine;

namespace jalmebex.earth
{
    public class ShoalMember : MonoBehaviour
    {
        public bool LockedToBeam
        {
            get { return _lockedToBeam; }
            set { _lockedToBeam = value; }
        }

        private Shoal _shoal;

        /**** Movement ****/
        private float _rotPhase;
        private float _rotRate; // radians per second
        private Vector3 _shoalPos;
        private Vector3 _offset;

        /**** Player selection ****/

        private bool _lockedToBeam;

        /// <summary>
        /// Must be called before Start, because Start and Update dereference _shoal; Spawner calls
        /// it right after AddComponent.
        /// </summary>
        public void SetShoal(Shoal shoal)
        {
            _shoal = shoal;
        }

        private void Start()
        {
            // Set up my orbit parameters
            _rotPhase = UnityEngine.Random.value * Mathf.PI * 2f;
            _shoalPos = _shoal.Position;
            _rotRate = (float)(Math.PI / 2);
            _offset = UnityEngine.Random.insideUnitSphere;

            _lockedToBeam = false;
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            
            /**** Move around the shoal ****/

            // Set position within shoal
            _rotPhase = Mathf.Repeat(_rotPhase + _rotRate * dt, Mathf.PI * 2f);

            Vector3 axis = _shoal.RotAxis;
            // Mathf.Repeat keeps the phase within [0, 2π). For example, 6.2 plus π/2 × 0.1 ≈ 6.357
            // wraps to about 0.074.
            Quaternion spinQuat = Quaternion.AngleAxis(_rotPhase * Mathf.Rad2Deg, axis);

            // Get shoal pos
            Vector3 targetPos = _shoal.Position;
            if (_lockedToBeam)
                targetPos = PlayerRig.Instance.SelectorBeam.PointOnBeam(2f);

            // The result is only stored here and read through GetShoalPosition.
            _shoalPos = targetPos + spinQuat * _offset * _shoal.Radius;
        }

        public Vector3 GetShoalPosition()
        {
            return _shoalPos;
        }
    }
}
