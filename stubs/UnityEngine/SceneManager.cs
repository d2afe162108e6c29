// Stand-in for Unity's UnityEngine.SceneManagement: scenes are not files here, so the host registers a builder
// for each scene name. Loading a scene destroys what is not kept with DontDestroyOnLoad, builds the new scene
// (its scripts wake once all of it exists), and raises sceneLoaded.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		internal int m_FramesLeft = 1;
		public bool isDone { get; internal set; }
		public bool allowSceneActivation { get; set; } = true;
	}
}

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single }

	public struct Scene
	{
		internal readonly int m_Handle;
		internal Scene(int handle) { m_Handle = handle; }

		public string name { get { return SceneManager.s_names[m_Handle]; } }
	}

	public static class SceneManager
	{
		internal static readonly Dictionary<string, Action> s_builders = new Dictionary<string, Action>();
		internal static readonly Dictionary<int, string> s_names = new Dictionary<int, string> { { 0, "" } };
		internal static int s_activeHandle;
		static readonly List<(string name, AsyncOperation op)> s_queue = new List<(string, AsyncOperation)>();

		static SceneManager()
		{
			PlayerLoop.FrameStarts.Add(ProcessQueue);
			PlayerLoop.ResetHooks.Add(() => { s_queue.Clear(); sceneLoaded = null; });
		}

		public static event Action<Scene, LoadSceneMode> sceneLoaded;

		/// <summary>The host's part: how to build the scene of that name (the stand-in for the scene file).</summary>
		public static void RegisterScene(string sceneName, Action build) { s_builders[sceneName] = build; }

		public static Scene GetActiveScene() { return new Scene(s_activeHandle); }

		/// <summary>Loads the scene as the next frame begins.</summary>
		public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
		{
			var op = new AsyncOperation { m_FramesLeft = 0 };
			s_queue.Add((sceneName, op));
		}

		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
		{
			var op = new AsyncOperation();
			s_queue.Add((sceneName, op));
			return op;
		}

		static void ProcessQueue()
		{
			while (s_queue.Count > 0)
			{
				var (sceneName, op) = s_queue[0];
				if (op.m_FramesLeft > 0) { op.m_FramesLeft--; return; }
				if (!op.allowSceneActivation) return;
				s_queue.RemoveAt(0);
				LoadNow(sceneName);
				op.isDone = true;
			}
		}

		/// <summary>Builds the scene at once: the host's first load, before any frame.</summary>
		public static void LoadNow(string sceneName)
		{
			if (!s_builders.TryGetValue(sceneName, out Action build))
				throw new ArgumentException("Scene '" + sceneName + "' couldn't be loaded: the host registered no builder for it.");
			foreach (GameObject go in GameObject.s_all.ToArray())
				if (!go.m_Destroyed && go.transform.parent == null && !go.m_DontDestroyOnLoad) Object.DestroyImmediate(go);
			s_activeHandle = s_names.Count;
			s_names[s_activeHandle] = sceneName;
			PlayerLoop.s_levelLoadTime = Time.time;
			GameObject.s_loading++;
			try { build(); }
			finally { GameObject.s_loading--; }
			GameObject.ActivatePending();
			sceneLoaded?.Invoke(GetActiveScene(), LoadSceneMode.Single);
		}
	}
}
