/*
 * Keeps this object listed in CreatureListManager under its configured group while it is enabled,
 * registering in OnEnable and removing itself in OnDisable. A group of None skips both steps, so
 * such objects are never listed.
 */
using UnityEngine;

namespace jalmebex.earth
{
    public class CreatureGroupIdentifier : MonoBehaviour
    {
        [SerializeField]
        private CreatureGroupID _groupID;

        private void OnEnable()
        {
            Register();
        }

        private void OnDisable()
        {
            Unregister();
        }

        private void Register()
        {
            if (_groupID != CreatureGroupID.None)
                CreatureListManager.Instance.RegisterObject(gameObject, _groupID);
        }

        private void Unregister()
        {
            if (_groupID != CreatureGroupID.None)
                CreatureListManager.Instance.UnregisterObject(gameObject, _groupID);
        }
    }
}
