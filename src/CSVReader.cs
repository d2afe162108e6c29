using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Reads a comma separated text resource into one dictionary per row, keyed by the header row.
/// Quoted fields may hold commas, line breaks and doubled quotes. Values are kept as strings, and
/// a row shorter than the header gives empty strings for the missing columns.
/// </summary>
public static class CSVReader
{
	/// <summary>
	/// resourceName is the name under Resources without its extension, e.g. "UI" for UI.csv.
	/// </summary>
	public static List<Dictionary<string, object>> Read(string resourceName)
	{
		TextAsset data = Resources.Load(resourceName) as TextAsset;
		List<List<string>> rows = SplitRows(data.text);
		List<Dictionary<string, object>> list = new List<Dictionary<string, object>>();
		if (rows.Count == 0)
		{
			return list;
		}

		List<string> header = rows[0];
		for (int i = 1; i < rows.Count; i++)
		{
			Dictionary<string, object> entry = new Dictionary<string, object>();
			for (int j = 0; j < header.Count; j++)
			{
				entry[header[j]] = j < rows[i].Count ? rows[i][j] : string.Empty;
			}
			list.Add(entry);
		}
		return list;
	}

	/// <summary>
	/// Splits the text into rows of fields. Blank lines are skipped.
	/// </summary>
	private static List<List<string>> SplitRows(string text)
	{
		List<List<string>> rows = new List<List<string>>();
		List<string> row = new List<string>();
		StringBuilder field = new StringBuilder();
		bool quoted = false;
		bool rowHasText = false;

		for (int i = 0; i < text.Length; i++)
		{
			char c = text[i];
			if (quoted)
			{
				if (c != '"')
				{
					field.Append(c);
				}
				else if (i + 1 < text.Length && text[i + 1] == '"')
				{
					// A doubled quote inside quotes is one quote.
					field.Append('"');
					i++;
				}
				else
				{
					quoted = false;
				}
			}
			else if (c == '"')
			{
				quoted = true;
				rowHasText = true;
			}
			else if (c == ',')
			{
				row.Add(field.ToString());
				field.Length = 0;
				rowHasText = true;
			}
			else if (c == '\n' || c == '\r')
			{
				if (rowHasText || field.Length > 0)
				{
					row.Add(field.ToString());
					rows.Add(row);
				}
				row = new List<string>();
				field.Length = 0;
				rowHasText = false;
			}
			else
			{
				field.Append(c);
				rowHasText = true;
			}
		}

		if (rowHasText || field.Length > 0)
		{
			row.Add(field.ToString());
			rows.Add(row);
		}
		return rows;
	}
}
