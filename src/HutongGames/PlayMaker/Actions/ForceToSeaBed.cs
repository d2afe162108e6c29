/*
 * On state entry, moves both the player rig and the hero otter to the sea-bed transform's world
 * position, then calls the otter's PlayMakerHack with true.
 */
using System.Security.AccessControl;
using jalmebex;
using jalmebex.earth;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("EarthVR")]
	public class ForceToSeaBed : FsmStateAction
	{
		[ObjectType (typeof(AIOtter))]
		[Tooltip("Hero Otter")]
		public FsmObject HeroOtter;
		
		[ObjectType (typeof(Transform))]
		[Tooltip("Sea bed transform")]
		public FsmObject Trans;

		public ForceToSeaBed(){}

		public override void OnEnter(){
		
			Transform seabed = (Transform)Trans.Value;

			PlayerRig.Instance.transform.position = seabed.position;
			AIOtter otter = (AIOtter)HeroOtter.Value;
			otter.transform.position = seabed.position;
			// Finish is not called, so this action never sends FINISHED and the state stays until
			// another transition leaves it.
			otter.PlayMakerHack (true);

			

		}

	}
}
