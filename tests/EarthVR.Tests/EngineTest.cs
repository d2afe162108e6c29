using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EarthVR.Tests
{
	/// <summary>
	/// Each test is a new run of the player: every object destroyed, the clock at zero, no input held, and the
	/// saved keys in a file of the test's own.
	/// </summary>
	public abstract class EngineTest : IDisposable
	{
		protected readonly string PrefsPath = Path.Combine(Path.GetTempPath(), "earthvr-test-" + Guid.NewGuid().ToString("N") + ".txt");

		protected EngineTest()
		{
			Environment.SetEnvironmentVariable("EARTHVR_PLAYERPREFS", PrefsPath);
			PlayerLoop.Reset();
			PlayerPrefs.Reload();
			PreloadedTracking.Events.Clear();
		}

		public void Dispose()
		{
			PlayerLoop.Reset();
			File.Delete(PrefsPath);
		}
	}
}
