// Stand-in for Unity's PlayerPrefs: integer keys kept in a file (path from the EARTHVR_PLAYERPREFS environment
// variable, default PlayerPrefs.txt in the working folder), read on first use and written at every change, so
// the next run reads them back. One key a line, "key<TAB>value".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, int> s_values;

		static string FilePath { get { return Environment.GetEnvironmentVariable("EARTHVR_PLAYERPREFS") ?? "PlayerPrefs.txt"; } }

		static Dictionary<string, int> Values
		{
			get
			{
				if (s_values != null) return s_values;
				s_values = new Dictionary<string, int>();
				if (File.Exists(FilePath))
					foreach (string line in File.ReadAllLines(FilePath))
					{
						int tab = line.LastIndexOf('\t');
						if (tab > 0) s_values[line.Substring(0, tab)] = int.Parse(line.Substring(tab + 1), CultureInfo.InvariantCulture);
					}
				return s_values;
			}
		}

		public static void SetInt(string key, int value) { Values[key] = value; Save(); }
		public static int GetInt(string key, int defaultValue = 0) { return Values.TryGetValue(key, out int value) ? value : defaultValue; }

		public static void Save()
		{
			var text = new StringBuilder();
			foreach (var pair in Values) text.Append(pair.Key).Append('\t').Append(pair.Value.ToString(CultureInfo.InvariantCulture)).Append('\n');
			File.WriteAllText(FilePath, text.ToString());
		}

		/// <summary>Forgets the keys in memory, so the next use reads the file again as a new run would.</summary>
		public static void Reload() { s_values = null; }
	}
}
