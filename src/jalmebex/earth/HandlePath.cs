using UnityEngine;

namespace jalmebex.earth
{
    // Used for whale trick to place unique control points in a chain to expand
    // the interpolation over.
    public class CreatureHandle : MonoBehaviour
    {
    }
    
    /// <summary>
    /// Moves a target forward along child handles named "Handle1" onward as the object named
    /// "TestOtter" nears the next one.
    /// </summary>
    public class HandlePath : MonoBehaviour
    {
        private CreatureHandle[] _handle;

        // transform of each handle in the path
        private Transform[] _handleTransform;

        // distances between each handle and the next
        private float[] _distances;

        // ratios used in comparisons
        private float[] _ratios;
        private OtterHandle _nearest, _next, _prev;

        // target to show in the editor
        public Transform target;

        // index of the target to nearest handle
        private int targetID;

        // total number of handles
        private int total;

        // editor variables
        private Transform _otter;

        // Use this for initialization
        private void Awake()
        {
            // Throws if no object named "TestOtter" exists.
            _otter = GameObject.Find("TestOtter").transform;
            total = this.transform.childCount;
            _handle = new CreatureHandle[total];
            _handleTransform = new Transform[total];
            _distances = new float[total - 1];
            // Fewer than two handles make these sizes or target index 1 invalid. With exactly two,
            // the target never advances.
            _ratios = new float[total - 2];
            for (int c = 0; c < total; c++)
            {
                _handleTransform[c] = this.transform.Find("Handle" + (c + 1));
                _handle[c] = _handleTransform[c].GetComponent<CreatureHandle>();

                if (c > 0)
                {
                    _distances[c - 1] = Vector3.Distance(_handleTransform[c].position, _handleTransform[c - 1].position);

                    if (c > 1)
                    {
                        // This is the previous segment's length over this one's, so segments of 2
                        // and 4 give 0.5.
                        _ratios[c - 2] = 1 / _distances[c - 1] * _distances[c - 2];
                    }
                }
            }

            targetID = 1;
            // set editor variables
            target = _handleTransform[targetID];
            // Handles need a Renderer, and only the current target is shown.
            _handleTransform[targetID].GetComponent<Renderer>().enabled = true;
        }

        public Vector3 GetPoint()
        {
            return target.position;
        }

        public Vector3 GetHandle()
        {
            return target.position;
        }

        // Update is called once per frame
        void Update()
        {
            float distToTarget = Vector3.Distance(_otter.position, target.position);
            float distToNext = -1f, distToPrev = -1f;

            if (targetID < total - 1)
            {
                distToNext = Vector3.Distance(_otter.position, _handleTransform[targetID + 1].position);
            }

            if (targetID > 0)
            {
                distToPrev = Vector3.Distance(_otter.position, _handleTransform[targetID - 1].position);
            }

            // Advances when the distance to the next handle, scaled by the segment ratio, is under
            // 1.8 times the distance to the previous one. The target only moves forward and stops
            // at the last handle.
            if (distToNext > -1 && targetID > 0 && distToNext * _ratios[targetID - 1] < distToPrev * 1.8f)
            {
                _handleTransform[targetID].GetComponent<Renderer>().enabled = false;
                targetID++;
                target = _handleTransform[targetID];
                _handleTransform[targetID].GetComponent<Renderer>().enabled = true;
            }
        }
    }
}
