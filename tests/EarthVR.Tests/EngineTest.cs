using System;
using System.IO;
using System.Reflection;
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
			ResetGameStatics();
			PlayerPrefs.Reload();
			PreloadedTracking.Events.Clear();
		}

		/// <summary>The game's static fields as a new process has them: defaults, then the static initialisers again.</summary>
		static void ResetGameStatics()
		{
			foreach (Type type in typeof(jalmebex.App).Assembly.GetTypes())
			{
				if (type.ContainsGenericParameters) continue;
				foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!field.IsLiteral && !field.IsInitOnly) field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
				type.TypeInitializer?.Invoke(null, null);
			}
		}

		public void Dispose()
		{
			PlayerLoop.Reset();
			File.Delete(PrefsPath);
		}
	}
}
