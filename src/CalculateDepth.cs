/*
 * Sends fog colours, falloff distances and looping time values to global shader properties, in
 * edit mode too. Awake sets the fog colours and clears _DarkenFog; Update sends falloff when
 * Falloff.x changes and updates three time fractions every frame; ChapterChanged sends the fog
 * lookup texture and falloff.
 */
using UnityEngine;

[RequireComponent( typeof( Camera ) )]
[ExecuteInEditMode()]
public class CalculateDepth : MonoBehaviour
{
	public Vector3 Falloff = Vector3.one;
	public Vector3 FalloffCreature = Vector3.one;
	public Texture2D FogLookup;
	[SerializeField]
	Color Fog;
	[SerializeField]
	Color FogB;
	
	Camera camera;
	float oldFallOffX;
	void Awake()
	{
		Shader.SetGlobalFloat("_DarkenFog", 0);
		camera = GetComponent<Camera>();
		camera.backgroundColor = this.Fog;
		Shader.SetGlobalColor("_FogA", this.Fog);
		Shader.SetGlobalColor("_FogB", FogB);
		Shader.SetGlobalVector("_ChangeFogTransition", new Vector3(1,1,0));
	}

	void Update()
	{
		// Only x is watched, so a change to y, z or FalloffCreature alone waits until x changes or
		// ChapterChanged runs.
		if (Falloff.x != oldFallOffX)
		{
			Shader.SetGlobalVector("_FalloffDistance", Falloff);
			Shader.SetGlobalVector("_FalloffDistanceCreature", FalloffCreature);

		}

		// Each value is the fractional part of scaled time, cycling 0 to 1: at Time.time 3, half
		// gives 0.5, quart 0.6 and slow 0.3.
		Shader.SetGlobalFloat("_PreloadedTimeHalf",(Time.time * 0.5f) - Mathf.Floor(Time.time * 0.5f));
		Shader.SetGlobalFloat("_PreloadedTimeQuart",(Time.time * 0.2f) - Mathf.Floor(Time.time * 0.2f));
		Shader.SetGlobalFloat("_PreloadedTimeSlow",(Time.time * 0.1f) - Mathf.Floor(Time.time * 0.1f));
		oldFallOffX = Falloff.x;
	}

	public void ChapterChanged()
	{
		Shader.SetGlobalTexture("_FogLookup", FogLookup);
		Shader.SetGlobalVector("_FalloffDistance", Falloff);
	}
}
