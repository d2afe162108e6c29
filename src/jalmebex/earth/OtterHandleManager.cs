//Description: This script is the manager in charge of cycling through otter handles
using UnityEngine;

namespace jalmebex.earth
{
	public class OtterHandleManager : MonoBehaviour
	{
		private OtterHandle[] _handle;
		private Transform[] _handleTransform;
		private float[] _distances;
        private float[] _ratios;
		private OtterHandle _nearest;
		private OtterHandle _next;
		private OtterHandle _prev;
		private Transform _otter;

        public Transform target;
		private int targetID;
		private int total;

		public static OtterHandleManager Instance { get { return _instance; } }
        private static OtterHandleManager _instance;

		void Awake()
		{
			// A second manager destroys its own object at once, keeping the first as the instance.
			if (_instance != null)
			{
				DestroyImmediate(gameObject);
				return;
			}
			_instance = this;
			//Set up otter and otter handle indexes
			_otter = GameObject.Find("TestOtter").transform;
			// Every child counts as a handle and must be named Handle1 to HandleN in order, or
			// Find returns null and the next call throws; with fewer than two children the array
			// sizes below go negative.
			total = transform.childCount;

			_handle = new OtterHandle[total];
			_handleTransform = new Transform[total];
			// _distances[k] is the gap between handles k and k+1.
			_distances = new float[total-1];
            _ratios = new float[total - 2];

			for (int i = 0; i < total ; i++)
			{
				//Assign handle
				_handle[i] = transform.Find("Handle"+(i+1)).GetComponent<OtterHandle>();
				_handleTransform[i] = _handle[i].transform;
                if (i > 0)
                {
                    _handle[i].prevHandle = _handle[i - 1];
					_distances[i-1] = Vector3.Distance(_handleTransform[i].position, _handleTransform[i-1].position);
					if (i > 1)
					{
                        // _ratios[k] = _distances[k] / _distances[k+1]. Example: gaps 4 then 2
                        // give a ratio of 2.
                        _ratios[i - 2] = (1 / _distances[i - 1]) * _distances[i - 2];
					}
                }
                if (i < (total - 1))
                {
                    _handle[i].nextHandle = _handle[i + 1];
                }
			}

			// Tracking starts at the second handle, which is made visible.
			targetID = 1;
			target = _handleTransform[targetID];
			_handleTransform[targetID].GetComponent<Renderer>().enabled = true;
		}

		//Get the target handle's position
		public Vector3 GetHandle()
		{
			return target.position;
		}

		void Update()
		{
			float distanceFromCurrent = Vector3.Distance(_otter.position, target.position);

            float distanceFromNext = -1;
            float distanceFromPrev = -1;

            if (targetID < total - 1)
            {
				distanceFromNext = Vector3.Distance(_otter.position, _handleTransform[targetID+1].position);
            }

			if (targetID > 0)
			{
                distanceFromPrev = Vector3.Distance(_otter.position, _handleTransform[targetID - 1].position);
			}


            // Advances when the distance to the next handle, scaled by the ratio of the previous
            // gap to the next gap, is below 1.8 × the distance to the previous handle. Example:
            // target 1, gaps 4 and 2 give a ratio of 2; with the otter 3 from the next handle and
            // 4 from the previous one, 6 < 7.2, so the target moves to 2. The target only ever
            // moves forward.
            if (distanceFromNext > -1 && targetID > 0 && (distanceFromNext * (_ratios[(targetID - 1)])) < distanceFromPrev * 1.8f)
			{
				_handleTransform[targetID].GetComponent<Renderer>().enabled = false;
			    targetID++;
			    target = _handleTransform[targetID];
			    _handleTransform[targetID].GetComponent<Renderer>().enabled = true;
			}
		}
	}
}
