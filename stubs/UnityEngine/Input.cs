// Stand-in for Unity's Input and KeyCode: the host presses and releases keys and mouse buttons (Press, Release);
// the game reads them through Unity's calls. Down holds during the first frame stepped after the press.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode
	{
		Escape = 27, Alpha1 = 49, Alpha2, Alpha3, Mouse0 = 323
	}

	public static class Input
	{
		static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>();
		static readonly Dictionary<KeyCode, int> s_downFrame = new Dictionary<KeyCode, int>();

		static Input()
		{
			PlayerLoop.ResetHooks.Add(() => { s_held.Clear(); s_downFrame.Clear(); });
		}

		/// <summary>The host's part: the key or button goes down; GetKeyDown is true in the next frame stepped.</summary>
		public static void Press(KeyCode key)
		{
			if (s_held.Add(key)) s_downFrame[key] = Time.frameCount + 1;
		}

		/// <summary>The host's part: the key or button comes up.</summary>
		public static void Release(KeyCode key) { s_held.Remove(key); }

		public static bool GetKey(KeyCode key) { return s_held.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return s_downFrame.TryGetValue(key, out int frame) && frame == Time.frameCount; }
		public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
	}
}
