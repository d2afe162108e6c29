// Stand-in for Unity's Debug, Application and LayerMask. Log lines go to standard error, so that standard
// output stays the host's; Debug.DrawLine draws nothing.
using System;

namespace UnityEngine
{
	public enum LogType { Error, Assert, Warning, Log, Exception }

	public static class Debug
	{
		static void Write(LogType type, object message)
		{
			string text = message == null ? "Null" : message.ToString();
			Console.Error.WriteLine("[" + type + "] " + text);
		}

		public static void Log(object message) { Write(LogType.Log, message); }
		public static void Log(object message, Object context) { Write(LogType.Log, message); }
		public static void LogWarning(object message) { Write(LogType.Warning, message); }
		public static void LogWarning(object message, Object context) { Write(LogType.Warning, message); }
		public static void LogError(object message) { Write(LogType.Error, message); }
		public static void LogError(object message, Object context) { Write(LogType.Error, message); }
		public static void LogException(Exception exception) { Write(LogType.Exception, exception); }
		public static void LogException(Exception exception, Object context) { Write(LogType.Exception, exception); }
		public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed"); }
		public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, message); }

		public static void DrawLine(Vector3 start, Vector3 end) { DrawLine(start, end, Color.white); }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f, bool depthTest = true) { }
	}

	public static class Application
	{
		/// <summary>The game runs in the player, not the editor.</summary>
		public static bool isPlaying { get { return true; } }
		public static bool isEditor { get; set; }
		public static bool isQuitting { get; private set; }

		public static void Quit() { isQuitting = true; PlayerLoop.ApplicationQuit(); }
	}

	public struct LayerMask
	{
		static readonly string[] s_names = new string[32];

		static LayerMask()
		{
			string[] builtIn = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };
			for (int i = 0; i < builtIn.Length; i++) s_names[i] = builtIn[i];
		}

		int _mask;
		public int value { get { return _mask; } set { _mask = value; } }

		public static implicit operator int(LayerMask mask) { return mask._mask; }
		public static implicit operator LayerMask(int intVal) { return new LayerMask { _mask = intVal }; }

		/// <summary>The host's part: names a layer, as the project's tag manager does in Unity.</summary>
		public static void SetLayerName(int layer, string layerName) { s_names[layer] = layerName; }

		public static int NameToLayer(string layerName) { return Array.IndexOf(s_names, layerName); }

	}
}
