// Stand-in for Unity's Debug, Application and LayerMask. Log lines go to standard error, so that standard
// output stays the host's; Debug.DrawLine draws nothing.
using System;

namespace UnityEngine
{
	public enum LogType { Error, Log, Exception }

	public static class Debug
	{
		static void Write(LogType type, object message)
		{
			string text = message == null ? "Null" : message.ToString();
			Console.Error.WriteLine("[" + type + "] " + text);
		}

		public static void Log(object message) { Write(LogType.Log, message); }
		public static void LogError(object message) { Write(LogType.Error, message); }
		public static void LogException(Exception exception, Object context) { Write(LogType.Exception, exception); }

		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f, bool depthTest = true) { }
	}

	public static class Application
	{
		/// <summary>The game runs in the player, not the editor.</summary>
		public static bool isPlaying { get { return true; } }
		public static bool isEditor { get { return false; } }
	}

	public struct LayerMask
	{
		static readonly string[] s_names = new string[32];

		static LayerMask()
		{
			string[] builtIn = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };
			for (int i = 0; i < builtIn.Length; i++) s_names[i] = builtIn[i];
		}

		/// <summary>The host's part: names a layer, as the project's tag manager does in Unity.</summary>
		public static void SetLayerName(int layer, string layerName) { s_names[layer] = layerName; }

		public static int NameToLayer(string layerName) { return Array.IndexOf(s_names, layerName); }

	}
}
