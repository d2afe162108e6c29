/*
 * Each frame sets the near clip planes of the main camera and the menu camera from this object's x
 * scale.
 */
using UnityEngine;

public class NearClipPlaneScript : MonoBehaviour
{
	public Camera cam;

	private Transform myTransform;
	public Camera menuCam;
	void Start ()
	{
		cam = Camera.main;
		myTransform = transform;
	}
	
	// Update is called once per frame
	void Update ()
	{
		float scale = myTransform.localScale.x;
		float temp = scale * .1f;
		// Halved before temp is clamped: scale 0.05 gives temp 0.005, raised to 0.01, but temp2
		// stays 0.0025.
		float temp2 = temp * .5f;
		if (temp < .01f)
		{
			temp = .01f;
		}
		if (temp > .1f)
		{
			temp = .1f;
		}
		cam.nearClipPlane = temp;
		if (temp2 < .0001f)
		{
			temp2 = .0001f;
		}
		if (temp2 > .1f)
		{
			temp2 = .1f;
		}
		menuCam.nearClipPlane = temp2;
	}
}
