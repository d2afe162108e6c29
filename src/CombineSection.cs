/*
 * Component with empty Start and Update; it runs no logic.
 */
using UnityEngine;

public class CombineSection : MonoBehaviour {


	void Start () {
	}


	void Update () {
	}
}
