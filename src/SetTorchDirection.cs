using UnityEngine;

[ExecuteInEditMode()]

public class SetTorchDirection : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		// The torch direction is this object's world forward axis.
		Shader.SetGlobalVector("_TorchDirection", transform.forward);
	}
}
