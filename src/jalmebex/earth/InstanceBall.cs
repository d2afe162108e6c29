/*
 * Draws a cloud of instanced mesh pieces with Graphics.DrawMeshInstanced. Each piece steers toward
 * a goal on a rotating ball whose centre follows a SineMovement around the parent, or around the
 * start position when there is no parent. Awake builds each Piece with a random offset, scale and
 * speed. Update spawns pieces over the start-up time, advances each rotation phase and picks a
 * goal, pushing it away from AvoidObject when close. It then blends velocity and facing toward the
 * goal and writes one matrix per spawned piece. Expansion and explosion share _explodeAmount,
 * which sizes the ball and drives the material's "_ScaleOut".
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace jalmebex.earth
{
    public class InstanceBall : MonoBehaviour
    {
        [SerializeField]
        Material _material;

        // How many instances to draw
        [SerializeField]
        int _numInstances = 100;
        // How close to the root point to remain
        [SerializeField]
        float _ballRadius = 2;
        // How far to move away from starting point before being pulled back
        [SerializeField]
        float _ballMoveRange = 2;
        // How quickly to move around
        [SerializeField]
        float _ballMoveSpeed = 1;
        // Overall size of the pieces
        [SerializeField]
        float _pieceScale = 0.2f;
        // Distance away to keep from avoid object
        [SerializeField]
        float _pushDistance = 2;
        // Overall speed for pieces to move towards goal
        [SerializeField]
        float _randomSpeedScaleMin = 0.8f;
        // Random scale values for pieces
        [SerializeField]
        float _randomSizeScaleMin = 0.7f;
        [SerializeField]
        AnimationCurve AnimCurve;
        [SerializeField]
        float _startUpTime = 3; // time to spawn in all pieces


        Mesh _mesh;
        Matrix4x4[] _matrices;
        Piece[] _pieces;
        MaterialPropertyBlock _props;

        Vector3 _rootPosition;
        Vector3 _rotAxis;
        float _pieceRotRate = Mathf.PI * 0.5f;

        SineMovement _sine = new SineMovement();
        float _moveSpeed = 2.5f;
        float _speedMultiplier = 1;
        float _speedBlendRate = 10;
        float _rotBlendRate = 300;

        Transform _avoidObject;

        int _numSpawn;

        public float StartSeparation = 5;
        public float EndSeparation = 0.118f;
        bool _isExploding;
        bool _isExpanding = true;
        float _explodeAmount;
        float _explodeRate = 1f;
        float _startUpTimer;
        float _startUpRate;


        public Vector3 CentrePos
        {
            get
            {
                return _sine.Position;
            }
        }

        public Transform AvoidObject
        {
            get
            {
                return _avoidObject;
            }
            set
            {
                _avoidObject = value;
            }
        }

        public float BallRadius
        {
            get { return _ballRadius; }
        }

        void Awake()
        {
            var mf = GetComponent<MeshFilter>();
            _mesh = mf.mesh;

            // Both arrays hold one slot per instance, but only the first _numSpawn entries are
            // simulated and drawn each frame.
            _matrices = new Matrix4x4[_numInstances];
            _pieces = new Piece[_numInstances];
            _props = new MaterialPropertyBlock();

            _material.SetFloat("_ScaleOut", StartSeparation);

            var rootPosition = transform.position;
            _rootPosition = rootPosition;

            _sine.Init(rootPosition, Vector3.one * _ballMoveRange, _ballMoveSpeed, 0.2f, true);
            _rotAxis = new Vector3(0.5f, 1, 0.25f).normalized;

            _isExploding = false;
            _isExpanding = true;
            _explodeAmount = 1;
            _startUpTimer = 0;
            // With no start-up time every piece exists from the first frame, and Update's spawning
            // block never runs because the timer, 0, is not below 0.
            if (_startUpTime > 0)
            {
                _numSpawn = 0;
                _startUpRate = 1 / _startUpTime;
            }
            else
            {
                _numSpawn = _numInstances;
                _startUpRate = 0;
            }

            float[] rand = new float[_numInstances];

            for (int i = 0; i < _numInstances; i++)
            {
                var piece = new Piece();
                _pieces[i] = piece;

                // A random starting phase spreads the pieces around the shared rotation axis
                // instead of stacking them.
                piece._rotPhase = Random.value * Mathf.PI * 2;

                //Randomise position and direction
                piece._offset = Random.onUnitSphere * AnimCurve.Evaluate(Random.value);
                // The start position uses the offset scaled by three ball radii. The goal in
                // Update uses the same offset, rotated and scaled by the current radius.
                piece._pos = rootPosition + piece._offset * _ballRadius * 3;
                piece._rot = Quaternion.identity;
                piece._scale = Vector3.one * (_pieceScale * Random.Range(_randomSizeScaleMin, 1));
                piece._velocity = Vector3.zero;
                piece._random = Random.value;
                piece._moveSpeed = _moveSpeed * Random.Range(_randomSpeedScaleMin, 1);

                // These are one random value per instance index for the material's "_Rand". They
                // are set once on the property block and passed with every draw.
                rand[i] = Random.Range(0f, 1f);
            }

            _props.SetFloatArray("_Rand", rand);
        }

        public void Explode() 
        {
            _isExploding = true;
        }

        public void SkipStartup()
        {
        }

        /// <summary>
        /// Shifts every piece by however far the parent moved since the last recorded root, then
        /// runs Update at once so the matrices reflect the jump this frame. With no parent, nothing
        /// shifts, but Update still runs.
        /// </summary>
        public void SnapToUpdatedRootPosition()
        {
            // If our transform has been reparented (e.g. moved to a vehicle)
            // This will cause a jump to the updated position

            Transform root = transform.parent;
            if (root != null)
            {
                Vector3 rootPosition = root.position;

                if (rootPosition != _rootPosition)
                {
                    Vector3 offset = rootPosition - _rootPosition;

                    for (int i = 0; i < _numInstances; i++)
                    {
                        Piece p = _pieces[i];
                        p._pos += offset;
                    }
                    _rootPosition = rootPosition;
                }
            }

            // Try to update
            Update();
        }

        void Update()
        {
            float dt = Time.deltaTime;

            Transform root = transform.parent;
            if (root != null)
            {
                // With a parent, the sine motion is re-centred on the parent's position each
                // frame. Without one, it keeps oscillating around the start position passed to
                // Init in Awake.
                _sine.UpdateAndSetCentre(root.position, dt);
            }
            else
            {
                _sine.Update(dt);
            }

            Vector3 rootPosition = _sine.Position;

            // The GameObject follows the sine centre, the same value that CentrePos reports.
            transform.position = rootPosition;

            float rotAmount = _pieceRotRate * dt;

            if (_isExploding || _isExpanding)
            {
                // Rotation slows while _explodeAmount is high. At 1 (pieces just spawned) it runs
                // at 20% speed, and at 0 it runs at full speed.
                rotAmount *= Mathf.Clamp(1 - _explodeAmount, 0.2f, 1);
            }

            float rotBlendAmount = _rotBlendRate * dt;
            float speedBlendAmount = _speedBlendRate * dt;

            Vector3 avoidPos = _avoidObject == null ? Vector3.zero : _avoidObject.position;

            float sqPushDist = _pushDistance * _pushDistance;

            //Startup spawning
            if (_startUpTimer < _startUpTime)
            {
                // The timer clamps at _startUpTime, so this block stops once it is reached.
                // Example: 100 instances over 3 s. At 1.5 s, delta is 0.5, squared to 0.25, so 25
                // pieces are spawned.
                _startUpTimer = Mathf.Min(_startUpTimer + dt, _startUpTime);
                float delta = _startUpTimer / _startUpTime;
                delta *= delta; // ease in

                _numSpawn = (int)(delta * _numInstances);
            }

            if (_isExploding)
            {
                _material.SetFloat("_ScaleOut", EndSeparation);
            }

            if (_isExploding)
            {
                // At a rate of 1 per second, _explodeAmount climbs from 0 to 1 in one second, then
                // holds at 1.
                _explodeAmount = Mathf.Clamp01(_explodeAmount + _explodeRate * dt);
            }

            // Expansion ends once every piece has spawned.
            if (_numSpawn >= _numInstances)
            {
                _isExpanding = false;
                _speedMultiplier = 1;
            }

            // While expanding, _explodeAmount falls from 1 to 0 as pieces spawn, and _ScaleOut
            // lerps from StartSeparation down to EndSeparation. For example, 25 of 100 spawned
            // gives 0.75.
            if (_isExpanding)
            {
                _explodeAmount = 1 - ((float)_numSpawn / _numInstances);
                _material.SetFloat("_ScaleOut", Mathf.Lerp(EndSeparation, StartSeparation, _explodeAmount));
            }

            // The goal radius is _ballRadius passed through MathUtil.Remap with _explodeAmount,
            // mapping the range 0..1 onto factors 1..4.
            float ballRadius = _ballRadius * MathUtil.Remap(_explodeAmount, 0, 1, 1, 4);
            // Once exploding and the scaled radius reaches 3 units, goals jump to 1000 units out.
            // Rotation stops, and velocity may change five times faster, so the pieces fly away.
            if (_isExploding && ballRadius >= 3)
            {
                ballRadius = 1000;
                rotAmount = 0;
                _speedMultiplier = 5;
            }

            for (int i = 0; i < _numSpawn; i++)
            {
                Piece p = _pieces[i];

                Vector3 oldPiecePos = p._pos;

                //Do rotation
                p._rotPhase = UnityEngine.Mathf.Repeat(p._rotPhase + (rotAmount), UnityEngine.Mathf.PI*2f);

                // Every piece turns about the same _rotAxis by the same amount each frame, so the
                // ball rotates as one body while each piece keeps its own phase.
                Quaternion rot = Quaternion.AngleAxis(p._rotPhase*UnityEngine.Mathf.Rad2Deg,_rotAxis);
                Vector3 offsetPos = rot * p._offset * ballRadius;

                Vector3 goal = rootPosition + offsetPos;

                if (_avoidObject != null)
                {
                    Vector3 toAvoid = avoidPos - oldPiecePos;
                    // Within _pushDistance, the goal becomes a point away from the avoid object,
                    // measured from the piece's current position. It is scaled 1 to 6 times by the
                    // piece's _random value.
                    if (toAvoid.sqrMagnitude < sqPushDist)
                    {
                        goal = p._pos- (toAvoid * _pushDistance * (1 + p._random*5));
                    }
                }

                var toGoal = goal - oldPiecePos;
                float goalDist = toGoal.magnitude;
                // When the piece already sits on its goal, its current facing is used so the
                // direction never divides by a zero length.
                Vector3 goalDir = Mathf.Approximately(goalDist, 0) ?
                    p._rot * Vector3.forward :
                    toGoal / goalDist;

                // Target speed shrinks within half a unit of the goal. For example, 0.25 units
                // away gives half speed, and 0.5 or more gives full speed.
                float dampen = Mathf.Clamp01(goalDist * 2);

                // Velocity moves toward the target by at most _speedBlendRate·dt·_speedMultiplier
                // per frame, which gives smooth acceleration. The target speed is the piece's
                // _moveSpeed times 1 to 2 from _random.
                Vector3 velocity = p._velocity = Vector3.MoveTowards(p._velocity, goalDir * (p._moveSpeed * (1 + p._random))*dampen , speedBlendAmount * _speedMultiplier);
                p._pos += velocity * dt;

                // Facing turns toward the travel direction by at most _rotBlendRate degrees per
                // second.
                p._rot = Quaternion.RotateTowards(p._rot, Quaternion.LookRotation(goalDir, Vector3.up), rotBlendAmount);

                _matrices[i] = Matrix4x4.TRS(p._pos, p._rot, p._scale);
            }

            // Only the spawned prefix of _matrices is drawn, with shadow casting and receiving
            // both off.
            Graphics.DrawMeshInstanced(_mesh, 0, _material, _matrices, _numSpawn, _props, ShadowCastingMode.Off, false);
        }




        /// <summary>
        /// Per-instance simulation state. As a class, it is handled by reference, so edits made
        /// through a local variable in the loops persist without being written back to the array.
        /// </summary>
        public class Piece
        {
            public Vector3 _pos;
            public Quaternion _rot;
            public Vector3 _scale;
            public Vector3 _velocity;

            public float _moveSpeed;

            public float _rotPhase;
            public Vector3 _offset;
            public float _random;
        }
    }
}
