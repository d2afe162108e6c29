/*
 * Gives the water surface as a closed-form function of world x, z and time, exposed through a
 * first-instance-wins singleton. Callers get either a height or the same position with y replaced
 * by that height. A hashed value-noise helper is also defined here.
 */
using UnityEngine;

namespace jalmebex.earth {
	public class WaterSurfaceManager : MonoBehaviour {

		public const float GlobalWaterHeight = 0f;
		private static WaterSurfaceManager _instance;

		[SerializeField]
		private float _globalScale = 10.0f;

		[SerializeField]
		private float _waveHeight = 0.07f;

		[SerializeField]
		private float _waveHeight2 = 0.02f;

		[SerializeField]
		private float _waveScaler = 2.0f;

		[SerializeField]
		private float _waveScaler2 = 10.0f;

		[SerializeField]
		private float _waveSpeed = 0.3f;
		public static WaterSurfaceManager Instance
		{
			get
			{ 
				return _instance; 
			}
		}

		void Awake() {
			if(_instance != null)
			{
				DestroyImmediate(gameObject);
				return;
			}
			
			_instance = this;
		}
				
		/// <summary>
		/// Computes exact height for arbitary position (non-grid).
		/// </summary>
		/// <param name="pos"></param>
		/// <returns></returns>
		public Vector3 WaterSurfacePosition(Vector3 pos) {

			pos.y = WaterHeight(pos);
			return pos;
		}

		public float WaterHeight(Vector3 pos) {
	

			float time = (Time.time / 20);
			
			// The input y is ignored, so the height depends only on x, z and time.
			pos.y = 0;
			
			var height1 = 0.5f * Mathf.Sin(pos.z * 0.5f * 0.7f * _waveScaler + time * 50 * _waveSpeed) * Mathf.Sin(pos.x * 0.5f * 1.3f * _waveScaler + time * 40 * _waveSpeed);
			
			var height2 = 0.5f * Mathf.Sin(pos.z * 0.5f * 0.5f * _waveScaler + time * 25 * _waveSpeed) * Mathf.Sin(pos.x * 0.5f * 0.7f * _waveScaler + time * 30 * _waveSpeed);
			var height3 = 0.5f * Mathf.Sin(pos.z * 1f * 10 * _waveScaler + time * 25 * 10 * _waveSpeed) * Mathf.Sin(pos.x * 1f * 10 * _waveScaler + time * 25 * 10 * _waveSpeed) - 0.5f;
			
			// height3 is multiplied by zero, so only height1 and height2 count. Each of those lies
			// in [−0.5, 0.5]. With the defaults the result is within ±1 × 0.07 / 2 × 10, which is
			// ±0.35.
			float result = (height1 + height2) * _waveHeight / 2 + height3 * 0 * _waveHeight2;
			
			return ( result ) * _globalScale;
	
		}

		float Hash(float n)
		{
			// Hash scales a sine and keeps the fractional part, giving a value in [0, 1).
			return Frac(Mathf.Sin(n) * 43758.5453f);
		}
		
		float Frac(float n)
		{
			// Uses floor, so negative inputs also land in [0, 1): −1.25 gives 0.75.
			return n - Mathf.Floor(n);
		}
		
		float Noise(Vector3 v)
		{
			Vector3 p = v;
			Vector3 flr = v;
			flr.x = Mathf.Floor(p.x);
			flr.y = Mathf.Floor(p.y);
			flr.z = Mathf.Floor(p.z);
			
			Vector3 fr = v;
			fr.x = Frac(v.x);
			fr.y = Frac(v.y);
			fr.z = Frac(v.z);
			
			// Smoothstep on each fractional coordinate, so the interpolation eases in and out at
			// lattice cells.
			fr.x = fr.x * fr.x * (3.0f - 2.0f * fr.x);
			fr.y = fr.y * fr.y * (3.0f - 2.0f * fr.y);
			fr.z = fr.z * fr.z * (3.0f - 2.0f * fr.z);
			
			// Folds the integer lattice cell into one hash seed. The corner offsets 1, 57, 113 and
			// their sums index the cell's eight neighbours for the trilinear interpolation below.
			float n = flr.x + flr.y * 57.0f + 113.0f * flr.z;
			
			return Mathf.LerpUnclamped(Mathf.LerpUnclamped(Mathf.LerpUnclamped(Hash(n), Hash(n + 1.0f), fr.x),
			                                               Mathf.LerpUnclamped(Hash(n + 57.0f), Hash(n + 58.0f), fr.x), fr.y),
			                           Mathf.LerpUnclamped(Mathf.LerpUnclamped(Hash(n + 113.0f), Hash(n + 114.0f), fr.x),
			                                               Mathf.LerpUnclamped(Hash(n + 170.0f), Hash(n + 171.0f), fr.x), fr.y), fr.z);
		}
	}
}
