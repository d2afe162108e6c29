/*
 * On state entry, calls Show on the assigned RendererHider. It never calls Finish, so FINISHED
 * never comes from this action.
 */
using jalmebex;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("EarthVR")]
	public class ShowRenderers : FsmStateAction
	{
		[ObjectType (typeof(RendererHider))]
		[Tooltip("Render Hider")]
		public FsmObject RenderHider;

		public ShowRenderers(){}

		public override void OnEnter(){
			RendererHider hider = (RendererHider)RenderHider.Value;
			hider.Show ();
		}

	}
}
