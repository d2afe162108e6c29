/*
 * Moves this object each frame to follow the main camera on the chosen axes only; unchecked axes
 * keep the values from its starting position.
 */
using UnityEngine;

namespace jalmebex.earth
{
    public class TrackCamera : MonoBehaviour
    {
        private Transform _cam;

        public bool trackX;
        public bool trackY;
        public bool trackZ;

        private Vector3 _trackPos;
        private Transform _myTransform;

        // Use this for initialization
        void Start()
        {
            _cam = UnityEngine.Camera.main.transform;
            _trackPos = transform.position;
            _myTransform = transform;
        }

        // Update is called once per frame
        void Update()
        {
            if (trackX)
            {
                _trackPos.x = _cam.position.x;
            }

            if (trackY)
            {
                _trackPos.y = _cam.position.y;
            }

            if (trackZ)
            {
                _trackPos.z = _cam.position.z;
            }

            // Example: with only trackY set, x and z stay at their start values while y copies the
            // camera's height every frame.
            _myTransform.position = _trackPos;
           
        }
    }
}
