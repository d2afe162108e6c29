/*
 * Application entry that resolves named physics layers once in Init and exposes them as static
 * indices and bit masks. GetSelectorBeamLayerMask limits the selector beam to the game menu layer
 * while the menu shows, and to the default and interactive layers otherwise. Each frame it feeds a
 * global shader time, which is stepped instead of continuous when FakeTimeScale is above 1.
 */
using UnityEngine;

namespace jalmebex.earth
{
	public class EarthVRApp : App
	{
		// Layer constants.
		private static int _layerDefault;
		/// <summary>
		/// These statics read 0 until Init has run InitLayers.
		/// </summary>
		public static int LayerDefault { get { return _layerDefault; } }
		private static int _layerInteractive;
		public static int LayerInteractive { get { return _layerInteractive; } }
		private static int _layerZones;
		public static int LayerZones { get { return _layerZones; } }
		private static int _layerPlayerRig;
		public static int LayerPlayerRig { get { return _layerPlayerRig; } }
		private static int _layerGameMenu;
		public static int LayerGameMenu { get { return _layerGameMenu; } }
		private static int _layerEnvironment;
		public static int LayerEnvironment { get { return _layerEnvironment; } }

		// Layer mask constants.
		public static int LayerBitDefault
		{
			// Converts a layer index to its bit for use in a layer mask. Example: layer 8 gives
			// 256.
			get { return 1 << _layerDefault; }
		}
		public static int LayerBitInteractive
		{
			get { return 1 << _layerInteractive; }
		}
		public static int LayerBitZones
		{
			get { return 1 << _layerZones; }
		}
		public static int LayerBitPlayerRig
		{
			get { return 1 << _layerPlayerRig; }
		}
		public static int LayerBitGameMenu
		{
			get { return 1 << _layerGameMenu; }
		}
		public static int LayerBitEnvironment
		{
			get { return 1 << _layerEnvironment; }
		}

		// Layer mask masks.
		public static int LayerBitsStaticWorld
		{
			// Combined mask for static geometry: default plus the layer named "EnviroCollision".
			get { return LayerBitDefault | LayerBitEnvironment; }
		}

		private bool _inGameMenu;

        /// <summary>
        /// Static, so it is shared by all users and is reset to 1 on every Init.
        /// </summary>
        static private float _fakeTimeScale = 1.0f;
        static public float FakeTimeScale
        {
            get { return _fakeTimeScale; }
            set { _fakeTimeScale = value; }
        }
        
        // Flow.

        protected override void Init()
		{
            _fakeTimeScale = 1.0f;
            InitLayers();
		}

        private void InitLayers()
        {
            // LayerMask.NameToLayer returns -1 for a name that is not defined in the project's
            // layer settings.
            _layerDefault = LayerMask.NameToLayer("Default");
            _layerInteractive = LayerMask.NameToLayer("Interactive");
            _layerZones = LayerMask.NameToLayer("Zones");
            _layerPlayerRig = LayerMask.NameToLayer("PlayerRig");
            _layerGameMenu = LayerMask.NameToLayer("GameMenu");
            _layerEnvironment = LayerMask.NameToLayer("EnviroCollision");
        }


        public override int GetSelectorBeamLayerMask()
		{
			// While the game menu shows, only menu objects can be selected.
			if(!GameMenu.isShowing)
				return LayerBitDefault | LayerBitInteractive;

			return LayerBitGameMenu;
		}

		public override int GetDefaultLayerIndex()
		{
			return LayerDefault;
		}

		private void Update()
		{
			// Above a scale of 1, shader time moves in steps of 0.1. Example: Time.time 7.3 at
			// scale 2 gives floor(7.3) * 0.1 = 0.7, so it steps once per second. Otherwise it
			// flows smoothly at Time.time * 0.05.
			if(EarthVRApp.FakeTimeScale > 1.0f)
                Shader.SetGlobalFloat("_ShaderTime", Mathf.Floor(Time.time * 0.05f * FakeTimeScale * 10.0f) * 0.1f);
            else
                Shader.SetGlobalFloat("_ShaderTime", Time.time * 0.05f);
        }
    }
}
