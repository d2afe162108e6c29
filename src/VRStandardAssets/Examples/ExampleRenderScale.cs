using UnityEngine;
using UnityEngine.XR;

namespace VRStandardAssets.Examples
{
	// Scales the eye resolution so parts of the UI remains readable.
	// A better solution would be to put the UI on the world plane.
    public class ExampleRenderScale : MonoBehaviour 
    {
        [SerializeField] private float m_RenderScale = 1.5f;                // How much to scale the eye resolution by.
        
        private void Start()
        {
			// Applied once on start; scales each eye texture's width and height, so 1.5 costs
			// about 2.25 times the pixels.
			XRSettings.eyeTextureResolutionScale = m_RenderScale;
        }
    }
}
