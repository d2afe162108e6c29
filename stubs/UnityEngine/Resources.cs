// Stand-in for Unity's Resources and TextAsset: Load reads the .csv files under Resources/ next to the build
// output as a TextAsset; objects that are not files (an audio mixer) the host registers by path.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly Dictionary<string, Object> s_loaded = new Dictionary<string, Object>();

		/// <summary>The host's part: makes an object loadable under a path, ahead of the files.</summary>
		public static void Register(string path, Object obj) { s_loaded[path] = obj; }

		public static Object Load(string path)
		{
			if (!s_loaded.TryGetValue(path, out Object obj))
			{
				string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".csv");
				if (!File.Exists(file)) return null;
				obj = new TextAsset(File.ReadAllText(file));
				s_loaded[path] = obj;
			}
			return obj ? obj : null;
		}
	}

	public class TextAsset : Object
	{
		public string text { get; }

		internal TextAsset(string text) { this.text = text; }
	}
}
