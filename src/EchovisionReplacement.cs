/*
 * Renders the assigned camera with a replacement shader, chosen by the RenderType tag, and drives
 * two expanding echo spheres from their fade values. Each frame it scales both spheres and
 * publishes their radius, centre, lookup texture and fade as shader globals.
 */
using UnityEngine;

[ExecuteInEditMode()]
public class EchovisionReplacement : MonoBehaviour
{
	//Set the Replacement Shader.
	public Camera _camera;
	float _echoPulse;
	float _echoPulse2;
	
	public Shader ReplacementShader;
	
	public Texture2D LookupTexture;
	public Texture2D LookupTexture2;
	
	public Transform Sphere;
	public Transform Sphere2;
	
	[Range(0.0f, 1.0f)]
	public float EchoFade = 1.0f;
	
	[Range(0.0f, 1.0f)]
	public float EchoFade2 = 1.0f; 
	
	public float MaxDistance = 100;


	void Start()
	{
		_camera.SetReplacementShader(ReplacementShader, "RenderType");
	}
	
	void Update()
	{
		
		// Fade 1 gives scale 0 and fade 0 gives full MaxDistance; with MaxDistance 100 and
		// EchoFade 0.25 the scale is 75.
		Sphere.localScale = Vector3.one * MaxDistance * (1f - EchoFade);
		Sphere2.localScale = Vector3.one * MaxDistance * (1f - EchoFade2);

		// The pulse is read back from the x scale, so it equals the value just set.
		_echoPulse = Sphere.localScale.x;
		_echoPulse2 = Sphere2.localScale.x;
		
		
		Shader.SetGlobalFloat("EchoPulse", _echoPulse);
		Shader.SetGlobalFloat("EchoPulse2", _echoPulse2);
		Shader.SetGlobalTexture("EchoLooup", LookupTexture);
		Shader.SetGlobalTexture("EchoLooup2", LookupTexture2);
		Shader.SetGlobalVector("EchoVisionCentre", Sphere.position);
		Shader.SetGlobalVector("EchoVisionCentre2", Sphere2.position);
		Shader.SetGlobalFloat("EchoFade", EchoFade);
		Shader.SetGlobalFloat("EchoFade2", EchoFade2);
		
	}
}
