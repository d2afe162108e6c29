/*
 * Publishes this object's world position as the global _LightPos every frame, in edit mode too.
 */
using UnityEngine;

[ExecuteInEditMode()]
public class Fog : MonoBehaviour
{
	void Awake()
	{
	}

	void Update()
	{
		Shader.SetGlobalVector("_LightPos", transform.position);

	}
}
