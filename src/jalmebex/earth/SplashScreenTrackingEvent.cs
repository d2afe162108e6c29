/*
 * Reports entering the SplashScreen area to Tracking when this object starts.
 */
using UnityEngine;

namespace jalmebex.earth
{
    public class SplashScreenTrackingEvent : MonoBehaviour
    {
        private void Start()
        {
            Tracking.TrackEnterArea(Tracking.Area.SplashScreen);
        }
    }
}
