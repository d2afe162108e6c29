using UnityEngine;

namespace jalmebex.earth
{
    /// <summary>
    /// Connects grey box to animated otters
    /// </summary>
    /// Eventually these grey boxes should be hidden with proper impementations of creatures. 
    public class OtterHandle : MonoBehaviour
    {
        public OtterHandle nextHandle;
        public OtterHandle prevHandle;

        /// <summary>
        /// The identifier. For now this updates to the closest creature but may stick later
        /// </summary>
        public int id;

        /// <summary>
        /// Hides the grey box renderer
        /// </summary>
        private void Awake()
        {
            // The grey box marks a position only, so its renderer is hidden as soon as the object
            // wakes.
            GetComponent<Renderer>().enabled = false;
        }
    }
}
