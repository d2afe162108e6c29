/*
 * Added to each rope point by SimpleDynamics; passes trigger enter and exit events, with this
 * point's index, back to that owner.
 */
using UnityEngine;

public class SimpleDynamicsPoint : MonoBehaviour {
	
	public SimpleDynamics SimpleDynamicScript;
	public int index;
	
	void Start()
	{
		
	}
	
	void OnTriggerEnter(Collider other)
	{
		SimpleDynamicScript.CollidePoint(index, other);
	}

	void OnTriggerExit(Collider other)
	{
		SimpleDynamicScript.EndCollidePoint(index, other);
	}
}
