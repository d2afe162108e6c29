using UnityEngine;

/// <summary>
/// Holds no fields and does nothing in Start or Update.
/// </summary>
public class Kelp : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
