/*
 * PlayMaker action that checks the assigned zone every frame and finishes its state once the zone
 * reports active.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("EarthVR")]
	public class ZoneCollider : FsmStateAction
	{
		[RequiredField]
		[Tooltip("The Collider (Zone) to check")]
		public jalmebex.earth.Zone _zone;
	
		public override void OnUpdate()
		{		
			if(_zone.zoneActive)
			{
				Finish();
			}			
		}		
	}
}
