/*
 * On state entry, asks the AudioManager singleton to fade the audio map, then finishes
 * immediately.
 */
using jalmebex;
using jalmebex.earth;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("EarthVR")]
	public class FadeOutAudioMap : FsmStateAction
	{
		public FadeOutAudioMap(){}

		public override void OnEnter(){
			AudioManager.Instance.FadeAudioMap ();
			Finish ();
		}

	}
}
