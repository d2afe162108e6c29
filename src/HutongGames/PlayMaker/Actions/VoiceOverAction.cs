/*
 * PlayMaker action that passes its audio clip to AudioManager's vocal player, along with the
 * optional AudioProgress tracker, then runs the EarthAudio entry; with no clip set it does
 * nothing.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;

namespace HutongGames.PlayMaker.Actions 
{
	[ActionCategory("EarthVR")]
	public class VoiceOverAction : EarthAudio
	{		
		[ObjectType(typeof(jalmebex.earth.AudioProgress))]
		[Tooltip("Audio Progress Tracker")]
		public FsmObject audioProgress;
	
		public override void OnEnter()
		{
			if (audio != null && audio.Value != null)
			{
				AudioClip _clip = (AudioClip)audio.Value;
				if(audioProgress.Value != null)
				{
					jalmebex.earth.AudioProgress p = (jalmebex.earth.AudioProgress)audioProgress.Value;					
					jalmebex.earth.AudioManager.Instance.PlayVocal(_clip, p);
				}
				else
				{
					jalmebex.earth.AudioManager.Instance.PlayVocal(_clip, null);
				}
				// The base entry runs only when a clip was handed over.
				base.OnEnter();
			}
		}		
	}
}
