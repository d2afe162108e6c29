// Stand-in for Unity's PlayableDirector and PlayableAsset (UnityEngine.Playables) and TimelineAsset
// (UnityEngine.Timeline): a director plays an asset of a set duration; its time advances in scaled time
// while playing, and at the end it holds (the game's only wrap mode). Nothing is animated.
using System.Collections.Generic;

namespace UnityEngine.Playables
{
	public enum PlayState { Paused = 0, Playing = 1 }

	public enum DirectorWrapMode { Hold = 0 }

	public abstract class PlayableAsset : ScriptableObject
	{
		/// <summary>In seconds; set where the asset is made (there are no tracks to measure).</summary>
		public virtual double duration { get; set; }
	}

	public class PlayableDirector : Behaviour
	{
		static readonly List<PlayableDirector> s_directors = new List<PlayableDirector>();

		// _started: played and not stopped since; a stopped director reports Paused, as in Unity.
		bool _started, _playing;

		static PlayableDirector()
		{
			PlayerLoop.FrameSteps.Add(StepAll);
			PlayerLoop.ResetHooks.Add(s_directors.Clear);
		}

		PlayableDirector() { s_directors.Add(this); }

		public PlayableAsset playableAsset { get; set; }
		public double time { get; set; }
		public double duration { get { return playableAsset != null ? playableAsset.duration : 0d; } }
		public PlayState state { get { return _playing ? PlayState.Playing : PlayState.Paused; } }

		public void Play(PlayableAsset asset, DirectorWrapMode mode)
		{
			playableAsset = asset;
			if (asset != null) _started = _playing = true;
		}

		public void Pause() { _playing = false; }
		public void Resume() { if (_started) _playing = true; }

		public void Stop()
		{
			_started = _playing = false;
			time = 0d;
		}

		static void StepAll(float dt)
		{
			foreach (PlayableDirector d in s_directors.ToArray())
				if (!d.m_Destroyed && d._playing && d.isActiveAndEnabled) d.Advance(dt);
		}

		void Advance(float dt)
		{
			time += dt;
			if (time > duration) time = duration;
		}

		internal override void OnComponentDestroy() { s_directors.Remove(this); }

		internal override void OnCloned()
		{
			Stop();
			s_directors.Add(this);
		}
	}
}

namespace UnityEngine.Timeline
{
	public class TimelineAsset : Playables.PlayableAsset { }
}
