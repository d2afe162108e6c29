/*
 * Plays the given clip, or one picked at random from an array, as a spatialized sound attached to
 * this object through the shared AudioManager.
 */
using System;
using UnityEngine;

namespace jalmebex.earth
{
	public class AudioControl : MonoBehaviour
	{
		public bool enable = true;

		protected void Play(AudioClip clip, float volume)
		{
			if (enable)
			{
				AudioManager.Instance.PlayOneShot(this.transform, clip, true, volume);
			}
		}

		protected  void Play(AudioClip[] clips, float volume)
		{
			if (enable)
			{
				// Random.Range with int bounds excludes the upper bound, so every array index can
				// be picked.
				AudioClip clip = clips[UnityEngine.Random.Range(0, clips.Length)];
				AudioManager.Instance.PlayOneShot(this.transform, clip, true, volume);
			} 
		}
	}
}
