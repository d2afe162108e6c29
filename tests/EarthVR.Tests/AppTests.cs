/*
 * Runs the app object through the engine loop and checks its layer bits, the selector beam mask
 * and how it narrows while the menu shows, and the shader clock. It then drives the event manager
 * with two listeners to check broadcasting and unregistering.
 */
using System.Collections.Generic;
using EarthVR.Host;
using jalmebex;
using jalmebex.earth;
using UnityEngine;
using Xunit;

namespace EarthVR.Tests
{
	public class AppTests : EngineTest
	{
		[Fact]
		public void EarthVRAppResolvesLayersAndNarrowsTheBeamToTheMenu()
		{
			Layers.Name();
			Scene.Load("App", () => Scene.Object("App", null, typeof(EarthVRApp), typeof(GameEventManager)));
			PlayerLoop.Step(30);

			Assert.Equal(1 << Layers.Interactive, EarthVRApp.LayerBitInteractive);
			// Shifts bind before |, so the static-world bits are bit 0 plus the EnviroCollision
			// bit, and the beam mask likewise adds bit 0 to the Interactive bit.
			Assert.Equal(1 | 1 << Layers.EnviroCollision, EarthVRApp.LayerBitsStaticWorld);
			Assert.Equal(1 | 1 << Layers.Interactive, App.Instance.GetSelectorBeamLayerMask());
			GameMenu.isShowing = true;
			// The finally clears the static flag whether or not this assert passes.
			try { Assert.Equal(1 << Layers.GameMenu, App.Instance.GetSelectorBeamLayerMask()); }
			finally { GameMenu.isShowing = false; }
			Assert.Equal(Time.time * 0.05f, Shader.GetGlobalFloat("_ShaderTime"), 5);
		}

		[Fact]
		public void GameEventsReachEachListenerUntilItsObjectUnregisters()
		{
			Scene.Load("App", () => Scene.Object("App", null, typeof(GameEventManager)));
			var heard = new List<string>();
			var first = new Listener("first", heard);
			var second = new Listener("second", heard);
			GameEventManager.Instance.RegisterListener("Go", first.Hear);
			GameEventManager.Instance.RegisterListener("Go", second.Hear);
			GameEventManager.Instance.RegisterListener("Stop", second.Hear);

			GameEventManager.Instance.BroadcastEvent("Go");
			// Unregistering by object drops second from both Go and Stop. So the second Go reaches
			// only first, Stop reaches nobody, and the unheard name and null add nothing, which
			// leaves first, second, first.
			GameEventManager.Instance.UnregisterListenerObjectFromAllEvents(second);
			GameEventManager.Instance.BroadcastEvent("Go");
			GameEventManager.Instance.BroadcastEvent("Stop");
			GameEventManager.Instance.BroadcastEvent("Nobody");
			GameEventManager.Instance.TryBroadcastEvent(null);

			Assert.Equal(new[] { "first", "second", "first" }, heard);
		}

		class Listener
		{
			readonly string _name;
			readonly List<string> _heard;
			public Listener(string name, List<string> heard) { _name = name; _heard = heard; }
			public void Hear() { _heard.Add(_name); }
		}
	}
}
