/*
 * Plays a clip, then lets the EarthAudio base time it: base.OnEnter starts the countdown that
 * sends finishedEvent half a second after the clip's length. Without an override source, the clip
 * goes through AudioManager as a one-shot. It plays at the given transform with spatialization, or
 * with no position when none is set. ZoomOrKrillBallAudio only changes spatialBlend from 0 to
 * 0.01.
 */
using HutongGames.PlayMaker;
using jalmebex.earth;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions{
	[ActionCategory("EarthVR")]
	[Tooltip("Plays Spatial Audio")]
	public class PlayAudio : EarthAudio
	{
		[ObjectType(typeof(Transform))]
		[Tooltip("Sound Position")]
		public FsmObject transform;
		public bool ZoomOrKrillBallAudio;
		public AudioSource OverRideAudioSource;

		public PlayAudio()
		{
			
		}

		public override void OnEnter()
		{
		
			var clip = (AudioClip)audio.Value;

			// An override source plays the clip directly instead of through the AudioManager.
			if (OverRideAudioSource != null) {
				
				// The volume setting is not applied on this route.
				OverRideAudioSource.clip = clip;
				OverRideAudioSource.Play ();
			} else {

				if (transform.Value != null) {

					if (ZoomOrKrillBallAudio) {
						AudioManager.Instance.PlayOneShot ((Transform)transform.Value, clip, enableSpatialization: true, volume: volume.Value, spatialBlend: 0.01f);	
					} else {
						AudioManager.Instance.PlayOneShot ((Transform)transform.Value, clip, enableSpatialization: true, volume: volume.Value, spatialBlend: 0);
					}
				
				} else {
				
					if (ZoomOrKrillBallAudio) {
						AudioManager.Instance.PlayOneShot (clip, volume: volume.Value, spatialBlend: 0.01f);
					} else {
						AudioManager.Instance.PlayOneShot (clip, volume: volume.Value, spatialBlend: 0);							
					}

				}
			}
			base.OnEnter ();
		}
	}
}
