/*
 * Drives a scripted squid sequence around a krill ball as a state machine. The first squid
 * attacks, the others join the group, and squids take turns attacking. Finally the hero squid
 * moves into lasso position while the ball explodes and the squids disperse. Turns alternate
 * through a callback: an attack sets _waitingForASquid, and OnSquidFinishedAttack clears it so
 * Update can pick the next attacker. Timed transitions run only with _debugForceStart set;
 * otherwise the OnActivateSquidGroup and OnDisperseSquid events move the states.
 */
using UnityEngine;

namespace jalmebex.earth
{
    public class SquidAttackerGroupController : MonoBehaviour
    {
        public enum State
        {
            WaitingToStart,
            FirstKrillAttack,
            OtherSquidJoin,
            AttackSequence,
            HeroIntro,
            Dispersing,
            Finished
        }

        public InstanceBall KrillBall
        {
            get { return _krillBall; }
        }

        public WaypointPath SquidIntroPath
        {
            get { return _squidIntroPath; }
        }

        [SerializeField]
        private AISquid[] _squids;

        [SerializeField]
        private AISquid _heroSquid;

        [SerializeField]
        private InstanceBall _krillBall;

        [SerializeField]
        private string _eventStartAttackSequence;

        [SerializeField]
        private WaypointPath _squidIntroPath;

        [SerializeField]
        private bool _debugForceStart;

        [SerializeField]
        private float _groupAppearDelay = 2f;

        [SerializeField]
        private float _mainKrillAttackSequenceTime = 20f;

        [SerializeField]
        private int _greeterAttackIndex = 2;

        private int _numSquids;
        /// <summary>
        /// Pause between the first attack and the shared attack sequence, used only on the debug
        /// path.
        /// </summary>
        private const float _waitTimeAfterFirstAttack = 5f;

        /// <summary>
        /// -1 means that no squid is excluded from the next pick.
        /// </summary>
        private int _lastAttackerIndex;
        private bool _waitingForASquid;
        private float _waitBetweenAttackCyclesTime;
        private float _waitToActivateGroup;
        private float _krillAttackSequenceTime;
        private float _disperseWaitTime;

        private int _numAttacksDone;

        private State _state;

        private void Awake()
        {
            // Set up the squids
            foreach (var squid in _squids)
                squid.SetAttackerGroupController(this);

            // The hero squid gets the controller too, but attackers are only picked from _squids.
            _heroSquid.SetAttackerGroupController(this);

            _numSquids = _squids.Length;
            _lastAttackerIndex = -1;
            _numAttacksDone = 0;

            GameEventManager.Instance.TryRegisterListener(_eventStartAttackSequence, StartSequence);

            // These two events use fixed names with RegisterListener, unlike the configurable
            // start event.
            GameEventManager.Instance.RegisterListener("OnActivateSquidGroup", OnActivateSquidGroup);
            GameEventManager.Instance.RegisterListener("OnDisperseSquid", OnDisperseSquid);

            _state = State.WaitingToStart;
        }

        private void OnDestroy()
        {
            GameEventManager.Instance.UnregisterListenerObjectFromAllEvents(this);
        }

        /// <summary>
        /// Acts only from WaitingToStart, so repeated start events are ignored. The first squid
        /// attacks as a non-greeter and counts as attack 1, with index 0 as the last attacker so
        /// the next pick skips it.
        /// </summary>
        private void StartSequence()
        {
            if (_state == State.WaitingToStart)
            {
                _state = State.FirstKrillAttack;
                _squids[0].AttackKrillBall(false);

                _waitToActivateGroup = 0f;
                _lastAttackerIndex = 0;
                _numAttacksDone = 1;
                _waitingForASquid = true;
            }
        }

        /// <summary>
        /// Zeroing the wait lets the next attacker go on the next AttackSequence frame.
        /// </summary>
        public void OnSquidFinishedAttack(AISquid squid)
        {
            _waitBetweenAttackCyclesTime = 0f;
            _waitingForASquid = false;
        }

        /// <summary>
        /// Ignored once dispersal has begun. Jumps straight to AttackSequence from any earlier
        /// state, calming only the squids in idle state.
        /// </summary>
        public void OnActivateSquidGroup()
        {
            if (_state == State.Finished || _state == State.Dispersing)
                return;

            _waitBetweenAttackCyclesTime = 0f;

            // Make those squids calm down and join the group
            foreach (var squid in _squids)
            {
                if (squid.IsInIdleState)
                    squid.JoinGroupAroundKrillBall();
            }
            _state = State.AttackSequence;
        }

        /// <summary>
        /// The hero moves into lasso position now, and the ball explodes and the squids disperse 4
        /// seconds later in the HeroIntro case of Update.
        /// </summary>
        public void OnDisperseSquid()
        {
            if (_state == State.Finished || _state == State.Dispersing)
                return;

            _state = State.HeroIntro;
            _disperseWaitTime = 4f;

            // Tell the hero squid to go into lasso position
            _heroSquid.GoToLassoablePosition();
        }

        // Pass a value to exclude somebody, set to -1 to include all
        private int PickAttackerIndex(int excludeIndex, bool greeter = false)
        {
            // Returns the squid with the smallest z, or with the largest z for a greeter, skipping
            // excludeIndex; ties keep the lower index because the comparison is strict. For z
            // values 3, 1, 5 with index 1 excluded, a normal pick gives 0 and a greeter pick gives
            // 2. Returns -1 if no squid is left to choose.
            var attackerIndex = -1;
            var lastZ = greeter ? Mathf.NegativeInfinity : Mathf.Infinity;

            for (int i = 0; i < _numSquids; i++)
            {
                if (i == excludeIndex)
                    continue;

                float z = _squids[i].transform.position.z;
                var better = greeter ? z > lastZ : z < lastZ;

                if (better)
                {
                    attackerIndex = i;
                    lastZ = z;
                }
            }

            return attackerIndex;
        }

        private void Update()
        {
            float dt = Time.deltaTime;

            switch(_state)
            {
                case State.WaitingToStart:
                    break;

                case State.FirstKrillAttack:
                    if(_debugForceStart)
                    {
                        _waitToActivateGroup -= dt;
                        // Waits for the first squid's callback; _waitToActivateGroup is 0, so the
                        // timer itself adds no delay.
                        if (_waitToActivateGroup <= 0f && !_waitingForASquid)
                        {
                            _state = State.OtherSquidJoin;
                            _waitBetweenAttackCyclesTime = _waitTimeAfterFirstAttack;

                            // Make those squids calm down and join the group
                            foreach (var squid in _squids)
                            {
                                if (squid.IsInIdleState)
                                    squid.JoinGroupAroundKrillBall();
                            }
                        }
                    }

                    break;

                case State.OtherSquidJoin:
                    if(_debugForceStart)
                    {
                        _waitBetweenAttackCyclesTime -= dt;
                        if (_waitBetweenAttackCyclesTime <= 0f)
                        {
                            _state = State.AttackSequence;
                            _waitingForASquid = false;
                            _waitBetweenAttackCyclesTime = 0f;
                            _krillAttackSequenceTime = _mainKrillAttackSequenceTime;
                        }
                    }

                    break;

                case State.AttackSequence:
                    // The sequence timer runs even while a squid is attacking, but the debug
                    // dispersal is checked only between attacks.
                    _krillAttackSequenceTime -= dt;
                    if (!_waitingForASquid)
                    {
                        _waitBetweenAttackCyclesTime -= dt;

                        if (_debugForceStart && _krillAttackSequenceTime <= 0f)
                        {
                            _state = State.Dispersing;

                            _krillBall.Explode();
                            foreach (var squid in _squids)
                                squid.Disperse();

                            _heroSquid.GoToLassoablePosition();
                        }
                        else if (_waitBetweenAttackCyclesTime <= 0f)
                        {
                            // Pick the next attacker
                            bool greeter = _numAttacksDone == _greeterAttackIndex;

                            // With _greeterAttackIndex 2, the count reads 1 after the start, then
                            // 2 after the first pick here, so the third attack overall is the
                            // greeter. Clearing the exclusion lets any squid be the greeter,
                            // including the last attacker.
                            if (greeter)
                                _lastAttackerIndex = -1;

                            int attackerIndex = PickAttackerIndex(_lastAttackerIndex, greeter);
                            // Non-greeter picks need at least two squids, because the last
                            // attacker is excluded and -1 is not a valid index.
                            AISquid attacker = _squids[attackerIndex];

                            // Set up for next time
                            _lastAttackerIndex = attackerIndex;
                            _numAttacksDone++;

                            // Tell it to attack
                            attacker.AttackKrillBall(greeter);
                            _waitingForASquid = true;
                        }
                    }
                    break;

                case State.HeroIntro:
                    _disperseWaitTime -= dt;
                    // Counts down the 4 seconds set by OnDisperseSquid; the hero was already sent
                    // to its lasso position there.
                    if(_disperseWaitTime <= 0f)
                    {
                        _state = State.Dispersing;

                        _krillBall.Explode();
                        foreach (var squid in _squids)
                            squid.Disperse();
                    }
                    break;

                // Update never leaves Dispersing or Finished.
                case State.Dispersing:
                    break;

                case State.Finished:
                    break;

                default:
                    break;
            }
        }
    }
}
