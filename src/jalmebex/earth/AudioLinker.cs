/*
 * Wraps one AudioSource, and the AudioMixer behind its output group, for play, pause and volume
 * control. Init must be called first; it returns the instance so it can be chained onto
 * construction. Mixer volume is a 0–1 value mapped linearly onto a -30 to 0 dB exposed parameter,
 * and 0 maps to -80 dB. A paused flag makes Pause and Resume take effect only on an actual state
 * change.
 */
using UnityEngine;
using UnityEngine.Audio;

namespace jalmebex.earth
{
	public class VocalClip
	{
		public AudioClip clip;
		public AudioProgress tracker;
	}

	public class AudioLinker
	{
		private string _volumeParameter;

		private AudioMixer _mixer;

		private AudioSource _audioSource;

		private float _defaultVolume;

		private bool _isPaused;

		public float volume
		{
			get
			{
				return this._audioSource.volume;
			}
			set
			{
				this._audioSource.volume = value;
			}
		}

		public float mixerVolume
		{
			get
			{
				float value;
				bool result = this._mixer.GetFloat(this._volumeParameter, out value);
				if (result)
				{
					// Converts dB back to 0–1: -15 gives 0.5 and 0 gives 1. The -80 used for
					// silence reads back as about -1.67, not 0. If the parameter is not exposed,
					// the getter returns 0.
					return (value + 30f) / 30f;
				}
				return 0f;
			}
			set
			{
				// For example, 0.5 becomes -15 dB and 1 becomes 0 dB. An exact 0 is pushed down to
				// -80 dB, well below the -30 floor of the linear range.
				float num = -30f + value * 30f;
				if (value == 0f)
				{
					num = -80f;
				}
				this._mixer.SetFloat(this._volumeParameter, num);
			}
		}

		public bool isPlaying
		{
			get
			{
				return this._audioSource.isPlaying;
			}
		}

		public float length
		{
			get
			{
				return this._audioSource.clip.length;
			}
		}

		public bool loop
		{
			get
			{
				return this._audioSource.loop;
			}
			set
			{
				this._audioSource.loop = value;
			}
		}

		public float time
		{
			get
			{
				return this._audioSource.time;
			}
			set
			{
				this._audioSource.time = value;
			}
		}

		public AudioLinker Init(AudioSource audioSource, string volumeParameter)
		{
			this._volumeParameter = volumeParameter;
			this._audioSource = audioSource;
			// Play restores the source to this volume, which undoes any volume set by a
			// PlayOneShot call with a start offset.
			this._defaultVolume = audioSource.volume;
			if (this._audioSource != null)
			{
				this._mixer = this._audioSource.outputAudioMixerGroup.audioMixer;
			}
			return this;
		}

		public void Stop()
		{
			this._audioSource.Stop();
			this._isPaused = false;
		}

		public void PlayOneShot(AudioClip clip, float volume = 1f, float startAt = 0f)
		{
			if (clip != null)
			{
				// A positive start offset needs a seek, so the clip replaces the source's main
				// clip and volume; time is set after Play. Otherwise PlayOneShot layers the clip
				// without touching the main clip, and a null clip does nothing.
				if (startAt > 0f)
				{
					this._audioSource.clip = clip;
					this._audioSource.volume = volume;
					this._audioSource.Play();
					this._isPaused = false;
					this._audioSource.time = startAt;
				}
				else
				{
					this._audioSource.time = 0f;
					this._audioSource.PlayOneShot(clip, volume);
				}
			}
		}

		public void Play(AudioClip clip)
		{
			this.volume = this._defaultVolume;
			this._audioSource.clip = clip;
			this._audioSource.Play();
			this._isPaused = false;
		}

		/// <summary>
		/// The paused flag keeps repeated Pause or Resume calls from stacking; Play and Stop clear it.
		/// </summary>
		public void Pause()
		{
			if (!this._isPaused)
			{
				this._audioSource.Pause();
				this._isPaused = true;
			}
		}

		public void Resume()
		{
			if (this._isPaused)
			{
				this._audioSource.UnPause();
				this._isPaused = false;
			}
		}
	}
}
