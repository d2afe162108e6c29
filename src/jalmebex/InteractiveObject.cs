/*
 * Base component for objects the selector beam can hit. Other code reports hover through
 * OnBeamOver and OnBeamOff. Each frame, Update turns the controller's click button into start,
 * hold and end hooks, keeps a voxel-driven auto lock in step with the beam's locked object and, if
 * enabled, latches gaze from the camera's forward direction. Subclasses react by overriding the
 * empty virtual hooks, and the ones here that override Update call base.Update first. The
 * PlayerRig singleton and its SelectorBeam must exist whenever these methods run.
 */
using UnityEngine;
using jalmebex.earth;

namespace jalmebex
{
    public class InteractiveObject : MonoBehaviour
    {
        [SerializeField]
        protected InteractiveObjectType _objectType;

        [SerializeField]
        protected bool _detectGaze;
        [SerializeField]
        protected float _gazeDetectFOVCone = 16f;

        [SerializeField]
        protected Vector3 _transformLockOffset;


        protected bool _isBeamOver;
        protected bool _isClickHeld;

        /// <summary>
        /// Set by OnBeamOver and OnBeamOff and cleared near the end of Update, so they mark a hover
        /// change only until this object's next Update finishes.
        /// </summary>
        protected bool _beamOnThisFrame;
        protected bool _beamOffThisFrame;

        protected bool _isGazeOver;
        protected float _gazeOnTime;
        protected float _gazeOffTime;
        /// <summary>
        /// Seconds the object must stay continuously inside, or outside, the gaze cone before the
        /// latched state flips.
        /// </summary>
        protected const float _gazeLatchTimer = 0.5f;
        protected float _gazeDetectDot;

        protected bool _isAutoLocked;
        /// <summary>
        /// True when the auto lock was taken because the player is inside a voxel, so leaving the
        /// voxel releases only that kind of lock.
        /// </summary>
        private bool _lockedDueToVoxel = false;
        protected bool _canInteract = true;

        public bool CanInteract
        {
            get { return _canInteract; }
            set { _canInteract = value; }
        }

        public bool IsBeamOver
        {
            get { return _isBeamOver; }
        }
        
        public bool IsClickHeld
        {
            get { return _isClickHeld; }
        }
        
        public bool IsGazeOver
        {
            get { return _isGazeOver; }
        }

        public bool IsGazeOverRaw
        {
            get
            { return _gazeOnTime > 0f; }
        }
        
        public InteractiveObjectType InteractiveObjectType
        {
            get
            { return _objectType; }
        }

        public bool IsAutoLocked
        {
            get
            { return _isAutoLocked; }
        }

        public bool IsNavHandle
        {
            get
            { return _objectType == InteractiveObjectType.NavHandle; }
        }

        public bool IsUI
        {
            get
            {
                bool isUI = false;
                if (_objectType == InteractiveObjectType.UI || _objectType == InteractiveObjectType.LassoableUI)
                {
                    isUI = true;
                }

                return isUI;
            }
        }

        void Start()
        {
            if (_detectGaze)
            {
                _isGazeOver = false;
                _gazeOnTime = 0f;
                _gazeOffTime = 0f;
                // Cosine of half the cone: 16 degrees gives cos 8°, about 0.990, and a larger dot
                // with the camera forward counts as gazed at.
                _gazeDetectDot = Mathf.Cos(_gazeDetectFOVCone * 0.5f * Mathf.Deg2Rad);
            }
            _isAutoLocked = false;
        }

        public void AutoLock()
        {
            SelectorBeam selectorBeam = PlayerRig.Instance.SelectorBeam;
            // Skips the call when the beam already holds this object, so calling this every frame
            // doesn't relock it.
            if (selectorBeam.AutoLockedObject != this)
            {
                selectorBeam.AutoLockObject(this);
                _isAutoLocked = true;
            }
        }

        public void ReleaseAutoLock()
        {
            SelectorBeam selectorBeam = PlayerRig.Instance.SelectorBeam;
            if (selectorBeam.AutoLockedObject == this)
            {
                selectorBeam.ReleaseAutoLock();
            }
            _isAutoLocked = false;
        }
        public virtual void OnBeamOver()
        {
            if (!_isBeamOver)
            {
                _isBeamOver = true;
                _beamOnThisFrame = true;
            }
        }

        public virtual void OnBeamOff()
        {
            if (_isBeamOver)
            {
                _isBeamOver = false;
                _beamOffThisFrame = true;
            }
        }

        public bool GetLockeDueToVoxel()
        {
            return _lockedDueToVoxel;
        }

        public void SetLockedDueToVoxel()
        {
            _lockedDueToVoxel = true;
        }

        protected virtual void Update()
        {
            bool isActive = ControllerDevice.Active.GetClickButton();
            bool isStartClick = ControllerDevice.Active.GetClickButtonDown();
            // A click starts only on the frame the button goes down while the beam is over this
            // object; holding the button and then sweeping onto the object starts nothing.
            if (_isBeamOver && isStartClick)
            {
                _isClickHeld = true;
                OnClickInteractionStart();
            }

            if (_isClickHeld )
            {
                // Releasing the button or setting CanInteract to false ends the click and fires
                // OnClickInteractionEnd once.
                if (!isActive || !_canInteract)
                {
                    _isClickHeld = false;
                    OnClickInteractionEnd();
                }
            }

            // Hold also fires on the start frame; auto-lock hold runs only while no click is held.
            if (_isClickHeld)
            {
                OnClickInteractionHold();
            }
            else if (_isAutoLocked)
            {
                OnAutoLockHold();
            }

            SelectorBeam selectorBeam = PlayerRig.Instance.SelectorBeam;

            // While the beam's locked object is this one and the player is inside a voxel, the
            // object auto-locks itself once and records the voxel as the reason; outside a voxel,
            // only a voxel-caused auto lock is released.
            if (selectorBeam.LockedObject == this)
            {
                if (Voxel.InsideVoxel)
                {
                    if (!_isAutoLocked)
                    {
                        SetLockedDueToVoxel();
                        AutoLock();
                    }
                }
                else if (_isAutoLocked && _lockedDueToVoxel)
                {
                    ReleaseAutoLock();
                }
            }

            // Runs for every object, not just the beam's locked one, so the voxel flag clears once
            // the player leaves even if the beam has moved on.
            CheckIfLeftVoxel();
            _beamOnThisFrame = false;
            _beamOffThisFrame = false;

            if (_detectGaze)
            {
                UpdateGazeDetection();
            }
        }

        public void CheckIfLeftVoxel()
        {
            // ReleaseAutoLock runs before the flag is cleared, and it only changes the beam if the
            // beam still holds this object.
            if (!Voxel.InsideVoxel)
            {
                if (_lockedDueToVoxel)
                {
                    ReleaseAutoLock();
                }
                _lockedDueToVoxel = false;
            }
        }
        
        protected void UpdateGazeDetection()
        {
            float deltatime = Time.deltaTime;
            Transform cameraTransform = PlayerRig.Instance.CameraTransform;
            Vector3 cameraToObjectDir = (transform.position - cameraTransform.position).normalized;
            float cameraForwardDot = Vector3.Dot(cameraToObjectDir, cameraTransform.forward);
            // Inside the cone, gaze-on time accumulates and gaze-off time resets, and the reverse
            // outside it; at 60 fps about 30 frames in a row flip the latch.
            if (cameraForwardDot > _gazeDetectDot)
            {
                _gazeOnTime += deltatime;
                _gazeOffTime = 0f;
            }
            else
            {
                _gazeOnTime = 0f;
                _gazeOffTime += deltatime;
            }

            if (_gazeOnTime >= _gazeLatchTimer && !_isGazeOver)
            {
                _isGazeOver = true;
                OnGazeInteractionStart();
            }
            else if (_gazeOffTime >= _gazeLatchTimer && _isGazeOver)
            {
                _isGazeOver = false;
                OnGazeInteractionEnd();
            }

            if (_isGazeOver)
            {
                OnGazeInteractionHold();
            }
        }

        void OnDisable()
        {
            // Drops any cursor lock or auto lock the beam holds on this object, so the beam does
            // not stay locked to a disabled object.
            SelectorBeam selectorBeam = PlayerRig.Instance.SelectorBeam;

            if (selectorBeam.CursorLockedObject == this)
            {
                selectorBeam.UnlockCursor();
            }

            if (selectorBeam.AutoLockedObject == this)
            {
                selectorBeam.ReleaseAutoLock();
                _isAutoLocked = false;
            }
        }

        public virtual Vector3 GetCursorLockOnPoint()
        {
            // The offset is added in world axes, unaffected by the object's rotation.
            return transform.position + _transformLockOffset;
        }

        public virtual void TrackLockReleased(float lockTime)
        {
            
        }

        protected virtual void OnClickInteractionStart()
        {
            
        }

        protected virtual void OnClickInteractionHold()
        {
            
        }

        protected virtual void OnClickInteractionEnd()
        {
            
        }

        protected virtual void OnAutoLockHold()
        {
            
        }

        protected virtual void OnGazeInteractionStart()
        {
            
        }

        protected virtual void OnGazeInteractionHold()
        {
            
        }

        protected virtual void OnGazeInteractionEnd()
        {
            
        }
    }
}
