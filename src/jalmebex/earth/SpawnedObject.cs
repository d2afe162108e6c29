/*
 * Tags a spawned object with the spawner that made it and its index in that spawn run, both set
 * once through Init. GroupHideTrigger uses the index to pick a hiding place.
 */
using UnityEngine;

namespace jalmebex.earth
{
    public class SpawnedObject : MonoBehaviour
    {
        public Spawner ParentSpawner
        {
            get { return _parentSpawner; }
        }
        public int SpawnIndex
        {
            get { return _spawnIndex; }
        }

        private Spawner _parentSpawner;
        private int _spawnIndex;

        public void Init(Spawner initParentSpawner, int initSpawnIndex)
        {
            _parentSpawner = initParentSpawner;
            _spawnIndex = initSpawnIndex;
        }
    }
}
