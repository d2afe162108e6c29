using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using EarthVR.Host;
using jalmebex.earth;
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
			// Each test draws the same random numbers whatever ran before it.
			UnityEngine.Random.InitState(12345);
			ResetGameStatics();
			PlayerPrefs.Reload();
			PreloadedTracking.Events.Clear();
		}

		/// <summary>The game's static fields as a new process has them, taken once before any test runs.</summary>
		static readonly List<(FieldInfo field, object value)> s_initialStatics = InitialStatics();

		static List<(FieldInfo, object)> InitialStatics()
		{
			var statics = new List<(FieldInfo, object)>();
			foreach (Type type in typeof(jalmebex.App).Assembly.GetTypes())
			{
				if (type.ContainsGenericParameters) continue;
				RuntimeHelpers.RunClassConstructor(type.TypeHandle);
				foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!field.IsLiteral && !field.IsInitOnly) statics.Add((field, field.GetValue(null)));
			}
			return statics;
		}

		protected static void ResetGameStatics()
		{
			foreach (var (field, value) in s_initialStatics) field.SetValue(null, value);
		}

		/// <summary>The start as the program runs it, the onboarding menu closed; the subtitle table links each clip to its line.</summary>
		protected static void StartGame(params AudioClip[] vocals)
		{
			Program.Start();
			Program.Run("point Resume; press; release");
			Scene.Set(SubtitleManager.Instance, "clipSubLinks", vocals.Select((c, i) => new ClipSubLink { clip = c, stringID = i }).ToArray());
		}

		/// <summary>Reads a serialized field (public or private, on the type or its bases), as the host's Scene.Set writes it.</summary>
		protected static object Get(object target, string field)
		{
			for (Type t = target.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
				if (f != null) return f.GetValue(target);
			}
			throw new MissingFieldException(target.GetType().Name, field);
		}

		public void Dispose()
		{
			PlayerLoop.Reset();
			File.Delete(PrefsPath);
		}
	}
}
