/*
 * Sets a GameObject's layer and, by default, the layer of every descendant, including inactive
 * ones.
 */
using UnityEngine;

    public static class GameObjectExtension
    {
        public static void SetLayer(this GameObject parent, int layer, bool includeChildren = true)
        {
            parent.layer = layer;
            if (includeChildren)
            {
                // Passing true includes inactive children; the result also contains the parent's
                // own transform.
                var transforms = parent.transform.GetComponentsInChildren<Transform>(true);
                for (int i = 0; i < transforms.Length; ++i)
                {
                    transforms[i].gameObject.layer = layer;
                }
            }
        }
    }
