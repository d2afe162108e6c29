/*
 * Keeps this object at the world offset from Controller captured at Start, leaving its rotation
 * untouched.
 */
using UnityEngine;

namespace jalmebex
{
	public class ConstrainPositionOnly : MonoBehaviour {
		
		public Transform Controller;
		Vector3 _offset;
		
		void Start()
		{
			_offset = Controller.position - transform.position;
		}
		
		void Update () {
			transform.position = Controller.position - _offset;
		}
	}

}
