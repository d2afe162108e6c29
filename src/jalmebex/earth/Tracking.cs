/*
 * Collects play-session statistics and sends them as events through the PreloadedTracking
 * component on the same object. All state is static: Awake resets it and initialises that
 * component, and Update accumulates time, frames, smoothed frame rates, underwater dips and
 * distance for the current area. TrackEnterArea reports the finished area's totals before
 * switching. The static Track methods can be called from anywhere but rely on Awake having run,
 * since every event goes through _preloadedTracking.
 */
using UnityEngine;

namespace jalmebex.earth
{
    public class Tracking : MonoBehaviour
    {
        /// <summary>
        /// Order matters: the per-frame dip and distance checks only run for areas from
        /// Chapter1Start onward.
        /// </summary>
        public enum Area
        {
            None, 
            SplashScreen,
            Onboarding,
            Chapter1Start,
            Chapter1Main,
            Chapter2,
            Chapter3,
            Chapter4Main,
            Chapter4End
        }

        /// <summary>
        /// Static so the public static methods can send events without an instance reference.
        /// </summary>
        private static PreloadedTracking _preloadedTracking;

        private static Tracking.Area _currentArea;
        private static bool _isPaused;
        private static bool _appPaused;

        /// <summary>
        /// Per-area counters, cleared by TrackCurrentAreaTimes whenever an area is reported.
        /// </summary>
        private static float _areaTime;
        private static float _pauseTime;

        private static float _areaDistance;

        private static int _areaFrames;
        /// <summary>
        /// -1 means no five-second sample has completed yet in this area.
        /// </summary>
        private static int _areaFPSMin;
        private static int _areaFPSMax;
        private static float _smoothFPSTimer;
        private static int _smoothFPSFrameCount;

        private static Vector3 _lastPlayerRigPosition;
        private static bool _dippedUnderLastFrame;
        private static float _dipUnderCooldownTimer;
        private const float _dipUnderCooldownTime = 2f;

        private void Awake()
        {
            _preloadedTracking = GetComponent<PreloadedTracking>();
            _currentArea = Tracking.Area.None;
            _isPaused = _appPaused = false;
            _areaTime = _pauseTime = 0;
            _areaDistance = 0;
            _areaFrames = 0;
            _areaFPSMin = _areaFPSMax = -1;
            _smoothFPSTimer = 0;
            _smoothFPSFrameCount = 0;
            // PlayerRig may not exist yet when this runs, so the origin is used instead.
            _lastPlayerRigPosition = PlayerRig.Instance == null ? Vector3.zero : PlayerRig.Instance.transform.position;
            _dippedUnderLastFrame = false;
            _dipUnderCooldownTimer = 0;

            // The identifiers and app name come from the constants at the end of the class.
            _preloadedTracking.Init(_trackingIDAppDev, _trackingIDAppProd, _appName);

            TrackVRDeviceInfo();
        }

        private void Update()
        {
            // Unscaled time keeps the counts real even when the game's time scale changes.
            float deltaTime = Time.unscaledDeltaTime;
            if (_isPaused)
            {
                // While the game reports a pause, only pause time grows; frame and FPS counting
                // stop.
                _pauseTime += deltaTime;
            }
            else
            {
                _areaTime += deltaTime;
                _areaFrames++;

                // Calculate framerate every 5 seconds
                _smoothFPSFrameCount++;
                _smoothFPSTimer += deltaTime;
                const int smoothInterval = 5; // in seconds
                if (_smoothFPSTimer >= smoothInterval)
                {
                    // Integer average over the window. Example: 293 frames in the window gives 293
                    // / 5 = 58. Subtracting 5 instead of zeroing the timer keeps any overshoot for
                    // the next window.
                    int framerate = _smoothFPSFrameCount / smoothInterval;
                    _smoothFPSTimer -= smoothInterval;
                    // A negative minimum means unset, so the first sample always becomes the
                    // minimum.
                    if(_areaFPSMin < 0 || framerate < _areaFPSMin)
                    {
                        _areaFPSMin = framerate;
                    }
                    if(framerate > _areaFPSMax)
                    {
                        _areaFPSMax = framerate;
                    }
                    _smoothFPSFrameCount = 0;
                }
            }

            UpdateAboveBelowWaterCheck();
            UpdateDistanceTracking();
        }

        /// <summary>
        /// Both per-frame checks share _lastPlayerRigPosition; this one runs first, so it compares
        /// against the previous frame's position before UpdateDistanceTracking overwrites it.
        /// </summary>
        private void UpdateAboveBelowWaterCheck()
        {
            if (_currentArea >= Area.Chapter1Start && !_isPaused)
            {
                PlayerRig rig = PlayerRig.Instance;
                if (rig != null)
                {
                    Vector3 rigPosition = rig.transform.position;
                    float rigY = rigPosition.y;
                    float camY = rig.CameraTransform.position.y;
                    // NOTE - The following water y position is hard-coded for efficiency's sake.
                    // It may need to be changed if any levels in the future have water with different heights.
                    float waterY = 0.0f;

                    // Ignore frames where the rig's position changed, because that will typically cause the camera's height to change.
                    // NOTE: If performance is a critical issue, avoid this Vector3 comparison
                    // by tracking the last camera pos separately from last rig pos.
                    bool rigPositionChanged = rigPosition != _lastPlayerRigPosition;
                    // A dip is the camera under the water plane at y 0 while the rig stays above
                    // it and has not moved this frame.
                    bool dippedUnderNow = camY < waterY && rigY > waterY && !rigPositionChanged;
                    // The cooldown counts down in scaled time.
                    _dipUnderCooldownTimer = Mathf.Max(_dipUnderCooldownTimer - Time.deltaTime, 0.0f);
                    // Only the first frame of a dip counts, and no new dip is reported until two
                    // seconds after the last one.
                    if (dippedUnderNow && !_dippedUnderLastFrame && _dipUnderCooldownTimer <= 0.0f)
                    {
                        // Dipped underwater
                        TrackEvent(_actionDippedUnderwater, _currentArea.ToString());
                        _dipUnderCooldownTimer = _dipUnderCooldownTime; // rest a couple seconds before recording next dip underwater
                    }
                    _dippedUnderLastFrame = dippedUnderNow;
                }
            }
        }

        private void UpdateDistanceTracking()
        {
            if (_currentArea >= Area.Chapter1Start && !_isPaused)
            {
                PlayerRig rig = PlayerRig.Instance;
                if (rig != null)
                {
                    Vector3 rigPosition = PlayerRig.Instance.transform.position;
                    // Example: moving 0.02 units in a frame adds 2 cm to the report; a 5-unit jump
                    // is skipped, but the last position still updates, so the next frame measures
                    // from the new spot.
                    float distanceChange = Vector3.Distance(rigPosition, _lastPlayerRigPosition);
                    const float maxDistanceChangePerFrame = 1.0f; // ignore jumps in rig - that's teleporting, we just want actual movement travelled

                    if (distanceChange < maxDistanceChangePerFrame)
                    {
                        _areaDistance += distanceChange;
                    }

                    _lastPlayerRigPosition = rigPosition;
                }
            }
        }

        private void OnApplicationPause(bool pause)
        {
            // A resume is reported only after a pause was seen, so an unpause callback without a
            // prior pause is not sent.
            if(pause)
            {
                TrackEvent(_actionApplicationPaused, _currentArea.ToString());
            }
            else if(_appPaused)
            {
                TrackEvent(_actionApplicationResumed, _currentArea.ToString());
            }
            _appPaused = pause;
        }

        private void OnApplicationQuit()
        {
            TrackEvent(_actionApplicationQuit, _currentArea.ToString());
            // Quit also flushes the current area's totals.
            TrackCurrentAreaTimes();
        }

        private static void TrackVRDeviceInfo()
        {
            // Device info uses its own category rather than TrackEvent's.
            _preloadedTracking.TrackEvent(_categoryVRDeviceInfo, _actionVRDeviceModel, UnityEngine.XR.XRDevice.model);

            float refreshRate = UnityEngine.XR.XRDevice.refreshRate;
            int screenRefreshRate = Screen.currentResolution.refreshRate;
            // Refresh rates are sent as text and as a rounded integer value.
            _preloadedTracking.TrackEvent(_categoryVRDeviceInfo, _actionVRDeviceRefreshRate, refreshRate.ToString(), Mathf.RoundToInt(refreshRate));
            _preloadedTracking.TrackEvent(_categoryVRDeviceInfo, _actionScreenRefreshRate, screenRefreshRate.ToString(), screenRefreshRate);
        }

        public static void TrackClickUIButton(string label)
        {
            TrackEvent(_actionClickUIButton, label);
        }

        /// <summary>
        /// Entering the same area again does nothing unless the call comes from the chapter select
        /// menu, which also sends a load event; otherwise the previous area's totals are sent and
        /// reset before switching.
        /// </summary>
        public static void TrackEnterArea(Area area, bool fromChapterSelectMenu = false)
        {
            // Requires PlayerRig.Instance to exist when entering Onboarding, because its position
            // is read without a null check.
            if(area == Area.Onboarding)
            {
                // Just for future tracking of player translation
                _lastPlayerRigPosition = PlayerRig.Instance.transform.position;
            }

            if (fromChapterSelectMenu)
            {
                TrackEvent(_actionLoadAreaFromMenu, area.ToString());
            }

            // Reporting first means the totals are labelled with the area being left.
            if (area != _currentArea || fromChapterSelectMenu)
            {
                // new area or loading again from menu
                TrackCurrentAreaTimes();
                _currentArea = area;
            }
        }

        /// <summary>
        /// Reports milliseconds for play and pause time and centimetres for distance. Example: 90.4
        /// s of play sends 90400, and 12.3 units travelled sends 1230.
        /// </summary>
        private static void TrackCurrentAreaTimes()
        {
            if(_currentArea != Area.None)
            {
                string label = _currentArea.ToString();
                TrackEvent(_actionAreaPlayTime, label, Mathf.RoundToInt(_areaTime * 1000));
                TrackEvent(_actionAreaPauseTime, label, Mathf.RoundToInt(_pauseTime * 1000));
                TrackEvent(_actionDistanceTravelled, label, Mathf.RoundToInt(_areaDistance * 100)); // in centimeters

                // Don't send framerate results if within 1s or more than an hour (rounding errors/extra large timepoints)
                if (_areaTime > 1 && _areaTime < 3600)
                {
                    // Example: 8136 frames over 90.4 s average 90 fps.
                    float framerateAvg = _areaFrames / _areaTime;
                    TrackEvent(_actionAreaAverageFrameRate, label, Mathf.RoundToInt(framerateAvg));
                    // Min and max are sent only if at least one five-second window completed,
                    // since they stay -1 otherwise.
                    if(_areaFPSMin > 0)
                    {
                        TrackEvent(_actionAreaSmoothedFrameRateMin, label, _areaFPSMin);
                    }
                    if (_areaFPSMax > 0)
                    {
                        TrackEvent(_actionAreaSmoothedFrameRateMax, label, _areaFPSMax);
                    }
                }
            }
            // Counters reset even when the area was None, so time before the first area is
            // discarded.
            _areaTime = 0;
            _pauseTime = 0;
            _areaDistance = 0;
            _areaFrames = 0;
            _areaFPSMin = _areaFPSMax = -1;
            _smoothFPSTimer = 0;
            _smoothFPSFrameCount = 0;
        }

        /// <summary>
        /// Only sets the flag; Update does the counting.
        /// </summary>
        public static void TrackPause()
        {
            _isPaused = true;
        }

        public static void TrackResume()
        {
            _isPaused = false;
        }

        #region Accessed game elements

        /// <summary>
        /// These accessed-element methods send the caller's label with no value.
        /// </summary>
        public static void TrackAccessNavHandle(string label)
        {
            TrackEvent(_actionAccessedNavHandle, label);
        }

        public static void TrackAccessAudioIcon(string label)
        {
            TrackEvent(_actionAccessedAudioIcon, label);
        }

        public static void TrackAccessDiscovery(string label)
        {
            TrackEvent(_actionAccessedDiscovery, label);
        }

        public static void TrackCreatureLassoed(string label, float time)
        {
            // Seconds to milliseconds, for example 2.5 s becomes 2500.
            int timeInMilliseconds = Mathf.RoundToInt(time * 1000);
            TrackEvent(_actionCreatureLassoed, label, timeInMilliseconds);
        }
        #endregion

        #region Settings panel toggles

        public static void TrackToggledSubtitles(bool on)
        {
            TrackBool(_actionToggledSubtitles, on);
        }

        public static void TrackToggledVO(bool on)
        {
            TrackBool(_actionToggledVO, on);
        }

        /// <summary>
        /// Sends ON with value 1 or OFF with value 0.
        /// </summary>
        private static void TrackBool(string action, bool on)
        {
            string label = on ? "ON" : "OFF";
            int value = on ? 1 : 0;
            TrackEvent(action, label, value);
        }

        #endregion

        // App and device info constants
        private const string _appName = "EVLEDEX Earth: Life in VR";
        private const string _categoryVRDeviceInfo = "VR Device Info";
        private const string _actionVRDeviceModel = "VR Device Model";
        private const string _actionVRDeviceRefreshRate = "VR Device Refresh Rate";
        private const string _actionScreenRefreshRate = "Device Screen Refresh Rate";

        // Event constants
        private const string _categoryLiveOps = "Live Ops";
        /// <summary>
        /// Action names below are sent through TrackEvent in the _categoryLiveOps category, with
        /// the area name or a caller's label.
        /// </summary>
        private const string _actionClickUIButton = "Click Button";
        private const string _actionAreaPlayTime = "Area Play Time Milliseconds";
        private const string _actionAreaPauseTime = "Area Pause Time Milliseconds";
        private const string _actionAreaAverageFrameRate = "Area Average Frame Rate";
        private const string _actionAreaSmoothedFrameRateMin = "Area Smoothed Frame Rate Min";
        private const string _actionAreaSmoothedFrameRateMax = "Area Smoothed Frame Rate Max";
        private const string _actionLoadAreaFromMenu = "Load Area From Chapter Select Menu";
        private const string _actionDistanceTravelled = "Area Distance Travelled Centimetres";
        private const string _actionApplicationPaused = "Application Paused";
        private const string _actionApplicationResumed = "Application Resumed";
        private const string _actionApplicationQuit = "Application Quit";
        private const string _actionAccessedNavHandle = "Accessed Nav Handle";
        private const string _actionAccessedAudioIcon = "Accessed Audio Icon";
        private const string _actionAccessedDiscovery = "Accessed Discovery";
        private const string _actionCreatureLassoed = "Creature Lassoed";
        private const string _actionDippedUnderwater = "Dipped Underwater";
        private const string _actionToggledSubtitles = "Toggled Subtitles";
        private const string _actionToggledVO = "Toggled VO";

        /// <summary>
        /// Events sent without a value pass int.MinValue as the value.
        /// </summary>
        private static void TrackEvent(string action, string label, int value = int.MinValue)
        {
            _preloadedTracking.TrackEvent(_categoryLiveOps, action, label, value);
        }

        // Tracking Google Analytics App ID
        private const string _trackingIDAppDev = "UA-00000000-0";
        private const string _trackingIDAppProd = "UA-00000000-0";
    }
}
