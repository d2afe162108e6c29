/*
 * Draws a rope from the arm controller's line point to this object while the click is held. Click
 * start captures the cursor, a fixed end point and the cursor's offset from it, and widens the
 * rope to make it visible. Each held frame then places the two rope handles, a midpoint marker and
 * the cursor. Click end hides the rope by zeroing its width. Awake has to find the arm child
 * transforms and the scene's rope objects before any of this runs.
 */
using UnityEngine;

namespace jalmebex
{
    public class ClickHoldLassoTeleport : InteractiveObject
    {
        private Vector3 _targetPosition;
        private float _timeClicked;
        private Vector3 _middlePoint;
        private Vector3 _endPoint;
        private Vector3 _rotation;

        private Transform _line;
        private Transform _fake;
        private Transform _armTransform;
        private Transform _ddcontroller;
        private Transform _cursor;
        private Vector3 _cursorOffset;

        private RopeHandles[] _ropeHandles;
        private VerletSolver _rope;

        public bool canMove = false;

        private float _closeRange = 0.5f;
        public static bool allowTeleportation = true;
        public float fadeSpeed = 0.25f;
        public bool canTeleport = true;
        public bool beingClicked = false;

        void Awake()
        {
            _targetPosition = transform.position;
            _armTransform = PlayerRig.Instance.Arm.transform;
            _ddcontroller = _armTransform.Find("ddcontroller");
            _line = _ddcontroller.Find("LinePoint");
            _fake = _line.Find("Sphere");
            // Update uses the first two RopeHandles found as the rope's start and end.
            _ropeHandles = FindObjectsOfType<RopeHandles>();
            _rope = FindObjectOfType<VerletSolver>();
        }

        protected override void Update()
        {
            // Base Update runs first, so on the press frame OnClickInteractionStart has already
            // set _cursor and _endPoint before the code below reads them.
            base.Update();

            if (_isClickHeld)
            {
                PlayerRig.Instance.OnDragInteraction(transform.position, _closeRange);
                Vector3 point1 = _line.position;
                if (canMove)
                {
                    _endPoint = transform.position;
                }
                // The marker's local y is half the span, so a 4-unit distance from point1 to
                // _endPoint puts it at y = 2.
                _fake.localPosition = new Vector3(0, Vector3.Distance(point1, _endPoint) / 2, 0.25f);
                _middlePoint = _fake.position;
                _ropeHandles[0].transform.position = point1;
                _ropeHandles[1].transform.position = _endPoint;
                // Rope length scales with the span; a 4-unit span gives 0.2.
                _rope.Length = Vector3.Distance(point1, _endPoint) / 20;
                // Keeps the cursor at the offset from the end point captured on click start; when
                // canMove is set, it snaps onto the end point instead.
                _cursor.position = _cursorOffset + _endPoint;
                if (canMove)
                {
                    _cursor.position = _endPoint;
                }
                _cursor.eulerAngles = Camera.main.transform.eulerAngles;
                _isClickHeld = true;
            }
            else
            {
                _isClickHeld = false;
            }
        }

        protected override void OnClickInteractionStart()
        {
            SelectorBeam selectorBeam = PlayerRig.Instance.SelectorBeam;
            _cursor = selectorBeam.CursorTransform;
            _timeClicked = Time.time;
            Vector3 point1 = _ddcontroller.position;
            // Unless canMove is set, this point below the object stays the rope's end for the
            // whole hold.
            _endPoint = this.transform.position + new Vector3(0, -1.125f, 0);
            _middlePoint = (point1 + _endPoint) / 2;
            _rotation = _ddcontroller.localEulerAngles;
            _cursorOffset = _cursor.position - _endPoint;
            beingClicked = true;
            _rope.Width = 0.015f;
        }

        protected override void OnClickInteractionEnd()
        {
            beingClicked = false;
            _rope.Width = 0;
        }

        void Teleport()
        {
            PlayerRig.Instance.transform.position = _targetPosition;
        }
    }

}
