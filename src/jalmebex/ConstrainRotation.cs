/*
 * Copies Controller's local rotation and position onto this object every frame; if no Controller
 * is set, it uses the player rig's arm.
 */
using UnityEngine;
namespace jalmebex
{
	public class ConstrainRotation : MonoBehaviour {
		
		public Transform Controller;
		
		void Start()
		{
			if (Controller == null)
			{
				Controller = PlayerRig.Instance.Arm.transform;
			}
		}
		
		void Update () {
			transform.localRotation = Controller.localRotation;
			transform.localPosition = Controller.localPosition;
		}
	}
}
