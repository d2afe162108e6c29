/*
 * Shows and hides a fixed set of this object's children in response to named game events. Start
 * subscribes SwitchOn and SwitchOff to the configured event names. It also records the children
 * that are active at that moment and can hide them straight away. Later events toggle exactly that
 * recorded set, and OnDestroy removes the subscriptions.
 */
using System.Collections.Generic;
using UnityEngine;

namespace jalmebex.earth
{
    public class ChildObjectActivator : MonoBehaviour
    {
        [SerializeField]
        private bool _startSwitchedOff;

        [SerializeField]
        private string[] _switchOnEvents;

        [SerializeField]
        private string[] _switchOffEvents;

        private List<GameObject> _children;

        private void Start()
        {
            // Register event listeners
            foreach (string eventName in _switchOnEvents)
                GameEventManager.Instance.TryRegisterListener(eventName, SwitchOn);

            foreach (string eventName in _switchOffEvents)
                GameEventManager.Instance.TryRegisterListener(eventName, SwitchOff);

            // Register children
            _children = new List<GameObject>();

            foreach (Transform childTransform in transform)
            {
                GameObject go = childTransform.gameObject;
                // Children that are already inactive at Start are never recorded, so later
                // switch-on events leave them hidden.
                if (go.activeSelf)
                {
                    _children.Add(go);

                    if (_startSwitchedOff)
                        go.SetActive(false);
                }
            }
        }

        private void OnDestroy()
        {
            // Remove all event listeners
            GameEventManager.Instance.UnregisterListenerObjectFromAllEvents(this);
        }

        private void SwitchOn()
        {
            foreach (GameObject go in _children)
                go.SetActive(true);
        }

        private void SwitchOff()
        {
            foreach (GameObject go in _children)
                go.SetActive(false);
        }
    }
}
