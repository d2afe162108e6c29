/*
 * Reports entering Chapter4End to Tracking the first time this instance is enabled; later enables
 * do nothing.
 */
using UnityEngine;

namespace jalmebex.earth
{
    public class Chapter4EndDetector : MonoBehaviour
    {
        private bool _done;

        private void OnEnable()
        {
            if (!_done)
            {
                Tracking.TrackEnterArea(Tracking.Area.Chapter4End);
                _done = true;
            }
        }
    }
}
