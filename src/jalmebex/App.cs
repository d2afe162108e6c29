using UnityEngine;

namespace jalmebex
{
	/// <summary>
	/// Base of the game's app object: one per scene, reached through Instance. Subclasses set
	/// themselves up in Init and say which layers the selector beam and the player rig test.
	/// </summary>
	public abstract class App : MonoBehaviour
	{
		private static App _instance;
		public static App Instance { get { return _instance; } }

		/// <summary>
		/// Headsets that refresh faster than 60 Hz are counted as high spec; phone headsets run at
		/// 60 Hz, and a device that reports no rate counts as low spec.
		/// </summary>
		public static bool IsHighSpecDevice()
		{
			return UnityEngine.XR.XRDevice.refreshRate > 60.0f;
		}

		protected void Awake()
		{
			_instance = this;
			Init();
		}

		protected virtual void Init()
		{
		}

		/// <summary>
		/// Layers the selector beam ray hits. The base hits everything.
		/// </summary>
		public virtual int GetSelectorBeamLayerMask()
		{
			return ~0;
		}

		/// <summary>
		/// Index of the layer that the player rig avoids when it moves.
		/// </summary>
		public virtual int GetDefaultLayerIndex()
		{
			return 0;
		}
	}
}
