/*
 * Lets the player lasso this object with the selector beam and be dragged toward it. A click locks
 * the beam cursor to the object and can broadcast a lock-on event. Only after the hold outlasts a
 * delay do hold frames run tracking, looping lasso audio, one FSM event per click, first-lasso
 * voice-over and music, and the drag through PlayerRig. Releasing early sends an FSM fail event,
 * and every release resets the delay and unlocks the cursor.
 */
using UnityEngine;
using jalmebex;

namespace jalmebex.earth
{
    public class LassoInteraction : InteractiveObject
    {
        /// <summary>
        /// The drag counts as arrived within this distance. Awake copies the serialized value to
        /// _defaultCloseRange, and each drag update restores it from there.
        /// </summary>
        [SerializeField]
        protected float _closeRange = 1f;
        private float _defaultCloseRange;
        [SerializeField]
        protected Transform _cursorAttachPoint = null;
        [SerializeField]
        protected Transform _dragPoint = null;
        [SerializeField]
        protected string _eventLockedOn;
        [SerializeField]
        protected string _eventTargetReached;
        [SerializeField]
        protected string _fsmEvent;
        [SerializeField]
        protected string _fsmFailEvent;
        [SerializeField]
        private PlayMakerFSM _fsm;
        [SerializeField]
        protected AudioClip _audioWhileLassoing;
        [SerializeField]
        protected AudioClip _audioOnFirstLasso; // music
        [SerializeField]
        protected AudioClip _VOOnFirstLasso;
        private bool _playedAudioOnFirstLasso;
        private bool _playedPlayMakerOnLasso;
        [SerializeField]
        protected bool _spatialInteractionAudio;
        [SerializeField]
        protected AudioClip _clickAudio;
        [SerializeField]
        protected AudioClip _rollOverAudio;
        [SerializeField]
        protected AudioClip _rollOutAudio;
        [SerializeField]
        protected float _playerSpeed = 1f;
        [SerializeField]
        protected bool _overridePlayerSpeed;
        [SerializeField]
        protected bool _fixApproachDirection;
        [SerializeField]
        protected bool _preventFollow;
        [SerializeField]
        protected bool _fastEase;
        /// <summary>
        /// Seconds a click must be held before lasso effects and dragging begin. _lassoDelay counts
        /// down from this value during a hold and is reset to it on release.
        /// </summary>
        [SerializeField]
        protected float _defaultLassoDelay = 0.5f;
        protected float _lassoDelay;

        private bool _triggeredLassoStart;
        private bool _sentEventLockedOn;
        private bool _sentEventTargetReached;
        private bool _isDragPointDetached;
        private Transform _dragPointOriginalParent;
        private Vector3 _dragPointOriginalLocalPosition;
        private bool _hasSentTrackingEvent;

        public bool DontDrag;

        private bool OverridePlayerSpeed { get { return _overridePlayerSpeed; } }

        public float PlayerSpeed { get { return _playerSpeed; } set { _playerSpeed = value; } }

        public Transform DragPoint { get { return _dragPoint; } }

        Animator _animator;
        protected virtual void Awake()
        {
            // Default cursor attach point to transform
            if (_cursorAttachPoint == null)
            {
                _cursorAttachPoint = transform;
            }

            if (_dragPoint == null)
            {
                _dragPoint = transform;
            }

            _isDragPointDetached = false;
            // A null original parent marks the drag point as this object itself, which
            // DetachDragPoint and ReAttachDragPoint leave in place.
            _dragPointOriginalParent = _dragPoint == transform ? null : _dragPoint.parent;
            _dragPointOriginalLocalPosition = _dragPoint.localPosition;        

            _hasSentTrackingEvent = false;
            // Overwrites the inspector value: interaction audio is positional for everything
            // except nav handles.
            _spatialInteractionAudio = InteractiveObjectType != InteractiveObjectType.NavHandle;
            _lassoDelay = _defaultLassoDelay;

            _animator = GetComponent<Animator>();
            _defaultCloseRange = _closeRange;
        }
        public float GetCloseRange() // for nav drag
        {
            return _closeRange;
        }
        public override void OnBeamOver()
        {
            // Checked before the base call, so the roll-over sound and animation start only while
            // IsBeamOver is still false.
            if(!IsBeamOver)
            {
                if(_rollOverAudio)
                {
                    AudioManager.Instance.PlayOneShot(transform, _rollOverAudio, _spatialInteractionAudio, 1.0f);
                }
                if( _animator != null)
                {
                    _animator.SetBool("RollOn", true);
                }
            }
            base.OnBeamOver();
        }
        public override void OnBeamOff()
        {
            if (IsBeamOver)
            {
                if (_rollOutAudio)
                {
                    AudioManager.Instance.PlayOneShot(transform, _rollOutAudio, _spatialInteractionAudio, 1.0f);
                }
            }
            // RollOn is cleared on every beam-off call, while the roll-out sound plays only if the
            // beam was over the object.
            if (_animator != null)
            {
                _animator.SetBool("RollOn", false);
            }

            base.OnBeamOff();
        }
        protected override void OnClickInteractionStart()
        {
            // Cleared on each click so the FSM event in OnClickInteractionHold can fire once for
            // each new hold.
            _playedPlayMakerOnLasso = false;

            SelectorBeam selectorBeam = PlayerRig.Instance.SelectorBeam;
            selectorBeam.LockCursorToObject(this);
            selectorBeam.PreventFollow = _preventFollow;

            // Send event locked on
            if (!string.IsNullOrEmpty(_eventLockedOn) && !_sentEventLockedOn)
            {
                // _sentEventLockedOn is private and never cleared, so the lock-on event is
                // broadcast at most once in this component's lifetime.
                GameEventManager.Instance.BroadcastEvent(_eventLockedOn);
                _sentEventLockedOn = true;
            }

            // Audio
            if (_clickAudio != null)
            {
                AudioManager.Instance.PlayOneShot(transform, _clickAudio, _spatialInteractionAudio, 1.0f);
            }
        }

        protected virtual void UpdateDragToTarget()
        {
            Vector3 dragPoint = _dragPoint.position;
            PlayerRig playerRig = PlayerRig.Instance;

            bool canHideActor = _objectType != InteractiveObjectType.NavHandle;
            bool fixApproach = !_fixApproachDirection;

            // A nav handle drags the player right onto the point (close range 0) while
            // GetLockeDueToVoxel is true. Otherwise the range from Awake is restored, for example
            // 1 with the default setting.
            if (!canHideActor && GetLockeDueToVoxel())
            {
                _closeRange = 0;
            }
            else
            {
                _closeRange = _defaultCloseRange;
            }

            // Speed 0 is passed unless _overridePlayerSpeed is set.
            playerRig.OnDragInteraction(dragPoint, _closeRange, fixApproach, canHideActor, _overridePlayerSpeed ? _playerSpeed : 0,IsNavHandle,_fastEase);

            // Send event target reached
            if (!string.IsNullOrEmpty(_eventTargetReached) && !_sentEventTargetReached && MathUtil.IsPositionClose(dragPoint, playerRig.transform.position, _closeRange + 0.01f))
            {
                // The extra 0.01 lets arrival register when the player stops exactly at
                // _closeRange, so a range of 1 allows 1.01 units. Like the lock-on event, this
                // event is sent once per lifetime.
                GameEventManager.Instance.BroadcastEvent(_eventTargetReached);
                _sentEventTargetReached = true;
            }
        }

        public void DetachDragPoint()
        {
            // Only a separate drag point can be unparented, and the flag makes repeat calls do
            // nothing until ReAttachDragPoint runs.
            if (_dragPoint != transform && !_isDragPointDetached)
            {
                _isDragPointDetached = true;
                _dragPoint.parent = null;
            }
        }

        public void ReAttachDragPoint()
        {
            if (_dragPoint != transform && _isDragPointDetached)
            {
                _isDragPointDetached = false;
                _dragPoint.parent = _dragPointOriginalParent;
                // Restores the parent and local position captured in Awake.
                _dragPoint.localPosition = _dragPointOriginalLocalPosition;
            }
        }
        
        protected override void OnClickInteractionHold()
        {
            // With the default 0.5 s delay at 60 fps, about 30 hold frames pass before anything
            // below runs. After that, every hold frame runs this block.
            _lassoDelay -= Time.deltaTime;
            if (_lassoDelay < 0f)
            {
                // Tracking
                if(IsNavHandle && !_hasSentTrackingEvent)
                {
                    // Only Awake clears _hasSentTrackingEvent, so the nav-handle tracking event
                    // goes out once.
                    SendTrackingEvent();
                }
                // Audio
                if (_audioWhileLassoing != null)
                {
                    AudioManager.Instance.PlayLasso(_audioWhileLassoing);
                }

                if (!_playedPlayMakerOnLasso)
                {
                    _playedPlayMakerOnLasso = true;
                    if (_fsm != null)
                    {
                        if (!string.IsNullOrEmpty(_fsmEvent))
                        {
                            _fsm.SendEvent(_fsmEvent);
                        }
                        else
                        {
                            // With no event name configured, the FSM receives Continue.
                            _fsm.SendEvent("Continue");
                        }
                    }
                }

                // This flag is never reset, so the voice-over, music and squid check run on the
                // first lasso only.
                if (!_playedAudioOnFirstLasso)
                {
                    _playedAudioOnFirstLasso = true;
                    if (_VOOnFirstLasso != null)
                    {
                        AudioManager.Instance.PlayVocal(_VOOnFirstLasso);
                    }
                    if (_audioOnFirstLasso != null)
                    {
                        AudioManager.Instance.PlayMusic(_audioOnFirstLasso, 0, false, false, true);
                    }

                    // Trigger squid spotlight audio
                    AudioManager.Instance.CheckIfThisIsSquid();
                }

                // Drag
                if (!DontDrag)
                {
                    // DontDrag skips the pull but leaves the audio, FSM and tracking steps above
                    // active.
                    UpdateDragToTarget();
                }
            }
        }

        protected override void OnClickInteractionEnd()
        {
            // A positive remaining delay means the hold ended before the lasso took effect, which
            // is the case that sends the fail event.
            if (_lassoDelay > 0f && _fsm != null)
            {
                if (!string.IsNullOrEmpty(_fsmFailEvent))
                {
                    _fsm.SendEvent(_fsmFailEvent);
                }
            }
            _lassoDelay = _defaultLassoDelay;

            // Audio
            if (_audioWhileLassoing != null)
            {
                AudioManager.Instance.ReleaseLasso();
            }

            // Release cursor
            PlayerRig.Instance.SelectorBeam.UnlockCursor();
            _triggeredLassoStart = false;
        }

        /// <summary>
        /// Auto-lock drags on every hold frame, with no delay and none of the click-hold audio or
        /// events.
        /// </summary>
        protected override void OnAutoLockHold()
        {
            UpdateDragToTarget();
        }

        public override Vector3 GetCursorLockOnPoint()
        {
            return _cursorAttachPoint.position;
        }

        protected void SendTrackingEvent()
        {
            string structure = name;
            // Builds the full hierarchy path, so a handle named Handle under Root/Panel yields
            // Root/Panel/Handle.
            for(Transform parent = transform.parent; parent != null; parent = parent.parent)
            {
                structure = parent.name + "/" + structure;
            }
            Tracking.TrackAccessNavHandle(structure);
            _hasSentTrackingEvent = true;
        }
    }
}
