/*
 * Passes the clip to AudioManager.PlayMusic with the fade time, queue and fade-in settings, and
 * forwards AudioCommand when that field is set. It then calls base.OnEnter, so EarthAudio sends
 * finishedEvent after the clip length plus half a second.
 */
using HutongGames.PlayMaker;
using jalmebex.earth;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions{
	[ActionCategory("EarthVR")]
	[Tooltip("Plays Music")]
	public class PlayMusic : EarthAudio
	{
		[Tooltip("Time to fade out previous music")]
		public FsmFloat fadeTime;
		
		[Tooltip("fade In this track as well as fading out previous")]
		public FsmBool fadeIn;
		public FsmBool loop;
		
		[Tooltip("queue it to play after current music finished")]
		public FsmBool queue;

		[Tooltip("Special 'hack' audio command to pass to AudioManager, only used for underwater to queue loops")]
		public FsmString AudioCommand;


		public PlayMusic()
		{
			
		}

		public override void OnEnter()
		{
		
			var clip = (AudioClip)audio.Value;
			AudioManager.Instance.PlayMusic(clip, fadeTime.Value, queue.Value, fadeIn.Value, true);
			// The check is on the FsmString field itself, not on its Value.
			if(AudioCommand != null){
				AudioManager.Instance.PassCommand(AudioCommand.Value);
			}
			base.OnEnter();
		}
	}
}
