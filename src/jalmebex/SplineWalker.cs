/*
 * Moves its object along a BezierSpline in one of two ways. Without fixedSpeed, BasicFollow
 * advances progress from 0 to 1 by elapsed time over duration and handles Once, Loop or reversing
 * at the end. With fixedSpeed, Animate caps each frame's travel at a distance set by the speed
 * settings and an acceleration factor, shrinking the progress step until the point fits that cap.
 * FindEaseOut meanwhile walks backward from the end at the same speed to find where braking must
 * begin. Finishing a Once run on the object named PlayerRig makes RouteManager enable the next
 * route.
 */
using UnityEngine;

namespace jalmebex {
    public class SplineWalker : MonoBehaviour
    {
        public BezierSpline spline;
        public float speedMultiplier = 1;
        public float duration = 1f;
        public bool autoplay = false;
        public float delayPlay = 0;
        /// <summary>
        /// Factor from 0 to 1 that scales each frame's travel distance; it rises during ease-in and
        /// falls during braking.
        /// </summary>
        private float _acceleration = 1;
        private AccelerationMode _accelerationMode;
        /// <summary>
        /// Starts true, so nothing moves until AttachToSpline or Play clears it.
        /// </summary>
        private bool _motionComplete = true;
        private BezierSpline _attachedSpline;
        private float _easeIn;
        private float _easeOut;
        private float _accelerationCounter = 0;
        private float _accelerationCounterEaseOut = 0;
        private float _accelerationEaseOut = 0;
        /// <summary>
        /// Progress at which Animate starts braking; it stays 1 until FindEaseOut stores the point
        /// it found.
        /// </summary>
        private float _startEaseOutAt = 0;
        private float _progress = 0;
        /// <summary>
        /// Progress of the backward walk in FindEaseOut, which starts at the spline end.
        /// </summary>
        private float _progressEaseOut = 1;
        /// <summary>
        /// Position reached by the backward walk; AttachToSpline sets it to the spline end when
        /// ease-out is used.
        /// </summary>
        private Vector3 _endPos;
        private Vector3 _oldPos;
        private Vector3 _oldPosEaseOut;
        /// <summary>
        /// Switched on and off by control point modes; while it is set, Step resumes continuous
        /// play and Stop is ignored.
        /// </summary>
        private bool _autoComplete = false;
        private bool _calculatedEaseOut = false;
        private bool _allowAnimation = false;
        private bool _goingForward = true;
        /// <summary>
        /// Last value from spline.GetPointIndex, so control point flags are handled only when that
        /// value changes.
        /// </summary>
        private int _pointIndex = 0;
        public bool fixedSpeed = false;
        public SplineWalkerMode mode;
        public bool lookForward = false;
        private Transform _myTransform;
        private bool _isPlayerRig;

        public bool MotionComplete
        {
            get
            {
                return _motionComplete;
            }
        }

        // Use this for initialization
        void Start()
        {
            _myTransform = transform;
            _oldPos = new Vector3(0, 0, 0);
            _endPos = new Vector3(0, 0, 0);
            if (spline != null)
            {
                AttachToSpline(spline);
            }

            // With autoplay and no delay, play starts at once; a positive delay is counted down in
            // Update, and a negative one never starts play.
            if (autoplay)
            {
                if (delayPlay == 0)
                {
                    Play();
                }
            }

            _isPlayerRig = gameObject.name == "PlayerRig";

            
           
        }


        public void Play()
        {
            // Without a spline nothing changes, so Update keeps ignoring the walker.
            if (spline != null)
            {
                _allowAnimation = true;
                _motionComplete = false;
            }
        }

        public void Step()
        {
            // With auto-complete on, Step resumes continuous play; otherwise it runs exactly one
            // Update with animation forced on and then restores the previous flag, so the walker
            // moves by one frame's worth.
            if (_autoComplete == true)
            {
                Play();
            }
            else
            {
                bool oldAllowAnimtion = _allowAnimation;
                _allowAnimation = true;
                Update();
                _allowAnimation = oldAllowAnimtion;
            }
        }

        public void Stop()
        {
            // While auto-complete is on, a stop request cannot interrupt the run.
            if (_autoComplete == false)
            {
                _allowAnimation = false;
            }
        }

        public void AttachToSpline(BezierSpline spline)
        {
            // Attaching the same spline again returns early, so progress and easing are not reset.
            if(_attachedSpline == spline)
            {
                return;
            }
            // Snaps to the start of the spline; this relies on _myTransform having been cached in
            // Start.
            _myTransform.position = spline.GetPoint(0);
            _attachedSpline = spline;
            _pointIndex = 0;
            if (!CameraConfig.AllowEasing){
                _easeIn = _easeOut = 0;
            }

            this.spline = spline;
            _motionComplete = false;
                // Reset after the easing check above; the spline's easing below is taken only while
                // easing is allowed.
                _startEaseOutAt = 1;
                _accelerationMode = AccelerationMode.None;
                _easeIn = 0;
                _easeOut = 0;
                _progress = 0;
                _progressEaseOut = 1;
                _accelerationCounter = 0;
                _accelerationCounterEaseOut = 0;
                _acceleration = 1;
                _accelerationEaseOut = 1;

            // With ease-in, acceleration starts at 0 so the walker creeps away from the start.
            if(spline.EaseIn > 0 && CameraConfig.AllowEasing)
            {
                _accelerationMode = AccelerationMode.EaseIn;
                _easeIn = spline.EaseIn;
                _acceleration = 0;
            }
            // Braking is planned from the spline end; FindEaseOut begins its backward walk at
            // _endPos.
            if(spline.EaseOut > 0 && CameraConfig.AllowEasing)
            {
                _calculatedEaseOut = false;
                _easeOut = spline.EaseOut;
                _endPos = spline.GetPoint(1f);
                _accelerationEaseOut = 0;
            }
            if(fixedSpeed)
            {
                // Duration is length over speed with a factor of 5, e.g. length 100, speed 2,
                // both multipliers 1 gives 10 seconds.
                duration = spline.curveLength / (speedMultiplier * CameraConfig.SpeedMultiplier * spline.Speed * 5);
            }
        }

        // Update is called once per frame
        void Update() {

            // Counts the start delay down; a delayPlay of 0.5 at 60 frames per second starts play
            // after about 30 frames.
            if (delayPlay > 0)
            {
                delayPlay -= Time.deltaTime;
                if (delayPlay <= 0)
                {
                    Play();
                }
            }

            if (!_motionComplete && _allowAnimation)
            {
              

                // Ease-out planning runs alongside Animate, one backward step per frame, until the
                // braking point is known.
                if (fixedSpeed)
                {
                    Animate();
                    if (_easeOut > 0 && _calculatedEaseOut == false)
                    {
                        FindEaseOut();
                    }

                }
                else
                {
                    BasicFollow();

                }
            }
        }

        void BasicFollow()
        {
           
            if (_goingForward == true)
            {
                // With a duration of 4 and a deltaTime of 0.02, this adds 0.005 per frame.
                _progress += Time.deltaTime / duration;
                if (_progress > 1f)
                {
                    if(mode == SplineWalkerMode.Once)
                    {
                        _progress = 1f;
                    }
                    else if (mode == SplineWalkerMode.Loop)
                    {
                        // Loop keeps the overshoot, so 1.03 becomes 0.03.
                        _progress -= 1f;
                    }
                    else
                    {
                        // Any other mode reflects the overshoot, so 1.03 becomes 0.97, and turns
                        // back; on the way back, a negative value is reflected the same way.
                        _progress = 2f - _progress;
                        _goingForward = false;
                    }
                }
            }
            else
            {
                _progress -= Time.deltaTime / duration;
                if (_progress < 0f)
                {
                    _progress = -_progress;
                    _goingForward = true;
                }
            }



            Vector3 position = spline.GetPoint(_progress);
            _myTransform.position = position;
            if (lookForward)
            {
                _myTransform.LookAt(position + spline.GetDirection(_progress));
            }
            
        }

        void Animate()
        {
            // Ease-in raises acceleration in a straight line until _easeIn seconds have passed,
            // then holds it at 1; with _easeIn 2 at 60 frames per second, each frame adds about
            // 1/120.
            if (_accelerationMode == AccelerationMode.EaseIn)
            {
                if (_accelerationCounter < _easeIn)
                {
                    _accelerationCounter += Time.deltaTime;
                    _acceleration += Time.deltaTime * 1f / _easeIn;
                }
                else
                {
                    _acceleration = 1;
                    _accelerationMode = AccelerationMode.None;
                }
            }

            // Once progress reaches the braking point, braking starts from full acceleration; with
            // no ease-out the threshold stays at 1.
            if (_progress >= _startEaseOutAt && _accelerationMode != AccelerationMode.EaseOut)
            {
                _accelerationMode = AccelerationMode.EaseOut;
                _acceleration = 1;
            }

            // Braking lowers acceleration only in Once mode, by 1/_easeOut per second, and never
            // below 0.
            if (_accelerationMode == AccelerationMode.EaseOut && mode == SplineWalkerMode.Once)
            {
                _acceleration = Mathf.Max(_acceleration - Time.deltaTime * 1f / _easeOut, 0f);
            }


            // This is a first guess at the progress step from duration; the loop below shrinks it
            // to keep within the distance cap.
            float progressIncrease = Time.deltaTime / duration;
            _progress += progressIncrease;
            // Reaching the end, or braking to a stop, in Once mode finishes the motion and, for the
            // rig, enables the next route.
            if ((_progress > 1f || (_accelerationMode == AccelerationMode.EaseOut && _acceleration <= 0f)) && mode == SplineWalkerMode.Once && !_motionComplete)
            {
                _progress = 1f;
                _motionComplete = true;
                if (_isPlayerRig)
                {
                   
                    RouteManager.Instance.NextRoute();


                }
            }

            var point = spline.GetPoint(_progress);
            // The cap is measured from this position held before the move.
            _oldPos = _myTransform.localPosition;



            float oldProgress = _progress;
            float maxDistance = 0;
            // A positive SpeedOverride replaces the spline speed and both multipliers; either way
            // acceleration scales the distance, so speed 3, multipliers 1, deltaTime 0.02 and
            // acceleration 0.5 give 0.03.
            if (CameraConfig.SpeedOverride>0)
            {
                maxDistance = CameraConfig.SpeedOverride * Time.deltaTime * _acceleration;
            }
            else
            {
                maxDistance = spline.Speed * Time.deltaTime * speedMultiplier * CameraConfig.SpeedMultiplier * _acceleration;
            }


            // Each pass pulls progress back by half of what remains of this frame's advance, so an
            // advance of 0.01 becomes 0.005, then 0.0025, until the point lies within maxDistance
            // of _oldPos or 1000 passes are done. oldProgress keeps the value before the last pull
            // back, the last one still beyond the cap.
            for (int i = 0; Vector3.Distance(point, _oldPos) > maxDistance && i < 1000; i++)
            {
                oldProgress = _progress;

                progressIncrease *= 0.5f;

                _progress -= progressIncrease;

                // A value below zero wraps back into the 0 to 1 range.
                if (_progress < 0)
                {
                    _progress += 1;
                }

                point = spline.GetPoint(_progress);
            }

            // Control point flags are read only when oldProgress reaches a new point index;
            // AutoComplete turns auto-complete on, while CancelAutoComplete turns it off and stops
            // the walker.
            if (_pointIndex != spline.GetPointIndex(oldProgress))
            {
                _pointIndex = spline.GetPointIndex(oldProgress);
                if (spline.GetControlPointAutoComplete(_pointIndex) == AutoCompleteMode.AutoComplete)
                {
                    _autoComplete = true;
                }
                if (spline.GetControlPointAutoComplete(_pointIndex) == AutoCompleteMode.CancelAutoComplete)
                {
                    _autoComplete = false;
                    Stop();
                }
            }

            // The object moves exactly maxDistance toward the point at oldProgress, so each
            // frame's travel equals the cap; if that point equals _oldPos, the normalized vector
            // is zero and the object stays put.
            point = spline.GetPoint(oldProgress);
            Vector3 increase = point - _oldPos;

            increase = increase.normalized;
            increase *= maxDistance;

            point = _oldPos + increase;

            _myTransform.position = point;
            if (lookForward)
            {
                _myTransform.LookAt(point + spline.GetDirection(oldProgress));
            }

            // Only the fractional part is kept, so 1.25 becomes 0.25; in Once mode progress was
            // already clamped to 1.
            if (_progress > 1f)
            {
                _progress -= (int)_progress;
            }
        }

       
        /// <summary>
        /// Walks backward from the spline end, one step per frame, to find where braking must
        /// begin.
        /// </summary>
        void FindEaseOut()
        {
            // The backward walk speeds up the way Animate slows down during braking, run in
            // reverse; after _easeOut seconds the result is marked as calculated.
            if (_accelerationCounterEaseOut < _easeOut)
            {
                _accelerationCounterEaseOut += Time.deltaTime;
                _accelerationEaseOut += Time.deltaTime * 1f / _easeOut;
            }
            else
            {
                _accelerationEaseOut = 1;
                _calculatedEaseOut = true;
            }


            float progressIncrease = Time.deltaTime / duration;
            _progressEaseOut -= progressIncrease;
            // If the backward walk reaches the start, it clamps at 0 and ends the motion.
            if (_progressEaseOut < 0f)
            {
                _progressEaseOut = 0f;
                _motionComplete = true;
            }

            var point = spline.GetPoint(_progressEaseOut);
            // Each step is measured from the last backward position, which starts at the spline
            // end.
            _oldPosEaseOut = _endPos; 



            float oldProgress = _progressEaseOut;
            float maxDistance = 0;
            if (CameraConfig.SpeedOverride > 0)
            {
                maxDistance = CameraConfig.SpeedOverride * Time.deltaTime * _accelerationEaseOut;
            }
            else
            {
                maxDistance = spline.Speed * Time.deltaTime * speedMultiplier * CameraConfig.SpeedMultiplier * _accelerationEaseOut;
            }

            // This mirrors the loop in Animate but moves forward, halving the step up to 10000
            // times until the point lies within maxDistance of _endPos.
            for (int i = 0; Vector3.Distance(point, _oldPosEaseOut) > maxDistance && i < 10000; i++)
            {
                oldProgress = _progressEaseOut;

                progressIncrease *= 0.5f;

                _progressEaseOut += progressIncrease;
                point = spline.GetPoint(_progressEaseOut);
            }

            point = spline.GetPoint(oldProgress);
            Vector3 increase = point - _oldPosEaseOut;

            increase = increase.normalized;
            increase *= maxDistance;

            point = _oldPosEaseOut + increase;
            // The walk advances by exactly maxDistance toward the point at oldProgress.
            _endPos = point;
            // When the walk is done, the progress it reached becomes the braking point that
            // Animate compares against.
            if (_calculatedEaseOut)
            {
                _startEaseOutAt = oldProgress;
            }
        }
    }
}
