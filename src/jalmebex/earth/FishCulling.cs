using System.Collections.Generic;
using UnityEngine;

namespace jalmebex.earth
{
	/// <summary>
	/// Singleton that hides the renderer of each registered fish while it is farther than the cull
	/// distance from the main camera, and shows it again once it is back within it.
	/// </summary>
	public class FishCulling : MonoBehaviour
	{
		private static FishCulling _instance;
		public static FishCulling Instance { get { return _instance; } }

		[SerializeField]
		private float _cullDistance = 30.0f;

		private List<FishLink> _fish = new List<FishLink>();

		private void Awake()
		{
			_instance = this;
		}

		public void AddFish(AISimpleFish ai)
		{
			FishLink link = new FishLink();
			link.ai = ai;
			link.fish = ai.GetComponentInChildren<Renderer>();
			_fish.Add(link);
		}

		private void Update()
		{
			Camera cam = Camera.main;
			if (cam == null)
				return;

			Vector3 camPosition = cam.transform.position;
			// Squared, so it compares with sqrMagnitude without a square root.
			float cullDistance = _cullDistance * _cullDistance;
			// Destroyed fish are dropped from the list.
			_fish.RemoveAll(link => link.ai == null);
			for (int i = 0; i < _fish.Count; i++)
			{
				FishLink link = _fish[i];
				if (link.fish != null)
					link.fish.enabled = (link.ai.transform.position - camPosition).sqrMagnitude <= cullDistance;
			}
		}
	}
}
