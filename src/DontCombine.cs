/*
 * Component with empty Start and Update; it runs no logic.
 */
using UnityEngine;

public class DontCombine : MonoBehaviour {


	void Start () {
	}


	void Update () {
	
	}
}
