/*
 * On the hide event, sends each SpawnedObject beneath this object a Hide message carrying one of
 * the configured hiding places; on the stop event it sends StopHiding. The place is chosen by
 * spawn index modulo the number of places. With three places, for example, indices 0, 3 and 6
 * share the first place.
 */
using UnityEngine;

namespace jalmebex.earth
{
    public class GroupHideTrigger : MonoBehaviour
    {
        [SerializeField]
        private string _eventHide;

        [SerializeField]
        private string _eventStopHiding;

        [SerializeField]
        private Transform[] _hidingPlaces;

        private void Start()
        {
            // With no places, the modulo in Hide would divide by zero, so no listener is added at
            // all.
            if(_hidingPlaces.Length > 0)
            {
                GameEventManager.Instance.TryRegisterListener(_eventHide, Hide);
                GameEventManager.Instance.TryRegisterListener(_eventStopHiding, StopHiding);
            }
        }

        private void Hide()
        {
            SpawnedObject[] spawnedObjects = GetComponentsInChildren<SpawnedObject>();

            foreach(SpawnedObject spawned in spawnedObjects)
            {
                int hidingIndex = spawned.SpawnIndex;
                hidingIndex %= _hidingPlaces.Length;

                spawned.SendMessage("Hide", _hidingPlaces[hidingIndex], SendMessageOptions.DontRequireReceiver);
            }
        }

        private void StopHiding()
        {
            SpawnedObject[] spawnedObjects = GetComponentsInChildren<SpawnedObject>();

            foreach (SpawnedObject spawned in spawnedObjects)
            {
                spawned.SendMessage("StopHiding", SendMessageOptions.DontRequireReceiver);
            }
        }
    }
}
