/*
 * Zone subtype that adds its own audio source at Awake. It uses a GvrAudioSource when _bianurial
 * is set and a plain AudioSource otherwise, then plays or stops the clip as the zone activates and
 * deactivates.
 */
using UnityEngine;

namespace jalmebex.earth
{
    /// <summary>
    /// Trigger zone that plays an audio clip
    /// </summary>
    public class AudioZone : Zone
	{
		[SerializeField]
		private AudioClip _clip;

		[SerializeField]
		private bool _bianurial;

		private AudioSource _audioSource;
		private GvrAudioSource _gvrAudioSource;

		protected override void Awake()
		{
			// Only one of the two source fields is assigned, chosen by _bianurial. The flag must
			// not change after Awake, or Activate and DeActivate will reach the unassigned one.
			if (_bianurial)
			{
				_gvrAudioSource = gameObject.AddComponent<GvrAudioSource>();
				_gvrAudioSource.playOnAwake = false;
				_gvrAudioSource.clip = _clip;
			}
			else
			{
				_audioSource = gameObject.AddComponent<AudioSource>();
				_audioSource.clip = _clip;
			}

			if (startActive)
			{
				Activate();
			}
		}

		protected override void Activate()
		{
			if (_bianurial)
			{
				_gvrAudioSource.Play();
			}
			else
			{
				_audioSource.Play();
			}
		}

		protected override void DeActivate()
		{
			if (_bianurial)
			{
				_gvrAudioSource.Stop();
			}
			else
			{
				_audioSource.Stop();
			}
		}
    }
}
