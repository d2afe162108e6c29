/*
 * PlayMaker state action that, on entering, activates the assigned achievement block if one is
 * set, otherwise calls Discovered on the owner's Discovery component, then finishes at once.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;

namespace HutongGames.PlayMaker.Actions 
{
	[ActionCategory("EarthVR")]
	[ActionTarget(typeof(jalmebex.earth.AchievementBlock), "Achievement", false)]
	public class TriggerDiscovery : FsmStateAction
	{
		[ObjectType(typeof(jalmebex.earth.AchievementBlock))]
		[Tooltip("AchievementBlock")]
		public FsmObject Achievement;
		
		public override void OnEnter()
		{
			if (Achievement != null && Achievement.Value != null)
			{
				jalmebex.earth.AchievementBlock a = (jalmebex.earth.AchievementBlock)Achievement.Value;
				a.ActivateExternally();						
			}
			else
			{
				// The owner must carry a Discovery component, since the lookup result is used
				// without a null check.
				Owner.GetComponent<jalmebex.earth.Discovery>().Discovered();
			}
			
			Finish();
		}		
	}
}
