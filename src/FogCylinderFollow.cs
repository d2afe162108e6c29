/*
 * After each frame's movement, places this object under the main camera, copying x and z, and y
 * too only when trackY is set.
 */
using UnityEngine;

[ExecuteInEditMode()]
public class FogCylinderFollow : MonoBehaviour {

	public bool trackY = false;

	private Transform _cam;
	
	// Use this for initialization
	void Start () {
		
		_cam = Camera.main.transform;
	}
	
	void LateUpdate()
	{
		if (trackY) {
			transform.position = new Vector3 (_cam.position.x, _cam.position.y, _cam.position.z);
		} else {
			transform.position = new Vector3 (_cam.position.x, transform.position.y, _cam.position.z);
		}
	}
}
