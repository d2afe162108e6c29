using UnityEngine;

	public class ScaleRelativeToCamera : MonoBehaviour {

		public Camera cam;

		private Vector3 initialScale;

		public float objectScale = 1.0f;

		void Start () {
			initialScale = transform.localScale;
			if (cam == null)
			{
				cam = Camera.main;
			}
		}
		
		void Update () {
			// Use the entire camera frustum here, not just the vector in front of the camera. 
			Plane cameraPlane = new Plane(cam.transform.forward, cam.transform.position);

			// Depth along the camera's forward axis rather than straight-line distance, so
			// apparent size stays constant across the whole view.
			float distanceToCamera = cameraPlane.GetDistanceToPoint(transform.position);

			transform.localScale = initialScale * distanceToCamera * objectScale;
		}
	}
