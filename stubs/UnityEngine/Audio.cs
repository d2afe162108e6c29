// Stand-in for Unity's AudioSource and AudioClip: nothing is heard, but a playing source runs through its
// clip (isPlaying, time, loop, pause, one-shots) as the game's audio logic expects, in unscaled time: the
// engine's audio plays on at time scale 0.
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		int _samples, _frequency;

		AudioClip() { }

		public float length { get { return _frequency > 0 ? (float)_samples / _frequency : 0f; } }

		/// <summary>A silent clip of the given length in samples.</summary>
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			return new AudioClip { name = name, _samples = lengthSamples, _frequency = frequency };
		}
	}

	public class AudioSource : Behaviour
	{
		static readonly List<AudioSource> s_sources = new List<AudioSource>();

		AudioClip _clip;
		float _time, _volume = 1f;
		bool _playing, _paused;
		// Seconds left of each one-shot playing over the source.
		List<float> _oneShots = new List<float>();

		static AudioSource()
		{
			PlayerLoop.FrameSteps.Add(StepAll);
			PlayerLoop.ResetHooks.Add(s_sources.Clear);
		}

		AudioSource() { s_sources.Add(this); }

		public bool playOnAwake { get; set; } = true;
		public bool loop { get; set; }
		public bool spatialize { get; set; }
		public float spatialBlend { get; set; }
		public AudioMixerGroup outputAudioMixerGroup { get; set; }
		public float volume { get { return _volume; } set { _volume = Mathf.Clamp01(value); } }
		public bool isPlaying { get { return !_paused && (_playing || _oneShots.Count > 0); } }

		/// <summary>Giving the source another clip stops what it was playing.</summary>
		public AudioClip clip
		{
			get { return _clip; }
			set
			{
				if (value == _clip) return;
				_clip = value;
				_playing = _paused = false;
				_time = 0f;
			}
		}

		/// <summary>The position in the clip, in seconds; it stays where it is set until Play.</summary>
		public float time
		{
			get { return _time; }
			set { if (_clip != null) _time = Mathf.Clamp(value, 0f, _clip.length); }
		}

		/// <summary>Plays the clip from the set position; a source already playing starts over.</summary>
		public void Play()
		{
			if (!isActiveAndEnabled || _clip == null) return;
			if (_playing) _time = 0f;
			_playing = true;
			_paused = false;
		}

		public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
		{
			if (isActiveAndEnabled && clip != null) _oneShots.Add(clip.length);
		}

		public void Stop()
		{
			_playing = _paused = false;
			_time = 0f;
			_oneShots.Clear();
		}

		public void Pause() { if (isPlaying) _paused = true; }
		public void UnPause() { _paused = false; }

		static void StepAll(float scaled)
		{
			foreach (AudioSource s in s_sources.ToArray())
				if (!s.m_Destroyed && !s._paused && s.isActiveAndEnabled) s.Advance(Time.unscaledDeltaTime);
		}

		void Advance(float dt)
		{
			for (int i = _oneShots.Count - 1; i >= 0; i--)
				if ((_oneShots[i] -= dt) <= 0f) _oneShots.RemoveAt(i);
			if (!_playing) return;
			_time += dt;
			if (_time < _clip.length) return;
			if (loop && _clip.length > 0f) _time %= _clip.length;
			else { _playing = false; _time = 0f; }
		}

		// A source plays its clip each time it is enabled if playOnAwake is set, and stops when disabled.
		void SetLive(bool live)
		{
			if (!live) Stop();
			else if (playOnAwake) Play();
		}

		internal override void OnHierarchyActiveChanged(bool active) { if (enabled) SetLive(active); }
		internal override void OnEnabledChanged(bool value) { SetLive(value); }
		internal override void OnComponentDestroy() { s_sources.Remove(this); }

		internal override void OnCloned()
		{
			_oneShots = new List<float>();
			Stop();
			s_sources.Add(this);
		}
	}
}
