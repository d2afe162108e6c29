/*
 * Base trigger zone: when a collider tagged MainCamera enters the trigger, Activate runs once and
 * zoneActive becomes true. On exit, zoneActive becomes false and DeActivate runs. Subclasses
 * supply what Activate and DeActivate actually do.
 */
using UnityEngine;

namespace jalmebex.earth
{
    /// <summary>
    /// Trigger script for zones
    /// </summary>
    public class Zone : MonoBehaviour
    {
        private SphereCollider _collider;
        private bool _zoneActive;

        public bool startActive;
		public ZoneTrigger type;
        

        public bool zoneActive
        {
            get { return _zoneActive; }
        }

		protected virtual void Awake()
		{
			_collider = GetComponent<SphereCollider>();

			// Zones that do not start active are deactivated first, so their content begins
			// hidden.
			if (!startActive)
				DeActivate();
		}

		/// <summary>
		/// Runs Activate without setting _zoneActive, so a later trigger enter still calls Activate
		/// again.
		/// </summary>
		public void ActivateExternally()
		{
			Activate();
		}

		protected virtual void Activate()
		{

		}

		protected virtual void DeActivate()
		{
			
		}

        void OnTriggerEnter(Collider other)
        {
            if (other.tag == "MainCamera" && !_zoneActive)
            {
                Activate();
                _zoneActive = true;
            }
        }

        void OnTriggerExit(Collider other)
        {
            if (other.tag == "MainCamera" && _zoneActive)
            {
                _zoneActive = false;
				DeActivate();
            }
        }
    }
}
