using UnityEngine;

namespace jalmebex.earth
{
    /// <summary>
    /// Moves a pivot from its start pose toward a point in front of the camera. It pushes the pivot
    /// away when the camera comes too close.
    /// </summary>
    public class GariCameraTracker : MonoBehaviour
    {
        [SerializeField] private Transform _pivot;
        [SerializeField] private float _cameraDistance = 0.5f;
        [SerializeField] private float _clampDistance = 2.0f;
        [SerializeField] private float _repelDistance = 0.3f;
        [SerializeField, Range(0.0f, 1.0f)] private float _positionBlend;
        [SerializeField, Range(0.0f, 1.0f)] private float _rotationBlend;
        [SerializeField] private bool _positionLock;
        [SerializeField] private bool _rotationLock;
        
        private Vector3 _pivotStartPosition;
        private Quaternion _pivotStartRotation;
        private Vector3 _lockedTargetPosition;
        private Quaternion _lockedTargetRotation;
        private Vector3 _repelOffset;
        private float _repelStopCooldown;
        
        void Awake()
        {
            _pivotStartPosition = _pivot.position;
            _pivotStartRotation = _pivot.rotation;
            _repelOffset = Vector3.zero;
            _repelStopCooldown = 0.0f;
        }
        
        void Update()
        {
            float dt = Time.deltaTime;
            Transform cameraTransform = PlayerRig.Instance.CameraTransform;
            
            // Make bead float in front of camera.
            Vector3 p = cameraTransform.position;
            Vector3 focusP = p + (cameraTransform.forward * _cameraDistance);
            // The target never leaves a sphere of _clampDistance around the pivot's start
            // position.
            focusP = MathUtil.ClampPointDistanceFromOtherPoint(focusP, _pivotStartPosition,
                _clampDistance);
            // A lock freezes the last target computed while unlocked.
            if(_positionLock)
                focusP = _lockedTargetPosition;
            else
                _lockedTargetPosition = focusP;
            
            Quaternion r = Quaternion.LookRotation(cameraTransform.forward, Vector3.up);
            if(_rotationLock)
                r = _lockedTargetRotation;
            else
                _lockedTargetRotation = r;
            
            // Blend 0 keeps the start pose and 1 follows the target fully. The pivot is reset from
            // these every frame, so only _repelOffset accumulates.
            _pivot.position = Vector3.Lerp(_pivotStartPosition, focusP, _positionBlend);
            _pivot.rotation = Quaternion.Slerp(_pivotStartRotation, r, _rotationBlend);

            // Apply a repel effect that will give slight space to the camera.
            // Gets a small positional bump out the of the plane of the camera.
            _pivot.position += _repelOffset;
            
            // Reduce repel the more the bead is away from the camera.
            // Increase repel when camera is within a certain distance.
            Vector3 cameraP = p;
            Vector3 beadP = base.transform.position;
            // Measured from this object, which need not be the pivot.
            float distance = (cameraP - beadP).magnitude;
            const float repelReturnRate = 1.0f;
            if(distance < _repelDistance)
            {
                // Repelling...
                Vector3 repelDir = (beadP - cameraP).normalized;
                // The overlap is added each frame and applies from the next frame. At 0.1 away
                // with a 0.3 repel distance, 0.2 is added.
                _repelOffset += repelDir * (_repelDistance - distance);
                // After the camera leaves, the offset holds for half a second, then eases back at
                // 1 unit per second.
                _repelStopCooldown = 0.5f;
            }
            else if(_repelStopCooldown > 0.0f)
            {
                // Allow repel distance to harden.
                _repelStopCooldown = Mathf.Max(_repelStopCooldown - dt, 0.0f);
            }
            else
            {
                // Move towards no repel.
                _repelOffset = Vector3.MoveTowards(_repelOffset, Vector3.zero,
                    repelReturnRate * dt);
            }
        }
    }
}
