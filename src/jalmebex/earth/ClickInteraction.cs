/*
 * Makes an object respond to the selector beam: hovering plays roll-over audio and sets the
 * animator's RollOn flag, and leaving reverses both. A click sends a PlayMaker FSM event and may
 * broadcast a game event. Click start and beam-off both write _clickedAt, which throttles clicks
 * by real time.
 */
using UnityEngine;
namespace jalmebex.earth
{
    public class ClickInteraction : InteractiveObject
    {
        /// <summary>
        /// Real time of the last accepted click; starting at -2 lets the first click pass once the
        /// clock is above zero.
        /// </summary>
        private float _clickedAt = -2f;

        [SerializeField]
        private AudioClip _clickAudio;

        [SerializeField]
        private AudioClip _rollOverAudio;

        [SerializeField]
        private AudioClip _rollOutAudio;

        [SerializeField]
        protected string _clickEvent;

        [SerializeField]
        private PlayMakerFSM _fsm;

        [SerializeField]
        protected string _fsmEvent;

        private Animator _animator;

        private bool _sentClickEvent;

        private bool _spatialAudio = false;

        protected override void OnClickInteractionStart()
        {
            // A click counts only if more than 2 s have passed: with a last click at 10.0, a click
            // at 11.5 is ignored and one at 12.1 runs.
            if (_clickedAt < Time.realtimeSinceStartup - 2f)
            {
                if (InteractiveObjectType != InteractiveObjectType.UI)
                {
                    PlayerRig.Instance.SelectorBeam.LockCursorToObject(this);
                }
                Activate();
                _clickedAt = Time.realtimeSinceStartup;
            }
        }

        protected override void OnClickInteractionEnd()
        {
            if (InteractiveObjectType != InteractiveObjectType.UI)
            {
                PlayerRig.Instance.SelectorBeam.UnlockCursor();
            }
            // The click sound plays on release, not on press.
            if (_clickAudio)
            {
                AudioManager.Instance.PlayOneShot(transform, _clickAudio, _spatialAudio);
            }
        }

        public virtual void Awake()
        {
            _animator = GetComponent<Animator>();
        }

        private void Activate()
        {
            if (_fsm != null)
            {
                if (!string.IsNullOrEmpty(_fsmEvent))
                {
                    _fsm.SendEvent(_fsmEvent);
                }
                else
                {
                    // With no event name set, the FSM gets "Continue".
                    _fsm.SendEvent("Continue");
                }
            }
            // _sentClickEvent is cleared on each beam-over.
            if (!string.IsNullOrEmpty(_clickEvent) && !_sentClickEvent)
            {
                GameEventManager.Instance.BroadcastEvent(_clickEvent);
            }
        }

        public override void OnBeamOver()
        {
            _sentClickEvent = false;
            // This is tested before base.OnBeamOver runs, so the sound plays only if IsBeamOver
            // was not yet set.
            if (!IsBeamOver && _rollOverAudio)
            {
                AudioManager.Instance.PlayOneShot(transform, _rollOverAudio, _spatialAudio);
            }
            if (_animator != null)
            {
                _animator.SetBool("RollOn", true);
            }
            base.OnBeamOver();
        }

        public override void OnBeamOff()
        {
            // Backdating by 1.5 s allows a click 0.5 s after the beam leaves: leaving at 20.0
            // stores 18.5, so a click at 20.6 passes.
            _clickedAt = Time.realtimeSinceStartup - 1.5f;
            if (IsBeamOver)
            {
                if (_rollOutAudio)
                {
                    AudioManager.Instance.PlayOneShot(transform, _rollOutAudio, _spatialAudio);
                }
                PlayerRig.Instance.SelectorBeam.UnlockCursor();
            }
            if (_animator != null)
            {
                _animator.SetBool("RollOn", false);
            }
            base.OnBeamOff();
        }
    }
}
