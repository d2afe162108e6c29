/*
 * Coordinates a group of otters through two timed cycles once the hero otter reports its arrival.
 * The surface cycle sends a random otter up, and the approach cycle sends one toward the player.
 * Each cycle waits for the chosen otter to report back through its callback, then counts down its
 * configured delay before picking again. The controller also hands out urchin animation targets
 * and locks generic search points until they are unlocked. Game events disperse the group, start
 * the urchin grab and switch the approach cycle on or off.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace jalmebex.earth
{
    public class OtterGroupController : MonoBehaviour
    {
        /// <summary>
        /// Set only by the start-urchin-hunt event; nothing in this class clears it.
        /// </summary>
        public bool UrchinGrabStarted
        {
            get { return _urchinGrabStarted; }
        }

        public bool UrchinGrabSequenceActive
        {
            get { return _urchinGrabSequenceActive; }
            set { _urchinGrabSequenceActive = value; }
        }

        public bool ApproacherEnabled
        {
            get { return _approacherEnabled; }
        }

        [SerializeField]
        private AIOtter[] _otters;

        [SerializeField]
        private float _timeBetweenSurfaceCycles = 2f;

        [SerializeField]
        private float _timeBetweenApproachCycles = 10f;

        [SerializeField]
        private CannedAnimTarget[] _urchinPoints;

        [SerializeField]
        private Transform[] _genericUrchinSearchPoints;

        [SerializeField]
        private string _eventDisperse;
        
        [SerializeField]
        private string _eventStartUrchinHunt;

        [SerializeField]
        private string _eventEnableApproacher;

        [SerializeField]
        private string _eventDisableApproacher;

        private List<CannedAnimTarget> _availableUrchinPoints;

        private int _numGenericUrchinSearchPoints;
        private bool[] _lockedGenericUrchinSearchPoints;

        /// <summary>
        /// Starts true, so the surface cycle stays idle until OnOtterReturnedFromDive (called on
        /// the hero's arrival) clears it.
        /// </summary>
        private bool _waitingForOtterToReturnFromSurface = true;
        /// <summary>
        /// Starts false with a zero wait, so an approach is attempted on the first frame after the
        /// hero arrives.
        /// </summary>
        private bool _waitingForOtterToReturnFromApproach;
        private float _waitBetweenSurfaceCyclesTime;
        private float _waitBetweenApproachCyclesTime;

        private bool _urchinGrabStarted;
        private bool _urchinGrabSequenceActive;
        
        /// <summary>
        /// Lets the hero be chosen for the first approach only; after a successful pick, later
        /// approaches exclude the hero.
        /// </summary>
        private bool _firstTimeApproach;

        private bool _started;
        private bool _dispersed;
        private bool _approacherEnabled;

        private AIOtter _lastSentToSurface;
        private AIOtter _lastApproached;

        private void Awake()
        {
            // Set up the otters
            foreach (var otter in _otters)
                otter.SetGroupController(this);

            // Prepare the urchin point list
            _availableUrchinPoints = new List<CannedAnimTarget>();

            // Read the urchin point array into the urchin point list
            foreach (var p in _urchinPoints)
                _availableUrchinPoints.Add(p);

            // Set up the array of generic urchin points
            _numGenericUrchinSearchPoints = _genericUrchinSearchPoints.Length;
            // Lock flags run parallel to _genericUrchinSearchPoints by index.
            _lockedGenericUrchinSearchPoints = new bool[_numGenericUrchinSearchPoints];
            for (int i = 0; i < _numGenericUrchinSearchPoints; i++)
            {
                _lockedGenericUrchinSearchPoints[i] = false;
            }

            // Register listeners
            GameEventManager.Instance.TryRegisterListener(_eventDisperse, Disperse);
            GameEventManager.Instance.TryRegisterListener(_eventStartUrchinHunt, StartUrchinGrab);
            GameEventManager.Instance.TryRegisterListener(_eventEnableApproacher, EnableApproacher);
            GameEventManager.Instance.TryRegisterListener(_eventDisableApproacher, DisableApproacher);

            _started = false;
            _firstTimeApproach = true;
            _approacherEnabled = true;
        }

        private void OnDestroy()
        {
            // Unregister listeners
            GameEventManager.Instance.UnregisterListenerObjectFromAllEvents(this);
        }

        /// <summary>
        /// Counts the hero as returned from a dive, so the surface countdown starts with the hero
        /// as the otter to skip. Tells every other otter the player arrived, then sets _started,
        /// which unblocks Update.
        /// </summary>
        public void OnHeroOtterArrived(AIOtter otter)
        {
            OnOtterReturnedFromDive(otter);

            foreach (var o in _otters)
            {
                if (o != otter)
                    o.OnPlayerArrived();
            }

            _started = true;
        }

        /// <summary>
        /// Records the returning otter so the next surface pick skips it, and restarts the delay.
        /// With the default 2 s, the next otter goes up about 2 s later if one qualifies.
        /// </summary>
        public void OnOtterReturnedFromDive(AIOtter otter)
        {
            _lastSentToSurface = otter;
            _waitBetweenSurfaceCyclesTime = _timeBetweenSurfaceCycles;
            _waitingForOtterToReturnFromSurface = false;
        }

        /// <summary>
        /// Restarts the approach countdown; with the default 10 s, the next approach is tried about
        /// 10 s after this call.
        /// </summary>
        public void OnOtterReturnedFromPlayerApproach(AIOtter otter)
        {
            _lastApproached = otter;
            _waitBetweenApproachCyclesTime = _timeBetweenApproachCycles;
            _waitingForOtterToReturnFromApproach = false;
        }

        /// <summary>
        /// Sets _dispersed, which stops Update for good, since no event clears it.
        /// </summary>
        private void Disperse()
        {
            foreach (var otter in _otters)
                otter.GoAway();

            _dispersed = true;
        }

        private void StartUrchinGrab()
        {
            _urchinGrabStarted = true;
        }

        private void EnableApproacher()
        {
            _approacherEnabled = true;
        }

        private void DisableApproacher()
        {
            _approacherEnabled = false;
        }

        private void Update()
        {
            // Nothing runs before the hero arrives or after the group disperses.
            if (_dispersed || !_started)
                return;

            float dt = Time.deltaTime;

            /**** Pop surface cycle ****/
            if (!_waitingForOtterToReturnFromSurface)
            {
                _waitBetweenSurfaceCyclesTime -= dt;
                // If no otter qualifies, the wait stays expired and the pick is retried on every
                // frame.
                if (_waitBetweenSurfaceCyclesTime <= 0)
                {
                    // Skips the last otter sent up, urchin eaters and otters approaching the
                    // player, and needs the interact state; the hero may be chosen.
                    AIOtter nextOtter = PickRandomOtter(_lastSentToSurface, false, false, true, true, false);
                    if (nextOtter != null)
                    {
                        nextOtter.SendToSurface();
                        _waitingForOtterToReturnFromSurface = true;
                    }
                }
            }

            /**** Player-approach cycle ****/
            if (!_waitingForOtterToReturnFromApproach && _approacherEnabled)
            {
                _waitBetweenApproachCyclesTime -= dt;
                // The countdown keeps running while following is prevented, so the pick happens on
                // the first frame the beam allows it.
                if (_waitBetweenApproachCyclesTime <= 0 && !PlayerRig.Instance.SelectorBeam.PreventFollow)
                {
                    // Excludes urchin eaters and current approachers, and needs the interact state
                    // and a z at least 1 unit ahead of the camera; the hero is allowed only on the
                    // first approach.
                    AIOtter nextApproacher = PickRandomOtter(null, false, false, _firstTimeApproach, true, true);
                    if (nextApproacher != null)
                    {
                        nextApproacher.SendToApproachPlayer();
                        _waitingForOtterToReturnFromApproach = true;
                        _firstTimeApproach = false;
                    }
                }
            }
        }

        /// <summary>
        /// Filters the otters by the flags, skipping null entries, and returns one at random, or
        /// null if none pass. For the camera test with the camera at z 3.5 the limit is 4.5, so an
        /// otter at z 5 passes; with the camera at z 4.2 the limit is 5.2 and the same otter is
        /// skipped.
        /// </summary>
        private AIOtter PickRandomOtter(AIOtter exclude = null, bool includeUrchinEater = true, bool includeApproacher = true, bool includeHero = true, bool onlyInteractable = false, bool onlyInFrontOfCamera = false)
        {
            float minCameraZ = PlayerRig.Instance.CameraTransform.position.z + 1f;

            List<AIOtter> list = new List<AIOtter>();
            foreach (var otter in _otters)
            {
                if (otter == exclude || otter == null)
                    continue;

                if (otter.IsUrchinEater && !includeUrchinEater)
                    continue;

                if (otter.IsApproachingPlayer && !includeApproacher)
                    continue;

                if (otter.IsHero && !includeHero)
                    continue;

                if (!otter.IsInInteractWithPlayerState && onlyInteractable)
                    continue;

                if (onlyInFrontOfCamera && otter.transform.position.z < minCameraZ)
                    continue;

                list.Add(otter);
            }

            // The integer Random.Range excludes its upper bound, so the index is always within the
            // list.
            if (list.Count > 0)
                return list[UnityEngine.Random.Range(0, list.Count)];
            else
                return null;
        }

        public bool AreAnyUrchinPointsAvailable()
        {
            return _availableUrchinPoints.Count >= 1;
        }

        /// <summary>
        /// Returns a random available point, or null when none remain. By default the point is
        /// removed from the list; this class never puts points back, so each one is handed out at
        /// most once.
        /// </summary>
        public CannedAnimTarget PickRandomUrchinPoint(bool makeUnavailable = true)
        {
            int numAvailable = _availableUrchinPoints.Count;
            if (numAvailable <= 0)
                return null;

            int index = UnityEngine.Random.Range(0, numAvailable);
            CannedAnimTarget p = _availableUrchinPoints[index];

            if (makeUnavailable)
                _availableUrchinPoints.RemoveAt(index);

            return p;
        }

        /// <summary>
        /// Places a probe 2 units ahead of tr along its horizontal facing. It then picks the
        /// nearest unlocked point that is level with or below the probe, at least slightly in front
        /// of it and within 10 units. The chosen point is locked and returned, or null is returned
        /// if none fit.
        /// </summary>
        public Transform PickBestUrchinSearchPoint(Transform tr)
        {
            float minDot = -0.4f;
            float minForwardDot = 0.1f;
            float maxDist = 10f;
            float infrontDist = 2f;

            Vector3 posTr = tr.position;
            Vector3 forwardTr = tr.forward;
            Vector3 cropForwardTr = forwardTr;
            cropForwardTr.y = 0;
            // If tr faces straight up or down, the flattened forward is zero and stays zero after
            // normalizing. Every forward dot is then 0, below 0.1, so every point is rejected.
            cropForwardTr = cropForwardTr.normalized;

            posTr += cropForwardTr * infrontDist;

            // Pick closest valid
            Transform pick = null;
            float closestMagSqr = Mathf.Infinity;
            int pickIndex = -1;
            for (int i = 0; i < _numGenericUrchinSearchPoints; i++)
            {
                Transform p = _genericUrchinSearchPoints[i];
                Vector3 posP = p.position;

                if (_lockedGenericUrchinSearchPoints[i])
                    continue;

                /**** Calculate dot ****/
                Vector3 dirP = (posP - posTr).normalized;
                // Because dirP is unit length, its y is the sine of the elevation. A limit of -0.4
                // allows points down to about 24 degrees below the probe, and any point above the
                // probe is rejected.
                float dot = dirP.y;
                if (dot < minDot || dot > 0)
                    continue;

                Vector3 cropDirP = dirP;
                cropDirP.y = 0;
                cropDirP = cropDirP.normalized;

                // A dot of at least 0.1 keeps points within about 84 degrees of the horizontal
                // facing.
                if (Vector3.Dot(cropDirP, cropForwardTr) < minForwardDot)
                    continue;

                // Clamp distance
                if ((posP - posTr).sqrMagnitude > maxDist * maxDist)
                    continue;

                // Done all this, now check if it's the closest
                float sqrMag = (posP - posTr).sqrMagnitude;
                if (sqrMag < closestMagSqr)
                {
                    pick = p;
                    closestMagSqr = sqrMag;
                    pickIndex = i;
                }
            }

            if (pick != null)
                _lockedGenericUrchinSearchPoints[pickIndex] = true;

            return pick;
        }

        /// <summary>
        /// Finds tr by reference and clears its lock. A transform not in the array gives index -1,
        /// and the array access then throws.
        /// </summary>
        public void UnlockUrchinSearchPoint(Transform tr)
        {
            int index = Array.IndexOf<Transform>(_genericUrchinSearchPoints, tr);
            _lockedGenericUrchinSearchPoints[index] = false;
        }
    }
}
