/*
 * Finishes as soon as its state is entered and does nothing else.
 */
using jalmebex;
using jalmebex.earth;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("EarthVR")]
	public class EnableGaze : FsmStateAction
	{
		public EnableGaze(){}

		public override void OnEnter(){
			
			Finish ();
		}
	}
}
