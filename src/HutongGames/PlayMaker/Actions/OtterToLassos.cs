/*
 * On state entry, calls the hero otter's PlayMakerHack with false. Unlike ForceToSeaBed it moves
 * nothing and does not finish.
 */
using jalmebex;
using jalmebex.earth;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("EarthVR")]
	public class OtterToLassos : FsmStateAction
	{
		[ObjectType (typeof (AIOtter))]
		[Tooltip("Heror Otter")]
		public FsmObject HeroOtter;

		public OtterToLassos(){}

		public override void OnEnter(){
		
			AIOtter otter = (AIOtter)HeroOtter.Value;
			otter.PlayMakerHack (false);
		}

	}
}
