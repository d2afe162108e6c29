/*
 * Two camera helpers: one culls objects on layer 14 beyond 25 units while other layers keep the
 * far clip plane; the other rotates its object each frame to the main camera's local pitch and
 * yaw, with roll zeroed.
 */
using UnityEngine;

public class AgressiveCulling : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
		Camera c = GetComponent<Camera>();
		
		float[] distances = new float[32];
		
		distances[14] = 25; 
		
		c.layerCullDistances = distances;
	}
	
	// Update is called once per frame
	void Update ()
	{
		
	}
}

public class CameraFacingBillboard : MonoBehaviour
{
	Transform					m_Camera;
	Transform					m_transform;
	private Vector3 			extraRot = Vector3.zero;
	
	void Start ()
	{
		m_Camera = Camera.main.transform;
		m_transform = transform;
	}
	
	void Update ()
	{
		extraRot.z = -m_Camera.localEulerAngles.z;
		m_transform.eulerAngles = m_Camera.localEulerAngles + extraRot;
	}
}
