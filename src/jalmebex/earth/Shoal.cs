/*
 * Drifts a shoal centre around its start position with sine motion and exposes the values its
 * members orbit with. Start caches the home position and sets up the oscillator with ranges from
 * _moveRange and half-speed vertical motion. It also draws a random unit rotation axis. Update
 * advances the oscillator each frame and writes its position to the transform.
 */
using System;
using UnityEngine;

namespace jalmebex.earth
{
    public class Shoal : MonoBehaviour
    {
        public Vector3 Position
        {
            get { return transform.position; }
        }
        public float Radius
        {
            get { return _radius; }
        }
        /// <summary>
        /// The zero vector until Start assigns the random axis.
        /// </summary>
        public Vector3 RotAxis
        {
            get { return _rotAxis; }
        }

        [SerializeField]
        private float _radius = 0.5f;

        /**************** Private state ****************/

        private Vector3 _homePos;
        private Vector3 _rotAxis;
        
        /**** Movement ****/
        
        [SerializeField]
        private Vector3 _moveRange = new Vector3(2f, 0.2f , 1f);

        [SerializeField]
        private float _moveSpeed = 1f;

        private SineMovement _sine = new SineMovement();


        private void Start()
        {
            // Cache the home position
            _homePos = transform.position;

            // Set up sine movement
            _sine.Init(_homePos, _moveRange, new Vector3(_moveSpeed, _moveSpeed * 0.5f, _moveSpeed), 0f, true);

            // Pick a rotation axis
            _rotAxis = UnityEngine.Random.onUnitSphere;
        }

        private void Update()
        {
            float dt = Time.deltaTime;

            _sine.Update(dt);
            transform.position = _sine.Position;
        }
    }
}
