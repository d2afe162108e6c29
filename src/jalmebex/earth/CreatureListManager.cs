/*
 * Holds one shared registry that maps each creature group to the objects currently in it. Awake
 * claims the static Instance for the first manager and destroys any later copy. It then builds one
 * empty list per enum value, so a lookup by any defined group finds a list. Registration ignores
 * duplicates, and removals do nothing for objects that are not listed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace jalmebex.earth
{
    public class CreatureListManager : MonoBehaviour
    {
        public static CreatureListManager Instance
        {
            get { return _instance; }
        }

        private Dictionary<CreatureGroupID, List<GameObject>> _all;

        private static CreatureListManager _instance;

        private void Awake()
        {
            if(_instance != null)
            {
                // The duplicate is removed within Awake, and returning keeps it from overwriting
                // the instance or rebuilding the lists.
                DestroyImmediate(gameObject);
                return;
            }

            _instance = this;

            // Initialize the list
            _all = new Dictionary<CreatureGroupID, List<GameObject>>();
            foreach(var value in Enum.GetValues(typeof(CreatureGroupID)))
            {
                _all.Add((CreatureGroupID)value, new List<GameObject>());
            }
        }

        public void RegisterObject(GameObject obj, CreatureGroupID groupID)
        {
            List<GameObject> group = _all[groupID];

            if (group.Contains(obj))
                return;

            group.Add(obj);
        }

        public void UnregisterObject(GameObject obj, CreatureGroupID groupID)
        {
            List<GameObject> group = _all[groupID];

            if (group.Contains(obj))
                group.Remove(obj);
        }

        public void UnregisterObjectFromAllGroups(GameObject obj)
        {
            foreach (var pair in _all)
            {
                List<GameObject> list = pair.Value;
                if (list.Contains(obj))
                    list.Remove(obj);
            }
        }

        public void UnregisterGroup(CreatureGroupID groupID)
        {
            List<GameObject> group = _all[groupID];
            group.Clear();
        }

        public void UnregisterAll()
        {
            foreach (var pair in _all)
            {
                List<GameObject> list = pair.Value;
                list.Clear();
            }
        }

        /// <summary>
        /// Returns the live list rather than a copy, so callers see later registrations, and any
        /// change they make alters the registry itself.
        /// </summary>
        public List<GameObject> GetList(CreatureGroupID groupID)
        {
            List<GameObject> group = _all[groupID];
            return group;
        }
    }
}
