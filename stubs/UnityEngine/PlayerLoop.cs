// Stand-in for Unity's player loop and Time: one call steps one frame of simulated time, so runs repeat
// exactly. Order within a frame as in Unity: Start, FixedUpdate and physics, Update, Invoke, coroutines,
// engine systems (animation, audio, timelines), LateUpdate, end of frame (destroys).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public static class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static float unscaledTime { get; internal set; }
		public static float unscaledDeltaTime { get; internal set; }
		public static float realtimeSinceStartup { get { return unscaledTime; } }
		public static float fixedTime { get; internal set; }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float maximumDeltaTime { get; set; } = 0.3333333f;
		public static float timeScale { get; set; } = 1f;
		public static int frameCount { get; internal set; }
	}

	/// <summary>The host's handle on the engine: step frames, and the hooks the engine's systems add to a frame.</summary>
	public static class PlayerLoop
	{
		internal sealed class Invocation
		{
			public readonly string Method;
			public readonly float Due;
			public Invocation(string method, float due) { Method = method; Due = due; }
		}

		internal static readonly List<MonoBehaviour> s_startQueue = new List<MonoBehaviour>();
		static readonly List<(Object obj, float due)> s_destroyLater = new List<(Object, float)>();
		internal static float s_levelLoadTime;

		/// <summary>Engine work done as a frame begins (scene loads).</summary>
		internal static readonly List<Action> FrameStarts = new List<Action>();
		/// <summary>Engine work done after each fixed update (physics), with the fixed step.</summary>
		internal static readonly List<Action<float>> FixedSteps = new List<Action<float>>();
		/// <summary>Engine work done after Update and coroutines (animation, audio, timelines), with the frame's delta.</summary>
		internal static readonly List<Action<float>> FrameSteps = new List<Action<float>>();

		/// <summary>The unscaled length of one frame, in seconds.</summary>
		public static float FrameDeltaTime { get; set; } = 1f / 60f;

		/// <summary>Exceptions thrown by the game's scripts; Unity logs them and goes on.</summary>
		public static readonly List<Exception> Exceptions = new List<Exception>();

		internal static void ReportException(Exception e, Object context)
		{
			Exceptions.Add(e);
			Debug.LogException(e, context);
		}

		internal static void DestroyLater(Object obj, float t) { s_destroyLater.Add((obj, Time.time + t)); }

		/// <summary>Steps the given number of frames.</summary>
		public static void Step(int frames)
		{
			for (int i = 0; i < frames; i++) Step();
		}

		/// <summary>Steps frames until the given unscaled time has passed.</summary>
		public static void Run(float seconds)
		{
			Step(Mathf.Max(1, Mathf.RoundToInt(seconds / FrameDeltaTime)));
		}

		/// <summary>Steps one frame.</summary>
		public static void Step()
		{
			foreach (Action start in FrameStarts.ToArray()) start();
			GameObject.ActivatePending();
			float dt = FrameDeltaTime;
			Time.frameCount++;
			Time.unscaledDeltaTime = dt;
			Time.unscaledTime += dt;
			float scaled = Mathf.Min(dt, Time.maximumDeltaTime) * Time.timeScale;
			float frameTime = Time.time + scaled;

			RunStarts();

			// Fixed steps up to this frame's time.
			while (Time.timeScale > 0f && Time.fixedTime + Time.fixedDeltaTime <= frameTime + 1e-6f)
			{
				Time.fixedTime += Time.fixedDeltaTime;
				Time.time = Time.fixedTime;
				Time.deltaTime = Time.fixedDeltaTime;
				ForEachBehaviour("FixedUpdate");
				foreach (Action<float> step in FixedSteps.ToArray()) step(Time.fixedDeltaTime);
			}

			Time.time = frameTime;
			Time.deltaTime = scaled;
			RunStarts();
			ForEachBehaviour("Update");
			foreach (MonoBehaviour mb in MonoBehaviour.s_all.ToArray())
				if (!mb.m_Destroyed && mb.m_Invokes.Count > 0) mb.RunInvokes();
			RunCoroutines();
			foreach (Action<float> step in FrameSteps.ToArray()) step(scaled);
			ForEachBehaviour("LateUpdate");

			foreach (var later in s_destroyLater.ToArray())
				if (later.due <= Time.time) { s_destroyLater.Remove(later); Object.Destroy(later.obj); }
			Object.FlushDestroyQueue();
		}

		static void RunStarts()
		{
			while (s_startQueue.Count > 0)
			{
				MonoBehaviour mb = s_startQueue[0];
				s_startQueue.RemoveAt(0);
				mb.RunStart();
			}
		}

		static void ForEachBehaviour(string message)
		{
			foreach (MonoBehaviour mb in MonoBehaviour.s_all.ToArray())
				if (mb.m_Started && mb.isActiveAndEnabled && mb.HasMessage(message)) mb.CallMessage(message);
		}

		static void RunCoroutines()
		{
			foreach (MonoBehaviour mb in MonoBehaviour.s_all.ToArray())
			{
				if (mb.m_Destroyed || mb.m_Coroutines.Count == 0) continue;
				foreach (Coroutine c in mb.m_Coroutines.ToArray()) c.Advance();
			}
		}

		/// <summary>Sends OnApplicationQuit to every script, as the player does when it closes.</summary>
		public static void ApplicationQuit()
		{
			foreach (MonoBehaviour mb in MonoBehaviour.s_all.ToArray())
				if (!mb.m_Destroyed && mb.m_Awoken) mb.CallMessage("OnApplicationQuit");
		}

		/// <summary>Destroys every object and sets the clock back to zero (a new run of the player).</summary>
		public static void Reset()
		{
			foreach (GameObject go in GameObject.s_all.ToArray())
				if (!go.m_Destroyed && go.transform.parent == null) Object.DestroyImmediate(go);
			Object.s_destroyQueue.Clear();
			s_destroyLater.Clear();
			s_startQueue.Clear();
			Exceptions.Clear();
			Time.time = Time.deltaTime = Time.unscaledTime = Time.unscaledDeltaTime = Time.fixedTime = 0f;
			Time.timeScale = 1f;
			Time.fixedDeltaTime = 0.02f;
			Time.frameCount = 0;
			s_levelLoadTime = 0f;
			ResetHooks.ForEach(r => r());
		}

		/// <summary>Engine systems that keep state of their own clear it here on Reset.</summary>
		internal static readonly List<Action> ResetHooks = new List<Action>();
	}
}
