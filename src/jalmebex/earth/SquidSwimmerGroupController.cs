using UnityEngine;

// Custom controller used to spawn a group of squid and make them swim
// at the beginning of the Ledge Swimmers chapter.

namespace jalmebex.earth
{
    /// <summary>
    /// Spawns a fixed set of squid parented here, starts them swimming when one named game event
    /// fires, and disperses them on another.
    /// </summary>
    public class SquidSwimmerGroupController : MonoBehaviour
    {
        [SerializeField] private GameObject _squidPrefab;            // Squid prefab to spawn.
        [SerializeField] private int _numSquidSpawn = 4;          // Number of squid to spawn.

        // To start the sequence, fire this game event.
        [SerializeField] private string _eventStartSwimSequence;    
        
        // The radius of the squid's tube path.
        [SerializeField] private float _tubeRadius = 1.0f;
        public float TubeRadius { get { return _tubeRadius; } }

        // When our squids reach our swimmer group controller's repeat distance they move to
        // the back of the tube to repeat the swim behaviour.
        [SerializeField] private float _repeatDistanceFromCamera = 20.0f;
        public float RepeatDistanceFromCamera { get { return _repeatDistanceFromCamera; } }

        // Squid swim speed range in meters per second.
        [SerializeField] private float _squidSwimSpeedMin = 2.0f;
        [SerializeField] private float _squidSwimSpeedMax = 4.0f;
        public float SquidSwimSpeedMin { get { return _squidSwimSpeedMin; } }
        public float SquidSwimSpeedMax { get { return _squidSwimSpeedMax; } }

        // Rate of rotation to enter and exit tube in degrees per second.
        [SerializeField] private float _squidTubeRotateRateMin = 0.5f;
        [SerializeField] private float _squidTubeRotateRateMax = 1.2f;
        public float SquidTubeRotateRateMin { get { return _squidTubeRotateRateMin; } }
        public float SquidTubeRotateRateMax { get { return _squidTubeRotateRateMax; } }

        // To disperse the squids, fire this game event.
        [SerializeField] private string _eventDisperse;

        // The whale that swims on top of the squids.
        [SerializeField] private AIWhale _lurkerWhale;

        // Show the lurker whale at this height above the camera. We use a
        // special relative position function in the whale's movement class
        // in order to make her swim to the same position always.
        [SerializeField] private float _lurkerWhaleHeight = 10.0f;
        public float LurkerWhaleHeight { get { return _lurkerWhaleHeight; } }

        // The hero whale flies over the squids revealing that the lurker is not there.
        [SerializeField] private AIWhale _heroWhale;

        [SerializeField] private bool _avoidEnvironment;
        public bool AvoidEnvironment { get { return _avoidEnvironment; } }
        [SerializeField] private CreatureGroupID _avoidGroup;
        public CreatureGroupID AvoidGroup { get { return _avoidGroup; } }
        
        private AISquid[] _squids;
        private bool _active;

        void Awake()
        {
            // A count of zero gives an empty array and no squid; a negative count throws here.
            _squids = new AISquid[_numSquidSpawn];
            Vector3 position = this.transform.position;
            // All squid start at one point, moved back along world Z by the repeat distance. A
            // controller at z 5 with distance 20 spawns them at z -15.
            position.z -= _repeatDistanceFromCamera;

            // Spawn squid.
            for (int i = 0; i < _numSquidSpawn; ++i)
            {
                GameObject squidGo = GameObject.Instantiate(_squidPrefab,
                    position,
                    Quaternion.identity);
                squidGo.transform.parent = transform;

                AISquid squidAi = squidGo.GetComponent<AISquid>();
                _squids[i] = squidAi;
                squidAi.SetSwimmerGroupController(this);
                // Kept inactive so nothing swims until StartSequence runs.
                squidAi.gameObject.SetActive(false); // Auto activate in start sequence.
            }

            // Register game events.
            GameEventManager.Instance.TryRegisterListener(_eventStartSwimSequence, StartSequence);
            GameEventManager.Instance.TryRegisterListener(_eventDisperse, Disperse);
            _active = false;
        }

        private void OnDestroy()
        {
            GameEventManager.Instance.UnregisterListenerObjectFromAllEvents(this);
        }

        private void StartSequence()
        {
            // _active is never cleared, so only the first start event has any effect.
            if (!_active)
            {
                _active = true;
                foreach (AISquid squid in _squids)
                {
                    squid.gameObject.SetActive(true);
                    squid.StartRepeatSwimmerBehaviour();
                }

                // Show lurker whale.
                if (_lurkerWhale != null)
                {
                    _lurkerWhale.gameObject.SetActive(true);
                }
            }
        }

        private void Disperse()
        {
            // Runs whether or not the sequence has started, so it may reach squid that are still
            // inactive.
            foreach (AISquid squid in _squids)
            {
                squid.Disperse();
            }
        }
    }
}
