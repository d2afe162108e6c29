// Stand-in for the analytics plug-in PreloadedTracking: it keeps the events it is given, in order, and writes
// each to the log; it sends nothing anywhere.
using System.Collections.Generic;
using UnityEngine;

public class PreloadedTracking : MonoBehaviour
{
	/// <summary>One event as it was given; Value is null when none was given.</summary>
	public sealed record TrackedEvent(string Category, string Action, string Label, int? Value);

	/// <summary>Every event tracked, in order.</summary>
	public static readonly List<TrackedEvent> Events = new List<TrackedEvent>();

	public void Init(string devId, string prodId, string appName)
	{
		Debug.Log("PreloadedTracking: Init " + appName + " (" + devId + ", " + prodId + ")");
	}

	public void TrackEvent(string category, string action, string label) { Track(new TrackedEvent(category, action, label, null)); }
	public void TrackEvent(string category, string action, string label, int value) { Track(new TrackedEvent(category, action, label, value)); }

	static void Track(TrackedEvent e)
	{
		Events.Add(e);
		Debug.Log("PreloadedTracking: " + e);
	}
}
