/*
 * Publishes GiantSquidDarken, kept between 0 and 1, as a global shader float every frame.
 */
using UnityEngine;

[ExecuteInEditMode()]
public class DarkenGiantSquid : MonoBehaviour
{
	[Range(0,1)]
	public float GiantSquidDarken = 1.0f;

	void Update()
	{
		
		Shader.SetGlobalFloat("_GiantSquidDarken", GiantSquidDarken);
		
	}
}
