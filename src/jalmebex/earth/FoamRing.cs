using UnityEngine;

// Visual fx used for transition edge between water and ground.
// The closer the camera is to the ground the more visible this
// effect should become. See the top of this class for details.

namespace jalmebex.earth
{
    /// <summary>
    /// Shows foam at the water surface only while the parent water plane is above _maxDepth, fading
    /// in and out over time.
    /// </summary>
    public class FoamRing : MonoBehaviour
    {
        // Maintain a private depth value in the code.
        // This depth value determines when the fx will enable and disable.
        // The depth used to determine when to show and hide this fx is 
        // controlled by the private variable _maxDepth.  There is a cross fade
        // that happens when emerging and descending. The _maxDepth is set slightly
        // below the water surface in order to get a smooth visual transition.
        // Objects underwater are cheaper to render with distance fog.

        // There is an issue using the water plane object's transform for this
        // calculation. The issue is it's not super clear where the surface of 
        // the water plane is. It's easier to think about the waterbox mask
        // but we don't have that data here.

        private Transform _transform;
        private Transform _parent;
        private Renderer _renderer;

        // Track original transforms so we can build new ones.
        private Vector3 _initLocalPosition;
        private Quaternion _initLocalRotation;
        private Vector3 _initLocalScale;

        // Definition of max allowed depth and lerpAmount.
        private const float _maxDepth = -0.08f;
        private float _blend;
        
        void Awake()
        {
            _transform = this.transform;
            _parent = _transform.parent;
            _renderer = this.GetComponent<Renderer>();

            _initLocalPosition = _transform.localPosition;
            _initLocalRotation = _transform.localRotation;
            _initLocalScale = _transform.localScale;
            _blend = 0.0f;
        }

        void LateUpdate()
        {
            // Track this effect off it's parent who is the water plane object.
            // Use a late update to make sure it updates it's placement after the
            // water has finished blending for it's wave transitions and after
            // fake curve tunnel placement has been made and x and z rotation for
            // V effect has been calculated.
            float dt = Time.deltaTime;
            float lerpRate = 1.0f;
            float cachedParentPosY = _parent.position.y;
            const float depthBump = 0.001f;

            // Blend this effect based on state change external to this class instance.
            if(cachedParentPosY > _maxDepth)
            {
                if(_blend < 1.0f)
                    _blend = Mathf.Min(_blend + lerpRate * dt, 1.0f);
            }
            else
            {
                if(_blend > 0.0f)
                    _blend = Mathf.Max(_blend - lerpRate * dt, 0.0f);
            }

            // Enable and Disable and display output.
            bool isRendering = _blend > 0.0f;
            bool isMeshRenderEnabled = _renderer.enabled;
            // The renderer is switched only when its state differs, and it turns off once the
            // blend reaches 0.
            if(isRendering != isMeshRenderEnabled)
                _renderer.enabled = isRendering;
            
            if(isRendering)
            {
                // Transform and place this effect so it's always at the water's surface.
                Vector3 currentWaterSurfaceP = _parent.TransformPoint(_initLocalPosition);
                // World height is pinned just above y 0 whatever the parent's height; only x and z
                // follow the parent.
                currentWaterSurfaceP.y = depthBump;
                _transform.position = currentWaterSurfaceP;
                
                // Transform rotation so the front of this effect faces the +Z axis.
                // Calculate by factoring out rotational component on the Z axis.
                Vector3 v = _parent.forward;
                v.y = 0.0f;
                v = v.normalized;
                Quaternion q = Quaternion.LookRotation(v, Vector3.up);
                _transform.rotation = _initLocalRotation * q;
                
                // Compute a fading amount over Z depth forward angle relative to -z axis.
                float rate = MathUtil.Remap(Mathf.Abs(_parent.forward.y), 0.0f, 1.0f,
                    1.0f, 0.5f);
                
                // Adjust X Scale independent to camera turning.
                Vector3 scale = _initLocalScale;
                scale.x *= rate;
                _transform.localScale = scale;

                // Blend this shader the same way done in PortalSand.FadeMats()
                _renderer.material.SetFloat("_fresnelMult", _blend);
            }
        }
    }
}
