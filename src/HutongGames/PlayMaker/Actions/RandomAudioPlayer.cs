/*
 * Plays random clips from an array in a loop while its state is active and never finishes. After
 * each clip it waits for the clip's length, plus half a second, plus a random gap between the min
 * and max times. It avoids repeating the previous clip. With onlyAboveWater set, it stays silent
 * while the main camera is below y = 0.
 */
using System;
using jalmebex.earth;
using UnityEngine;
using UnityEngine.Audio;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("EarthVR")]
	public class RandomAudioPlayer : FsmStateAction
	{
		[ObjectType(typeof(Transform))]
		[Tooltip("Sound Position")]
		public FsmObject transform;
		[HasFloatSlider(0, 5)]
		[Tooltip("Set the volume.")]
		public FsmFloat volume;

		[ObjectType(typeof(AudioClip))]
		[Tooltip("Audio Clip")]
		public FsmObject[] audio;

		[ObjectType(typeof(float))]
		[Tooltip("Sound Position")]
		public FsmFloat minTimeBetweenSounds;
		[ObjectType(typeof(float))]
		[Tooltip("Sound Position")]
		public FsmFloat maxTimeBetweenSounds;

		[ObjectType(typeof(bool))]
		[Tooltip("Play audio only above water")]
		public FsmBool onlyAboveWater;
		
		private int _totalClips;
		private int _prevClip;
		private float _playTime;
		private Transform cam;
		private bool _onlyAboveWater;

		public RandomAudioPlayer()
		{
			
		}

		public override void OnEnter()
		{
			_totalClips = audio.Length;
			cam = Camera.main.transform;
			_onlyAboveWater = onlyAboveWater.Value;
			// An empty array plays nothing, and OnUpdate then does nothing either.
			if (_totalClips > 0) {
				_prevClip = -1;
				PlayNext();
			}
		}

		void PlayNext(){
			bool shouldPlayAudio = true;
			if (_onlyAboveWater) {
				// While silenced, _playTime stays below zero, so PlayNext is retried every frame.
				// The next clip starts on the first frame the camera is at or above 0.
				if (cam.position.y < 0) {
					shouldPlayAudio = false;
				}
			}
			if (shouldPlayAudio) {
				AudioClip clip;
				if (_totalClips > 1) {
				
					// The integer Range excludes its upper bound, so the index is 0 to _totalClips
					// - 1.
					int index = UnityEngine.Random.Range (0, _totalClips);
					// A repeat is bumped to the next clip and wrapped. Example: with 3 clips and
					// previous 2, a draw of 2 becomes 3, then 0.
					if (index == _prevClip) {
						index++;
					}
					if (index == _totalClips) {
						index = 0;
					}
					_prevClip = index;
					clip = (AudioClip)audio [index].Value;
				} else {
					clip = (AudioClip)audio [0].Value;
				}
				// Example: a 4 s clip with a gap range of 1 to 3 s gives 5.5 to 7.5 s until the
				// next play.
				_playTime = clip.length + 0.5f + UnityEngine.Random.Range (minTimeBetweenSounds.Value, maxTimeBetweenSounds.Value);

				if (transform.Value != null) {
					AudioManager.Instance.PlayOneShot ((Transform)transform.Value, clip, enableSpatialization: true, volume: volume.Value, spatialBlend: 0);
				} else {
				
					AudioManager.Instance.PlayOneShot (clip, volume: volume.Value, spatialBlend: 0);
				}
			}
		}

		public override void OnUpdate()
		{
			if (_totalClips > 0) {
				_playTime -= Time.deltaTime;
				if (_playTime < 0f) {
					PlayNext ();
				}
			}
		}
	}
}
