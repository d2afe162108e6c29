/*
 * Copies the splash amplitude, phase and this object's position into global shader values every
 * frame, in edit mode as well.
 */
using UnityEngine;

[ExecuteInEditMode]
public class Splash : MonoBehaviour {
  public float SplashAmplitude;
  public float SplashPhase;

	void Start () {}


	void Update () {
    Shader.SetGlobalFloat("_SplashAmplitude", SplashAmplitude);
    Shader.SetGlobalFloat("_SplashPhase", SplashPhase);
    Shader.SetGlobalVector("_SplashCentre", transform.position);
  }
}
