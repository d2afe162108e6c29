/*
 * Keeps the scene's NavHandles and their transforms so NearByHandles can return every handle
 * position within the beam scan range of a point. In edit mode, Update fills the list once, the
 * first time it is null. HandleCountChanged rebuilds it whenever called. In play mode, the list
 * stays empty until HandleCountChanged runs, and only the first manager becomes Instance; later
 * ones destroy their GameObject in Awake.
 */
using UnityEngine;
using System.Collections.Generic;

namespace jalmebex.earth
{
    [ExecuteInEditMode]
    public class NavHandleManager : MonoBehaviour
    {
        static NavHandleManager _instance;

        NavHandle[] _handles;

        Transform[] _handleTransforms;

        int _total;

        public static NavHandleManager Instance {
            get {
                return _instance;
            }
        }

        public bool hideHandles;

        public NavHandle lassoingHandle;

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

        void Update()
        {
            if (!Application.isPlaying)
            {
                if (_handles == null)
                {
                    _handles = GameObject.FindObjectsOfType<NavHandle>();
                    _total = _handles.Length;
                    _handleTransforms = new Transform[_total];
                    for (int i = 0; i < _total; i++)
                    {
                        _handleTransforms[i] = _handles[i].transform;
                    }

                }


            }
        }

        public void HandleCountChanged()
        {
            _handles = GameObject.FindObjectsOfType<NavHandle>();
            _total = _handles.Length;
            _handleTransforms = new Transform[_total];
            for (int i = 0; i < _total; i++)
            {
                _handleTransforms[i] = _handles[i].transform;
            }
        }

        public Vector3[] NearByHandles(Vector3 position)
        {
            List<Vector3> returnArray = new List<Vector3>();

            for (int i = 0; i < _total; i++)
            {
                // The test is inclusive, so a handle exactly at scan range is returned, as is a
                // handle sitting at the query position itself.
                if (Vector3.Distance(position,_handleTransforms[i].position) <= Config.SelectorBeamScanRange)
                {
                    returnArray.Add(_handleTransforms[i].position);
                }
            }

            return returnArray.ToArray();
        }

    }
}
