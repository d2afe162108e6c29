/*
 * Drives a hand-held selection beam each frame: it smooths the hand's forward direction into a
 * beam, casts a ray from the rig camera through a dot a fixed distance along that beam, and tracks
 * which InteractiveObject is hovered, cursor-locked or auto-locked. Init must run before
 * LateUpdate, since it creates the dot, cursor and middle-point objects that LateUpdate moves.
 * Lock state is set from outside through LockCursorToObject, UnlockCursor, AutoLockObject and
 * ReleaseAutoLock. LateUpdate reads that state to place the cursor, pick its animator state, draw
 * a curved line to a locked object and show or hide the laser. Other code queries the beam
 * geometry through the point and push-beam helpers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using jalmebex.earth;

namespace jalmebex
{
    public class SelectorBeam : MonoBehaviour
    {
        #region Statics

        public float RayScanRange
        {
            get { return _rayScanRange; }
            set { _rayScanRange = value; }
        }

        public float PushBeamScanRange
        {
            get { return _pushBeamScanRange; }
        }

        public Vector3 BeamStartPoint { get { return _beamStartPoint; } }

        public Vector3 DotPoint { get { return _dotPoint; } }

        public Transform CursorTransform { get { return _cursorObj.transform; } }

        public Vector3 BeamDirection { get { return _beamDirection; } }

        public Vector3 RayStartPoint { get { return _rayStartPoint; } }

        public Vector3 RayEndPoint { get { return _rayEndPoint; } }

        public Vector3 RayHitPoint { get { return _rayHitPoint; } }

        public Vector3 RayDirection { get { return _rayDirection; } }

        public Vector3 PushBeamEndPoint { get { return _pushBeamEndPoint; } }

        /// <summary>
        /// Cursor lock takes precedence over auto lock; null when neither is set.
        /// </summary>
        public InteractiveObject LockedObject
        {
            get
            {
                return _cursorLockedObject ?? _autoLockedObject;
            }
        }

        /// <summary>
        /// Returns LockedObject only once more than one second has passed since the last
        /// LockCursorToObject call. AutoLockObject does not touch that timestamp, so an auto-locked
        /// object is judged ready by the last cursor lock time, which starts at 0.
        /// </summary>
        public InteractiveObject LockedAndReadyObject
        {
            get
            {
                if (_timeLockedAt < Time.time - 1.0f)
                {
                    return LockedObject;
                }
                else
                {
                    return null;
                }
            }
        }

        public InteractiveObject CursorLockedObject
        {
            get
            {
                return _cursorLockedObject;
            }
        }

        public InteractiveObject AutoLockedObject
        {
            get { return _autoLockedObject; }
        }

        public bool PreventFollow
        {
            get { return _preventFollow; }
            set { _preventFollow = value; }
        }

        public Material SolidMaterial
        {
            get { return _solidMaterial; }
            set { _solidMaterial = value; }
        }

        public Material DottedLineMaterial
        {
            get { return _dottedLineMaterial; }
            set { _dottedLineMaterial = value; }
        }

        public float MidArc
        {
            get { return _midArc; }
            set { _midArc = value; }
        }

        public float BendScale
        {
            get { return _bendScale; }
            set { _bendScale = value; }
        }

        #endregion

        #region SeriealizableFields

        [SerializeField]
        private GameObject _dotPrefab;

        [SerializeField]
        private GameObject _cursorPrefab;

        [SerializeField]
        private Material _solidMaterial;

        [SerializeField]
        private Material _dottedLineMaterial;

        [SerializeField]
        private float _dotRange = 3.0f;

        [SerializeField]
        private float _rayStartOffset = 0.1f;   // to prevent detect own collider

        /// <summary>
        /// The push region is a capsule along the beam; LateUpdate places its end point range plus
        /// radius along the beam, so the far cap reaches the full scan range.
        /// </summary>
        [SerializeField]
        private float _pushBeamScanRange = 20.0f;

        [SerializeField]
        private float _pushBeamRadius = 0.5f;

        /// <summary>
        /// DrawLine puts the line's bend control point this fraction of the way from hand to
        /// target, then pulls it toward the dot by _bendScale of the remaining offset.
        /// </summary>
        [SerializeField]
        private float _midArc = 0.333f;

        [SerializeField]
        private float _bendScale = 0.1f;

        #endregion

        #region ProtectedFields

        /// <summary>
        /// Initial ray length comes from Config; RayScanRange can change it at run time, and
        /// LateUpdate uses it both as the raycast distance and to place _rayEndPoint.
        /// </summary>
        private float _rayScanRange = Config.SelectorBeamScanRange;

        #endregion

        #region PrivateFields

        private Transform _transform;
        private Vector3 _beamStartPoint;
        private Vector3 _dotPoint;
        private Vector3 _beamDirection;
        private Vector3 _rayStartPoint;
        private Vector3 _rayEndPoint;
        private Vector3 _rayHitPoint;
        private Vector3 _rayDirection;
        private Vector3 _pushBeamEndPoint;

        private LineRenderer _lineRenderer;
        private Color _lineColour = new Color(1, 1, 1, 0.5f);

        /// <summary>
        /// _lastInteractiveObject received OnBeamOver last frame, so a change can send it
        /// OnBeamOff. _lastCursorLockedObject remembers the most recent object hit by the ray or
        /// released from a cursor lock; cursor snapping and LockToLastObject use it.
        /// </summary>
        private InteractiveObject _lastInteractiveObject = null;
        private InteractiveObject _cursorLockedObject = null;
        private InteractiveObject _lastCursorLockedObject = null;
        private InteractiveObject _autoLockedObject = null;
        /// <summary>
        /// Auto-locked object saved by EnterMenu so that LeaveMenu can lock it again.
        /// </summary>
        private InteractiveObject _lockedObjectOnMenuOpen = null;

        private GameObject _dotObj;
        private Renderer _dotRenderer;
        private GameObject _cursorObj;
        private Animator _cursorAnimator;

        /// <summary>
        /// Last value written to the animator's UIStateIndex, so the parameter is set only when it
        /// changes; -1 matches the value Init writes.
        /// </summary>
        private int _oldcursorAnimParameter = -1;
        private Image _cursorImage;

        /// <summary>
        /// LateUpdate lowers this by _cursorPositionBlendRate per second, clamped at 0, while no
        /// cursor lock is held; for example, 1.0 reaches 0 after 0.5 s.
        /// </summary>
        private float _cursorPositionBlend = 0.0f;
        private const float _cursorPositionBlendRate = 2.0f;
        private Vector3 _cursorBlendStartPosition;

        private Vector3 _dotScaleLarge;
        private Vector3 _dotScaleNormal;

        /// <summary>
        /// _timeLockedAt is the Time.time of the last cursor lock. _lockedTime accumulates frame
        /// time while any lock is held and is reported by TrackUnlockedObject.
        /// </summary>
        private float _timeLockedAt = 0.0f;
        private float _lockedTime = 0.0f;

        /// <summary>
        /// Scratch transform whose position DrawLine sets as the spline's middle control point.
        /// </summary>
        private Transform _middlePoint;

        private bool _preventFollow = false;

        /// <summary>
        /// Set while a menu is open; LateUpdate then skips facing and animating the cursor.
        /// </summary>
        private bool _menuOpen = false;

        #endregion

        #region Unity Callback

        /// <summary>
        /// Must be called once before LateUpdate runs. Seeds the beam and ray state with the same
        /// formulas LateUpdate uses, so the getters hold consistent values before the first frame.
        /// </summary>
        public void Init(Transform parent)
        {
            _transform = transform;
            Vector3 originalPosition = _transform.position;
            _transform.parent = parent;

            _beamDirection = _transform.forward;
            _beamStartPoint = originalPosition;
            _dotPoint = _beamStartPoint + _beamDirection * _dotRange;

            Vector3 rigCameraPosition = PlayerRig.Instance.CameraTransform.position;
            _rayDirection = (_dotPoint - rigCameraPosition).normalized;
            _rayStartPoint = rigCameraPosition + _rayDirection * _rayStartOffset;
            _rayEndPoint = _rayStartPoint + _rayDirection * _rayScanRange;
            _rayHitPoint = _rayEndPoint;

            _lastInteractiveObject = null;
            _cursorLockedObject = null;
            _lastCursorLockedObject = null;
            _autoLockedObject = null;
            _cursorPositionBlend = 0.0f;

            // The dot is parented to this object, while the cursor stays unparented and is
            // positioned in world space each frame.
            _dotObj = GameObject.Instantiate(_dotPrefab, originalPosition, Quaternion.identity);
            _dotObj.transform.parent = _transform;
            _dotRenderer = _dotObj.GetComponentInChildren<Renderer>();
            _dotScaleNormal = _dotRenderer.transform.localScale;
            // The large scale, 1.5 times the prefab's, is used while the beam is over a UI-type
            // object.
            _dotScaleLarge = _dotScaleNormal * 1.5f;

            _cursorObj = GameObject.Instantiate(_cursorPrefab, originalPosition, Quaternion.identity);
            _cursorAnimator = _cursorObj.GetComponent<Animator>();
            _cursorAnimator.SetInteger("UIStateIndex", -1);

            // Relies on the cursor prefab having this child path with an Image; LateUpdate fades
            // that Image's material colour.
            var ring = _cursorObj.transform.Find("Canvas/UI-Ring");
            _cursorImage = ring.GetComponent<Image>();

            float cursorScale = 0.25f;
            _cursorObj.transform.localScale = Vector3.one * cursorScale;

            _middlePoint = new GameObject().transform;
            _middlePoint.parent = _transform;
            _middlePoint.localPosition = Vector3.zero;

            _preventFollow = false;

            _lineRenderer = GetComponent<LineRenderer>();
        }

        /// <summary>
        /// Order matters: beam geometry first, then the raycast and hover resolution, cursor
        /// placement, beam-over callbacks, line drawing, laser visibility, cursor animation and
        /// fade.
        /// </summary>
        private void LateUpdate()
        {
            float deltaTime = Time.deltaTime;
            
            Vector3 handDirection = base.transform.forward;
            // Each frame moves 30% toward the hand direction, so the old direction keeps 0.7^n of
            // its weight after n frames; for example, about 34% after 3 frames.
            _beamDirection = (handDirection * 0.3f + _beamDirection * 0.7f).normalized;
            _beamStartPoint = base.transform.position;
            _dotPoint = _beamStartPoint + _beamDirection * _dotRange;

            _pushBeamEndPoint = _beamStartPoint + _beamDirection * (_pushBeamScanRange + _pushBeamRadius);

            // The ray starts at the camera, not the hand, and passes through the dot, so the
            // selection matches what lies visually behind the dot.
            Vector3 rigCameraPosition = PlayerRig.Instance.CameraTransform.position;
            _rayDirection = (_dotPoint - rigCameraPosition).normalized;
            _rayStartPoint = rigCameraPosition + _rayDirection * _rayStartOffset;
            _rayEndPoint = _rayStartPoint + _rayDirection * _rayScanRange;

            RaycastHit hit;
            int layerMask = App.Instance.GetSelectorBeamLayerMask();
            // Trigger colliders are ignored, and only layers in the mask from App can be hit.
            bool rayHit = Physics.Raycast(_rayStartPoint, _rayDirection, out hit, _rayScanRange, layerMask, QueryTriggerInteraction.Ignore);

            // On a miss the hit point falls back to the end of the ray.
            _rayHitPoint = rayHit ? hit.point : _rayEndPoint;
            _dotObj.transform.position = _dotPoint;

            // Resolves the hit collider to an InteractiveObject through ObjectUtil. A new hit is
            // remembered in _lastCursorLockedObject, so the cursor can stay snapped to it after
            // the ray leaves it.
            InteractiveObject interactiveObject = rayHit ? ObjectUtil.GetEnabledComponentInParent<InteractiveObject>(hit.collider) : null;
            if (interactiveObject && interactiveObject != _lastCursorLockedObject)
            {
                _lastCursorLockedObject = interactiveObject;
            }

            // While the remembered object is Default or LassoableUI, the hit point snaps to its
            // lock-on point even if the ray has moved off it; the block below overrides this when
            // the ray hits such an object this frame.
            if (_lastCursorLockedObject)
            {
                if (_lastCursorLockedObject.InteractiveObjectType == InteractiveObjectType.Default ||
                    _lastCursorLockedObject.InteractiveObjectType == InteractiveObjectType.LassoableUI)
                {
                    _rayHitPoint = _lastCursorLockedObject.GetCursorLockOnPoint();
                }
            }

            // UI Interactive Object scale up
            _cursorObj.transform.localScale = Vector3.one * 0.25f;
            // A LassoableUI hit enlarges the cursor from 0.25 to 0.45, and a Default hit keeps the
            // 0.25 set just above.
            if (rayHit && interactiveObject != null)
            {
                if (interactiveObject.InteractiveObjectType == InteractiveObjectType.Default ||
                    interactiveObject.InteractiveObjectType == InteractiveObjectType.LassoableUI)
                {
                    _rayHitPoint = interactiveObject.GetCursorLockOnPoint();
                    float scaleUp = 0f;
                    if ( interactiveObject.InteractiveObjectType == InteractiveObjectType.LassoableUI) {
                        scaleUp = 0.2f;
                    }
                    _cursorObj.transform.localScale = Vector3.one * (0.25f+scaleUp);
                }
            }

            // An object that refuses interaction still sets the snapped hit point above but is not
            // treated as hovered.
            if (interactiveObject != null && !interactiveObject.CanInteract)
            {
                interactiveObject = null;
            }

            // While auto-locked, hovering is suppressed so that the auto-locked object alone
            // drives the cursor and line.
            if (_autoLockedObject != null)
            {
                interactiveObject = null;
            }

            if ((_cursorLockedObject != null) ||(_autoLockedObject != null))
            {
                _lockedTime += deltaTime;
            }

            // Without a cursor lock the cursor follows the hit point only while an object is
            // hovered and otherwise stays put. While the blend is above 0 and the hovered object
            // is the one last released, the cursor holds the position recorded on lock or unlock.
            if (_cursorLockedObject == null)
            {
                if (_cursorPositionBlend > 0.0f)
                {
                    _cursorPositionBlend = Mathf.Max(_cursorPositionBlend - _cursorPositionBlendRate * deltaTime, 0.0f);

                    if (interactiveObject != null && interactiveObject == _lastCursorLockedObject)
                    {
                        _cursorObj.transform.position = _cursorBlendStartPosition;
                    }
                    else if (interactiveObject != null)
                    {
                        _cursorObj.transform.position = _rayHitPoint;
                        _cursorPositionBlend = 0.0f;
                    }
                }
                else if (interactiveObject != null)
                {
                    _cursorObj.transform.position = _rayHitPoint;
                }
            }
            else
            {
                // Non-UI locked objects pin the cursor to their lock-on point, while UI locked
                // objects let it follow the ray's hit point.
                if (!_cursorLockedObject.IsUI)
                {
                    Vector3 cursorPoint = _cursorLockedObject.GetCursorLockOnPoint();

                    if (_cursorPositionBlend < 1.0f)
                    {
                        _cursorObj.transform.position = cursorPoint;
                    }
                    else
                    {
                        _cursorObj.transform.position = cursorPoint;
                    }

                }
                else
                {
                    _cursorObj.transform.position = _rayHitPoint;
                }
            }

            // clearLine stays true only if neither lock drew a line this frame; ClearLine then
            // hides the renderer.
            bool clearLine = true;
            if (_cursorLockedObject != null)
            {
                // The cursor-locked object replaces the hovered one for the callbacks below, so it
                // keeps receiving beam-over while locked.
                interactiveObject = _cursorLockedObject;
                DrawLine(_cursorLockedObject);
                clearLine = false;
            }

            // OnBeamOff goes to the previous object when the target changes or becomes null.
            // OnBeamOver is sent only when the object does not already report IsBeamOver, which
            // avoids repeated calls.
            if (_lastInteractiveObject != null && _lastInteractiveObject != interactiveObject)
            {
                _lastInteractiveObject.OnBeamOff();
            }

            if (interactiveObject != null && !interactiveObject.IsBeamOver)
            {
                interactiveObject.OnBeamOver();
            }

            _lastInteractiveObject = interactiveObject;


            bool bigUI = false;
            if (interactiveObject != null && interactiveObject.InteractiveObjectType == InteractiveObjectType.UI)
            {
                bigUI = true;
            }

            if (bigUI)
            {
                _dotRenderer.transform.localScale = _dotScaleLarge;
            }
            else
            {
                _dotRenderer.transform.localScale = _dotScaleNormal;
            }

            // Animator state is -1 with no target or a UI-type target, 1 when hovering and 2 when
            // cursor-locked, and the block below overrides it with 3 for an auto lock. For
            // example, a Default object hovered without a lock gives 1.
            int cursorAnimParameter = interactiveObject == null ? -1 : (bigUI ? -1 : _cursorLockedObject == null ? 1 : 2);

            if (_autoLockedObject != null)
            {
                cursorAnimParameter = 3;
                _cursorObj.transform.position = _autoLockedObject.GetCursorLockOnPoint();
                // The auto-lock line is drawn only without a cursor lock, because the line was
                // already drawn to the cursor-locked object.
                if (_cursorLockedObject == null)
                {
                    DrawLine(_autoLockedObject);
                    clearLine = false;
                }
            }


            // The laser and dot show only with no lock. They are also hidden in echo mode, or
            // while the rig is scaled below 0.9 unless the game menu is showing.
            bool laserVisible = (_cursorLockedObject == null && _autoLockedObject == null);
            if ((PlayerRig.Instance.transform.localScale.x < 0.9f && !jalmebex.earth.GameMenu.isShowing) || PlayerRig.Instance.EchoMode)
            {
                laserVisible = false;
            }
            PlayerRig.Instance.SetLaserVisibility(laserVisible);
            
            if (_dotRenderer.enabled != laserVisible)
            {
                _dotRenderer.enabled = laserVisible;
            }

            // EnterMenu makes the cursor inactive, so facing and animation are skipped while a
            // menu is open.
            if (!_menuOpen)
            {
                PlayerRig.Instance.SnapOtherTransformToFaceCamera(_cursorObj.transform);
                if (_oldcursorAnimParameter != cursorAnimParameter)
                {
                    _cursorAnimator.SetInteger("UIStateIndex", cursorAnimParameter);
                    _oldcursorAnimParameter = cursorAnimParameter;
                }

                AnimateCursor(cursorAnimParameter);
            }


            if (clearLine)
            {
                ClearLine();
            }

            // Cursor opacity tracks the screen fade: a fade alpha of 0.25 sets all four channels
            // of the ring colour to 0.75, and when the fade reports Invisible the ring is fully
            // opaque.
            var screenFade = ScreenFadeManager.Instance;
            Color fadeColor = screenFade.FadeColor;
            bool invisible = screenFade.Invisible;

            float cursorF = (invisible)? 1.0f : (1.0f - fadeColor.a);

            _cursorImage.material.color = new Color(cursorF, cursorF, cursorF, cursorF);
        }
        #endregion

        #region PublicFunction

        /// <summary>
        /// Resets playback Speed to 1 every frame. For any state other than 2 it plays UI-Lasso-IN
        /// backwards at double speed and jumps to UI-Passive once within the first 5% of the clip;
        /// state 2 keeps that clip playing forwards.
        /// </summary>
        private void AnimateCursor(int cursorAnimParameter)
        {
            // allowing script to set a target UI animation by setting parameter

            _cursorAnimator.SetFloat("Speed", 1.0f);

            if (cursorAnimParameter != 2)
            {
                if (_cursorAnimator.GetCurrentAnimatorStateInfo(0).IsName("UI-Lasso-IN"))
                {
                    // this is bad, sometimes the animation is crossblending form state IN, with animation Passive, which results with a upbeat animation looping a lot
                    _cursorAnimator.SetFloat("Speed", -2.0f);

                    if (_cursorAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime < 0.05f)
                    {
                        // so act like it was just set on Passive after resetting it
                        _cursorAnimator.Play("UI-Passive");
                    }
                }
            }
        }

        /// <summary>
        /// EnterMenu and LeaveMenu switch the cursor between two layers through this.
        /// </summary>
        public void SetCursorLayer(int layer)
        {
            _cursorObj.SetLayer(layer, true);
        }

        private void ClearLine()
        {
            if (_lineRenderer != null)
            {
                _lineRenderer.enabled = false;
            }
        }

        /// <summary>
        /// Builds a curve from this object to the target's lock-on point that bows toward where the
        /// hand points. With midArc 0.333 and bendScale 0.1, a target 3 m ahead puts the control
        /// point 1 m out, moved a tenth of its offset toward the dot. Dotted material marks a
        /// cursor lock and solid an auto lock.
        /// </summary>
        private void DrawLine(InteractiveObject obj)
        {
            if (_lineRenderer == null)
            {
                return;
            }

            _lineRenderer.enabled = true;

            Vector3 beamStartPoint = _transform.position;
            Vector3 lineEndPoint = obj.GetCursorLockOnPoint();
            float lockStrength = 1.0f - Mathf.Clamp01(Vector3.Dot(_transform.forward, (lineEndPoint - beamStartPoint).normalized));

            Vector3 middlePoint = Vector3.Lerp(beamStartPoint, lineEndPoint, _midArc);
            _middlePoint.position = middlePoint + _bendScale * (DotPoint - middlePoint);

            Vector3[] drawLine = Draw3PointSpline(beamStartPoint, _middlePoint.position, lineEndPoint, _lineColour, 32, true, false, 0.01f, _autoLockedObject != null);
            _lineRenderer.positionCount = drawLine.Length;
            _lineRenderer.SetPositions(drawLine);

            if (_autoLockedObject == null)
                _lineRenderer.sharedMaterial = _dottedLineMaterial;
            else
                _lineRenderer.sharedMaterial = _solidMaterial;
        }

        /// <summary>
        /// Samples the spline at t = 1/divisions, 2/divisions and on up to 1 after the start point,
        /// so it returns divisions + 1 points; 32 divisions give 33. With 0 divisions the loop is
        /// skipped and only p0 is returned.
        /// </summary>
        private Vector3[] Draw3PointSpline(Vector3 p0, Vector3 p1, Vector3 p2, Color? col = null, int divisions = 16, bool extrapolateControlPoint = true,
          bool persist = false, float thickness = 5f, bool solid = true)
        {
            float delta = 1.0f / divisions;

            Vector3 start = p0;
            float t = delta;
            List<Vector3> points = new List<Vector3>();
            points.Add(p0);
            int i = 0;

            for (; i < divisions; i++)
            {

                Vector3 end = MathUtil.Evaluate3PointSpline(p0, p1, p2, t, extrapolateControlPoint);
                points.Add(end);

                start = end;
                t += delta;
            }

            return points.ToArray();
        }

        /// <summary>
        /// Marks the last ray-hit or released object and asks it to auto-lock; skipped while an
        /// auto lock is already held.
        /// </summary>
        public void LockToLastObject()
        {
            if (_lastCursorLockedObject != null && _autoLockedObject == null)
            {
                _lastCursorLockedObject.SetLockedDueToVoxel();
                _lastCursorLockedObject.AutoLock();
            }
        }

        /// <summary>
        /// obj must not be null. Resets both lock timers and records the cursor's position as the
        /// blend start. The rope is enabled only for non-UI objects, while UnlockCursor disables it
        /// unconditionally.
        /// </summary>
        public void LockCursorToObject(InteractiveObject obj)
        {
            _timeLockedAt = Time.time;
            _lockedTime = 0.0f;

            _cursorLockedObject = obj;
            _cursorBlendStartPosition = _cursorObj.transform.position;

            if (obj.InteractiveObjectType != InteractiveObjectType.UI)
            {
                PlayerRig.Instance.EnableRope();
            }
        }

        /// <summary>
        /// Lock time is reported here only when the released object is not also the auto-locked
        /// one, since ReleaseAutoLock reports that case. The released object becomes
        /// _lastCursorLockedObject.
        /// </summary>
        public void UnlockCursor()
        {
            if (_cursorLockedObject != _autoLockedObject && _cursorLockedObject != null)
            {
                TrackUnlockedObject(_cursorLockedObject);
            }

            _lastCursorLockedObject = _cursorLockedObject;
            _cursorLockedObject = null;

            if (_cursorObj != null)
            {
                _cursorBlendStartPosition = _cursorObj.transform.position;
            }

            PlayerRig.Instance.DisableRope();
        }

        public void AutoLockObject(InteractiveObject obj)
        {
            _autoLockedObject = obj;
        }

        /// <summary>
        /// Lock time is reported only when no cursor lock is held; otherwise UnlockCursor reports
        /// it.
        /// </summary>
        public void ReleaseAutoLock()
        {
            if (_autoLockedObject != null && _cursorLockedObject == null)
            {
                TrackUnlockedObject(_autoLockedObject);
            }

            _autoLockedObject = null;
        }

        /// <summary>
        /// Reports the accumulated lock time and then always resets it, so each lock period is
        /// reported at most once and zero time reports nothing.
        /// </summary>
        protected void TrackUnlockedObject(InteractiveObject obj)
        {
            if (obj != null && _lockedTime > 0.0f)
            {
                obj.TrackLockReleased(_lockedTime);
            }

            _lockedTime = 0.0f;
        }

        /// <summary>
        /// These helpers use the values from the last LateUpdate. Beam points run from the hand
        /// along the smoothed direction, and ray points run from the offset camera position along
        /// the ray direction.
        /// </summary>
        public Vector3 ClosestPointOnBeam(Vector3 point)
        {
            return MathUtil.ClosestPointOnLine(point, _beamStartPoint, _dotPoint);
        }

        public Vector3 PointOnBeam(float distance)
        {
            return _beamStartPoint + _beamDirection * distance;
        }

        public Vector3 ClosestPointOnRay(Vector3 point)
        {
            return MathUtil.ClosestPointOnLine(point, _rayStartPoint, _rayEndPoint);
        }

        public Vector3 PointOnRay(float distance)
        {
            return _rayStartPoint + _rayDirection * distance;
        }

        /// <summary>
        /// A point touches when its distance from the beam line is under radius + _pushBeamRadius,
        /// compared squared; radius 0.2 with 0.5 gives a limit of 0.49. The closest point must also
        /// lie between the beam start and _pushBeamEndPoint, where the two vectors oppose and their
        /// dot product is negative. Always false while the laser is hidden.
        /// </summary>
        public bool IsTouchingPushBeam(Vector3 point, float radius = 0.0f)
        {
            if (!PlayerRig.Instance.IsLaserVisible)
            {
                return false;
            }

            Vector3 closestPointOnBeam = MathUtil.ClosestPointOnLine(point, _beamStartPoint, _dotPoint);
            float distanceFromBeam = (closestPointOnBeam - point).sqrMagnitude;
            float radiusSum = radius + _pushBeamRadius;

            if (distanceFromBeam < radiusSum * radiusSum &&
                Vector3.Dot(closestPointOnBeam - _beamStartPoint, closestPointOnBeam - _pushBeamEndPoint) < 0.0f)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Uses the same test as IsTouchingPushBeam. On success result holds the vector from the
        /// point to its closest beam point, and on failure result is left unchanged.
        /// </summary>
        public bool GetVectorToPushBeamIfTouching(Vector3 point, float radius, ref Vector3 result)
        {
            if (!PlayerRig.Instance.IsLaserVisible)
            {
                return false;
            }

            Vector3 closestPointOnBeam = MathUtil.ClosestPointOnLine(point, _beamStartPoint, _dotPoint);
            float distanceFromBeam = (closestPointOnBeam - point).sqrMagnitude;
            float radiusSum = radius + _pushBeamRadius;

            if (distanceFromBeam < radiusSum * radiusSum &&
                Vector3.Dot(closestPointOnBeam - _beamStartPoint, closestPointOnBeam - _pushBeamEndPoint) < 0.0f)
            {
                result = closestPointOnBeam - point;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Skips the distance and range tests and gives the vector whenever the laser is visible.
        /// </summary>
        public bool GetVectorToPushBeam(Vector3 point, ref Vector3 result)
        {
            if (!PlayerRig.Instance.IsLaserVisible)
            {
                return false;
            }

            Vector3 closestPointOnBeam = MathUtil.ClosestPointOnLine(point, _beamStartPoint, _dotPoint);
            result = closestPointOnBeam - point;
            return true;
        }

        /// <summary>
        /// Saves and releases the auto lock before unlocking the cursor, so LeaveMenu can restore
        /// it, then hides the cursor.
        /// </summary>
        public void EnterMenu()
        {
            _menuOpen = true;

            _lockedObjectOnMenuOpen = AutoLockedObject;
            if (_lockedObjectOnMenuOpen != null)
            {
                ReleaseAutoLock();
            }

            UnlockCursor();
            SetCursorLayer(16);
            _cursorObj.SetActive(false);
        }

        /// <summary>
        /// Re-locks through the saved object's own AutoLock, then shows the cursor on its normal
        /// layer.
        /// </summary>
        public void LeaveMenu()
        {
            _menuOpen = false;

            if (_lockedObjectOnMenuOpen != null)
            {
                _lockedObjectOnMenuOpen.AutoLock();
                _lockedObjectOnMenuOpen = null;
            }

            SetCursorLayer(5);
            _cursorObj.SetActive(true);
        }
        #endregion
    }
}
