/*
 * Spawns _numSpawn copies of a prefab at random points within ±_spawnRange of this object on each
 * axis. Each copy gets a random scale, is parented here and receives a SpawnedObject that records
 * this spawner and its index. If a shoal prefab is set, one Shoal is created at the spawner's
 * position, and every copy gets a ShoalMember tied to it. The avoid-group and push-beam settings
 * are only exposed through properties.
 */
using System;
using UnityEngine;

namespace jalmebex.earth
{
    public class Spawner : MonoBehaviour
    {
        public CreatureGroupID AvoidGroup
        {
            get { return _avoidGroup; }
        }

        public bool OverridePushBeamReaction
        {
            get { return _overridePushBeamReaction; }
        }

        public AISimpleFish.PushBeamReaction OverridePushBeamReactionValue
        {
            get { return _overridePushBeamReactionValue; }
        }

        [SerializeField]
        private GameObject _spawnPrefab;

        [SerializeField]
        private Shoal _shoalPrefab;

        [SerializeField]
        private int _numSpawn;

        [SerializeField]
        private Vector3 _spawnRange;

        [SerializeField]
        private CreatureGroupID _avoidGroup;

        [SerializeField]
        private bool _overridePushBeamReaction;

        [SerializeField]
        private AISimpleFish.PushBeamReaction _overridePushBeamReactionValue;

        [SerializeField]
        private float _randomScaleMin = 1f;

        [SerializeField]
        private float _randomScaleMax = 1f;

        private void Start()
        {
            Vector3 basePos = transform.position;

            // Create a shoal if the creatures in this spawner move as a shoal
            Shoal thisShoal = null;
            if (_shoalPrefab != null)
            {
                // The shoal is created without a parent, so it does not follow the spawner's
                // transform.
                thisShoal = UnityEngine.Object.Instantiate<Shoal>(_shoalPrefab, basePos, Quaternion.identity);
            }

            // Create the objects
            for (int i = 0; i < _numSpawn; i++)
            {
                float randX = basePos.x + UnityEngine.Random.Range(-_spawnRange.x, _spawnRange.x);
                float randY = basePos.y + UnityEngine.Random.Range(-_spawnRange.y, _spawnRange.y);
                float randZ = basePos.z + UnityEngine.Random.Range(-_spawnRange.z, _spawnRange.z);

                Vector3 pos = new Vector3(randX, randY, randZ);
                // Created at the world point with no parent. Parenting afterwards keeps that world
                // position, and it lets a GroupHideTrigger on this object or above it find the
                // copies.
                GameObject go = UnityEngine.Object.Instantiate<GameObject>(_spawnPrefab, pos, Quaternion.identity);
                // Multiplies the prefab's own scale. With a min of 0.8 and a max of 1.2, a prefab
                // at scale 2 ends up between 1.6 and 2.4.
                go.transform.localScale *= UnityEngine.Random.Range(_randomScaleMin, _randomScaleMax);

                // Parent to me
                go.transform.parent = transform;
                
                // Add a class so it knows which # it is in the spawn
                SpawnedObject comp = go.AddComponent<SpawnedObject>();
                // Indices run from 0 to _numSpawn - 1 and are set before the copy's own Start.
                comp.Init(this, i);

                /**** Shoal stuff ****/
                if (thisShoal != null)
                {
                    // SetShoal runs before the member's Start, which reads the shoal's position.
                    ShoalMember s = go.AddComponent<ShoalMember>();
                    s.SetShoal(thisShoal);
                }
            }
        }

        private void OnDrawGizmos()
        {
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(transform.position, 0.2f);
        }
    }
}
