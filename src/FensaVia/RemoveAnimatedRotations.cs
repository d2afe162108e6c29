/*
 * Clears this object's local rotation every frame after animation runs, keeping animated position
 * and scale.
 */
using UnityEngine;

namespace FensaVia
{
	public class RemoveAnimatedRotations : MonoBehaviour
	{
        private Transform myTransform;

		void Start()
		{
			myTransform = gameObject.transform;
		}

        void LateUpdate()
		{
			myTransform.localEulerAngles = Vector3.zero;
		}   
	}
}
