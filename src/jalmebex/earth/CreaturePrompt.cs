/*
 * Shows and hides a floating prompt over a creature, driven by an Animator "Show" bool. While the
 * prompt has not been dismissed, it is shown whenever the creature's InteractiveObject reports
 * CanInteract. Once the selector beam locks onto that creature, the prompt hides and stays
 * dismissed until ten seconds pass without the beam on it. Urchin prompts also hide on the
 * "OnUrchinLassoed" game event, and listeners are removed on destroy. Each frame the prompt copies
 * the camera's pitch and yaw with roll cancelled.
 */
using UnityEngine;

namespace jalmebex.earth
{
    public class CreaturePrompt : MonoBehaviour
    {
        /// <summary>
        /// The prompt's InteractiveObject is looked up on this transform's parent, not on the
        /// transform itself.
        /// </summary>
        [SerializeField] private Transform _creature;
        public bool isUrchin;
        private Transform _myTransform;
        [SerializeField]
        GameObject[] children;
        public Vector3 offset = new Vector3(0, 0.5f, 0);
        private Vector3 extraRot = Vector3.zero;
        public bool isWhale;
        public bool show;

        /// <summary>
        /// True once the player has pointed at the creature while the prompt showed. It blocks
        /// CanInteract from turning the prompt back on.
        /// </summary>
        bool hasShown = false;
        /// <summary>
        /// Mirrors the Animator's "Show" state, so SetBool is only called when the state changes.
        /// </summary>
        bool _visible;
        InteractiveObject _myCreature;
        Transform _cameraTransform;
        Animator _animator;

        /// <summary>
        /// Last Time.time the beam was locked on the creature. hasShown clears ten seconds after
        /// this.
        /// </summary>
        float timeLastShown = 0;
        private void Awake()
        {
            _visible = false;
            _myTransform = this.transform;

            if (isUrchin)
            {
                GameEventManager.Instance.RegisterListener("OnUrchinLassoed", OnUrchinLassoed);
            }
        }

        void Start()
        {
            _cameraTransform = Camera.main.transform;
            if ((_creature != null) && (_creature.parent != null))
            {
                _myCreature = _creature.parent.GetComponent<InteractiveObject>();
            }
            _animator = GetComponent<Animator>();

            // Non-whale prompts are parented to the creature and follow it at a local offset.
            // Whale prompts are only placed once in world space and are not parented, so they do
            // not follow later movement.
            if (!isWhale)
            {
                this.transform.parent = _creature;
                _myTransform.localPosition = offset;
            }
            else
            {
                _myTransform.position = _creature.position + offset;
            }

        }

        private void OnDestroy()
        {
            GameEventManager.Instance.UnregisterListenerObjectFromAllEvents(this);
        }

        public void OnUrchinLassoed()
        {
            show = false;
        }

        // Update is called once per frame
        private void Update()
        {
            if (_creature != null)
            {
                // Example: with the beam last on the creature at t=30, hasShown clears from t=40
                // on, so CanInteract can show the prompt again.
                if (Time.time - timeLastShown > 10)
                {
                    hasShown = false;
                }
                if (!hasShown)
                {
                    if (_myCreature != null)
                    {
                        show = _myCreature.CanInteract;
                    }
                }

                //if we're actively pointing at her, then remember the time that we saw her
                if (PlayerRig.Instance.SelectorBeam.LockedAndReadyObject == _myCreature)
                {
                    timeLastShown = Time.time;
                }

                if (show)
                {
                    // Pointing at the creature dismisses the prompt. Show was already true this
                    // frame, so the Animator may still be turned on here, and it is turned off on
                    // the next frame.
                    if (PlayerRig.Instance.SelectorBeam.LockedAndReadyObject == _myCreature)
                    {
                        hasShown = true;
                        show = false;
                    }

                    if (!_visible)
                    {
                        _animator.SetBool("Show", true);
                        _visible = true;
                    }

                }
                else
                {
                    // Both arrive here: a dismissed prompt and a creature that cannot be
                    // interacted with.
                    if (_visible)
                    {
                        _animator.SetBool("Show", false);
                    }
                    _visible = false;
                }

                // Adding -z to the camera's angles gives a roll of zero, so the prompt matches the
                // camera's local pitch and yaw but stays level.
                extraRot.z = -_cameraTransform.localEulerAngles.z;
                _myTransform.eulerAngles = _cameraTransform.localEulerAngles + extraRot;
            }
        }
    }
}
