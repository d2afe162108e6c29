/*
 * On state entry, calls FaceCamera on the Discovery component of the FSM's owner object, then
 * finishes.
 */
using jalmebex.earth;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("EarthVR")]
	public class DiscoveryFaceCamera : FsmStateAction
	{
		public DiscoveryFaceCamera(){
			
		}

		public override void OnEnter(){
			Owner.GetComponent<Discovery> ().FaceCamera ();
			Finish ();
		}

	}
}
