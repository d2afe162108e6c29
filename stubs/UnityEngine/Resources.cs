// Stand-in for Unity's Resources and TextAsset: Load reads the files under Resources/ next to the build output
// (text files load as a TextAsset); objects that are not files (an audio mixer) the host registers by path.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly Dictionary<string, Object> s_loaded = new Dictionary<string, Object>();
		static readonly string[] s_textExtensions = { ".csv", ".txt", ".json", ".bytes" };

		/// <summary>The host's part: makes an object loadable under a path, ahead of the files.</summary>
		public static void Register(string path, Object obj) { s_loaded[path] = obj; }

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

		public static Object Load(string path, Type systemTypeInstance)
		{
			if (!s_loaded.TryGetValue(path, out Object obj))
			{
				string file = Path.Combine(AppContext.BaseDirectory, "Resources", path);
				string folder = Path.GetDirectoryName(file);
				if (!Directory.Exists(folder)) return null;
				foreach (string candidate in Directory.GetFiles(folder, Path.GetFileName(file) + ".*"))
					if (Array.IndexOf(s_textExtensions, Path.GetExtension(candidate).ToLowerInvariant()) >= 0)
					{
						obj = new TextAsset(File.ReadAllText(candidate), File.ReadAllBytes(candidate)) { name = Path.GetFileName(path) };
						break;
					}
				if (obj == null) return null;
				s_loaded[path] = obj;
			}
			return obj && systemTypeInstance.IsInstanceOfType(obj) ? obj : null;
		}
	}

	public class TextAsset : Object
	{
		public string text { get; }
		public byte[] bytes { get; }

		public TextAsset(string text) : this(text, System.Text.Encoding.UTF8.GetBytes(text)) { }
		internal TextAsset(string text, byte[] bytes) { this.text = text; this.bytes = bytes; }

		public override string ToString() { return text; }
	}
}
