/*
 * On state entry, casts the assigned object to ShrimpAudio, calls its FadeOut and finishes at
 * once.
 */
using jalmebex.earth;
using UnityEngine;
using UnityEngine.Audio;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("EarthVR")]
	public class CallFadeOut : FsmStateAction
	{
		[ObjectType(typeof(jalmebex.earth.ShrimpAudio))]
		[Tooltip("AudioScript")]
		public FsmObject audioScript;
		
		public CallFadeOut()
		{
			
		}

		public override void OnEnter()
		{
			// A direct cast: a value of another type throws InvalidCastException.
			ShrimpAudio shrimp = (ShrimpAudio)audioScript.Value;
			shrimp.FadeOut();
			Finish();
		}
	}
}
