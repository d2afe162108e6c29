/*
 * Shows and hides the registered NavHandles of the current chapter by the player rig's squared
 * distance to each handle's start position. Handles call Add from their Start, which files them
 * under chapter 1 or, for any other chapter number, chapter 3, and deactivates their parent.
 * Update manages handles only while the rig is below y = 0. Inside a ring between 1.5 and 10
 * units, handles are activated, shown and animated; outside it they are hidden.
 */
using UnityEngine;

namespace jalmebex.earth
{
    public class NavHandleRuntimeManager : MonoBehaviour
    {
        float hideDistance = 2.25f;

        NavHandle[] _chapter1Handles;
        NavHandle[] _chapter3Handles;

        bool[] _chapter1Showing;
        bool[] _chapter3Showing;

        int _totalChapter1Handles;
        int _totalChapter3Handles;

        static NavHandleRuntimeManager _instance;

        Transform _playerRigTransform;

        float handleDistance;

        public static NavHandleRuntimeManager Instance
        {
            get
            {
                return _instance;
            }
        }

        private void Awake()
        {
            if (Application.isPlaying)
            {
                if (_instance != null)
                {
                    DestroyImmediate(gameObject);
                }
                else
                {
                    _instance = this;
                }
            }

        }

        void Start()
        {
            _playerRigTransform = PlayerRig.Instance.transform;

            // NavHandle.Start calls Add, which writes into these arrays, so this Start must run
            // before any handle's Start. The showing arrays run parallel to the handle arrays by
            // index.
            _chapter1Handles = new NavHandle[30];
            _chapter3Handles = new NavHandle[25];

            _chapter1Showing = new bool[30];
            _chapter3Showing = new bool[25];

            handles = new NavHandle[0];
            showing = new bool[0];

            // Compared against a squared distance, so 100 means 10 units. hideDistance, at 2.25,
            // likewise means 1.5 units.
            handleDistance = 100f;
        }

        void Update()
        {
            if (_playerRigTransform.position.y < 0)
            {
                ManageHandles();
            }
        }

        NavHandle[] handles;
        bool[] showing;

        Vector3 camPos;

        void ManageHandles()
        {
            int total = 0;
            bool hasHandles = false;


            int chapter = ChapterManager.Instance.ChapterNumber;

            // Only chapters 1 and 3 have handles; any other chapter leaves hasHandles false and skips
            // the loop.
            if (chapter==1)
            {
                handles = _chapter1Handles;
                total = _totalChapter1Handles;
                showing = _chapter1Showing;
                hasHandles = true;
            }
            if (chapter==3)
            {
                handles = _chapter3Handles;
                total = _totalChapter3Handles;
                showing = _chapter3Showing;
                hasHandles = true;
            }

            camPos = _playerRigTransform.position;

            if (hasHandles)
            {
                for (int i = 0; i < total; i++)
                {
                    var handle = handles[i];

                    float camDistance = (handles[i].myPos - camPos)
                        .sqrMagnitude;

                    handle.camDistance = camDistance;

                    // Both bounds are exclusive, so a handle exactly 1.5 or 10 units away counts
                    // as outside and is hidden.
                    if (camDistance < handleDistance && camDistance > hideDistance)
                    {
                        if (!showing[i])
                        {
                            showing[i] = true;
                            // The parent must be reactivated first, because Add deactivated it and
                            // Show enables its collider and animator state.
                            handle.transform.parent.gameObject.SetActive(true);
                            handle.Show();
                        }

                    }
                    else
                    {
                        if (showing[i])
                        {
                            showing[i] = false;
                            handle.Hide();
                        }

                    }

                    // Inside 1.5 units the handle is hidden, yet its lasso is still asked every
                    // frame to check whether the player has left the voxel.
                    if (camDistance <= hideDistance)
                    {
                        handle._lasso.CheckIfLeftVoxel();
                    }

                    if (showing[i])
                    {
                        handle.Animate();
                    }
                }
            }

        }

        public void Add(NavHandle handle)
        {
            if (handle.chapter == 1)
            {
                _chapter1Handles[_totalChapter1Handles] = handle;
                _totalChapter1Handles++;
            }
            else
            {
                _chapter3Handles[_totalChapter3Handles] = handle;
                _totalChapter3Handles++;
            }

            handle.transform.parent.gameObject.SetActive(false);
        }

    }
}
