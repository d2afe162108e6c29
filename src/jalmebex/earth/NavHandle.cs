/*
 * Drives one floating navigation marker in both edit mode and play mode. Start caches the camera,
 * animator, parent collider and parent LassoInteraction, and in play mode registers with
 * NavHandleRuntimeManager, which then calls Show, Hide and Animate. Show and Hide flip the
 * animator's "Show" bool, the parent collider and lasso permission only when _showing changes.
 * Animate turns the marker to the camera's rotation without roll and bobs it around the height
 * recorded at Start. When selected in the scene view, it draws a wire sphere of half the scan
 * range, white if nearBy holds points and red otherwise.
 */
using System.Diagnostics;
using UnityEngine;


namespace jalmebex.earth
{
    [ExecuteInEditMode]
    public class NavHandle : MonoBehaviour
    {
        public int chapter = 1;

        public Color activeColour = Color.blue;
        public Color inactiveColour = Color.grey;

        private Color[] colors;

        private int mode;

        Transform _playerRigTransform;

        public Vector3 myPos;

        Transform _myTransform;

        Vector3 extraRot = Vector3.zero;

        const float bobSize = 0.1f;
        float bobY = 0;
        float bobTime = 1;

        protected float _fullSizeDistance;
        protected float _distanceScale;

        int activeDistance = (int) (Config.SelectorBeamScanRange);
        int visibleDistance = (int) (Config.SelectorBeamScanRange) + 5;

        float closeDistance = 1.5f;
        float hideAtDistance = 1.5f;

        float scaleGoal = 1;
        float scaleVal;
        float scaleMultiplier = 1;
        public float scale = 1;

        Collider myCollider;

        public bool logMe;

        bool _showing;
        bool _lassoable;

        Animator _myAnimator;

        Transform _cameraTransform;

        [System.NonSerialized]
        public LassoInteraction _lasso;

        public float camDistance;

        void OnDrawGizmosSelected() {
            Gizmos.color = Color.white;
            if (nearBy != null && nearBy.Length > 0)
            {
                for (int i = 0; i < nearBy.Length; i++)
                {
                    Gizmos.DrawLine(myOldPos,nearBy[i]);
                }

            } else {
                Gizmos.color = Color.red;
            }
                Gizmos.DrawWireSphere(transform.position,Config.SelectorBeamScanRange/2);
        }

        [ConditionalAttribute("UNITY_EDITOR")]
        void OnDestroy() {
        }

        Mesh mesh;

        Vector3[] nearBy;

        Vector3 myOldPos;



        void Start()
        {
            _cameraTransform = Camera.main.transform;
            _myAnimator = GetComponent<Animator>();

            // For a whole-number scan range R, visibleDistance is R+5, so full size sits at R+2.5
            // and _distanceScale is 1/2.5 = 0.4.
            _fullSizeDistance = (Config.SelectorBeamScanRange + visibleDistance)*0.5f;
            _distanceScale=1/(visibleDistance-_fullSizeDistance);
            scaleGoal = 1;
            scaleVal = 0.8f;


            myCollider = transform.parent.GetComponent<Collider>();
            // The parent collider starts disabled so the beam cannot hit the marker until Show
            // enables it; in edit mode it stays on so the handle is pickable in the scene view.
            if (Application.isPlaying)
            {
                myCollider.enabled = false;
            }

            _myTransform = transform;
            _lasso = _myTransform.parent.GetComponent<LassoInteraction>();

            mode = 2;

            // Falls back to finding a GameObject named "PlayerRig" when reading PlayerRig.Instance
            // throws.
            try
            {
                _playerRigTransform = PlayerRig.Instance.transform;
            }
            catch (System.Exception)
            {
                _playerRigTransform = GameObject.Find("PlayerRig").transform;
            }

            // myPos stays fixed after Start, and the runtime manager measures distance to it, so
            // bobbing never changes whether the marker is shown.
            myPos = _myTransform.position;

            bobY = _myTransform.position.y;
            // A random starting time keeps markers from bobbing in step.
            bobTime = UnityEngine.Random.Range(0,5.0f);

            if (Application.isPlaying)
            {
                // Registering also deactivates the parent GameObject until the manager shows this
                // handle.
                NavHandleRuntimeManager.Instance.Add(this);
            }

        }

        public void SetColour()
        {
            SetBlue(true);
        }


        public void Animate () { 
            
            // Negating the camera's roll in extraRot makes the summed Z angle zero, so the marker
            // copies the camera's pitch and yaw but stays upright.
            extraRot.z = -_cameraTransform.localEulerAngles.z;
            _myTransform.eulerAngles = _cameraTransform.localEulerAngles + extraRot;

            Floatbob ();
        }

        void OldUpdate()
        {
            if (Application.isPlaying)
            {
                var camDistance = (myPos - _playerRigTransform.position).sqrMagnitude;

                extraRot.z = -_cameraTransform.localEulerAngles.z;
                _myTransform.eulerAngles = _cameraTransform.localEulerAngles + extraRot;

                if (camDistance<Config.SelectorBeamScanRange*Config.SelectorBeamScanRange && camDistance > hideAtDistance * hideAtDistance)
                {
                    Show();

                } else {
                    Hide();
                }

                if (camDistance < Config.SelectorBeamScanRange * Config.SelectorBeamScanRange && camDistance > closeDistance * closeDistance)
                {
                    AllowLasso();
                }
                else
                {
                    PreventLasso();
                }


                if (_showing)
                {
                    Floatbob();
                }


            }

        }

        private void Floatbob()
        {
            bobTime += (Time.deltaTime*0.5f);
            // The marker swings ±0.1 around bobY. bobTime advances 0.5 radians per second, giving
            // a period of about 12.6 seconds.
            float bobOffset = Mathf.Sin(bobTime) * bobSize;
            _myTransform.position = new Vector3(_myTransform.position.x, bobY + bobOffset, _myTransform.position.z);
        }

        private void PreventLasso()
        {
            // The _lassoable flag limits writes to CanInteract to real changes, here and in
            // AllowLasso.
            if (_lassoable)
            {
                _lassoable = false;
                _lasso.CanInteract = false;
            }
        }

        private void AllowLasso()
        {
            if (!_lassoable)
            {
                _lassoable = true;
                _lasso.CanInteract = true;
            }
        }

        public void Show()
        {
            if (!_showing)
            {
                _showing = true;
                if (_myAnimator != null)
                {
                    _myAnimator.SetBool("Show", _showing);
                }
                myCollider.enabled = true;
                AllowLasso();
            }
        }

        public void Hide()
        {
            if (_showing)
            {
                _showing = false;
                if (_myAnimator != null)
                {
                    _myAnimator.SetBool("Show", _showing);
                }
                // In edit mode the collider stays enabled, matching Start, so the handle stays
                // pickable. OnBeamOff is sent on every hide.
                if (Application.isPlaying)
                {
                    myCollider.enabled = false;
                }

                _lasso.OnBeamOff();

                PreventLasso();

            }
        }

        public void TurnOff()
        {
            if (Application.isPlaying)
            {
                transform.parent.gameObject.SetActive(false);
            }
        }


        void SetBlue(bool force=false)
        {
            // Start sets mode to 2, so after Start only a forced call, as SetColour makes,
            // re-enables the parent collider and this renderer.
            if (mode != 2 || force)
            {
                mode = 2;

            // The collider is looked up here in case SetColour runs before Start has cached it.
            if (myCollider == null)
            {
                myCollider = transform.parent.GetComponent<Collider>();
            }

            myCollider.enabled = true;
            GetComponent<Renderer>().enabled = true;
            }

        }
    }
}
