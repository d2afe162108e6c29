using System.Collections.Generic;
using EarthVR.Host;
using HutongGames.PlayMaker.Actions;
using jalmebex;
using jalmebex.earth;
using UnityEngine;
using Xunit;

namespace EarthVR.Tests
{
	public class PlayMakerTests : EngineTest
	{
		[Fact]
		public void TheChapterFsmMovesOnTheManagersEventAndFinishesWhenItsWaitsAreDone()
		{
			PlayMakerFSM[] fsms = null;
			Scene.Load("Chapters", () =>
			{
				var go = Scene.Object("PlayMaker", null, typeof(GameEventManager), typeof(ChapterManager), typeof(PlayMakerManager),
					typeof(PlayMakerFSM), typeof(PlayMakerFSM), typeof(PlayMakerFSM), typeof(PlayMakerFSM), typeof(PlayMakerFSM));
				var chapters = go.GetComponent<ChapterManager>();
				chapters.Bubbles = go;
				chapters.enabled = false;
				fsms = go.GetComponents<PlayMakerFSM>();
				PlayMakerFSM fsm = fsms[0];
				fsm.AddState("Splash");
				fsm.AddState("Intro", new Wait { time = 0.5f }, new Wait { time = 1f });
				fsm.AddState("Dive", new GameEventAction { gameEvent = "OnGameStarted" });
				fsm.AddTransition("Splash", "Begin", "Intro");
				fsm.AddTransition("Intro", "FINISHED", "Dive");
			});
			var heard = new List<float>();
			GameEventManager.Instance.RegisterListener("OnGameStarted", () => heard.Add(Time.time));

			PlayerLoop.Step();
			Assert.Equal("Splash", fsms[0].ActiveStateName);
			PlayMakerManager.Instance.SendEvent("Begin");
			Assert.Equal("Intro", fsms[0].ActiveStateName);
			PlayerLoop.Run(0.75f);
			Assert.Equal("Intro", fsms[0].ActiveStateName);
			PlayerLoop.Run(0.5f);

			Assert.Equal("Dive", fsms[0].ActiveStateName);
			Assert.Single(heard);
			Assert.InRange(heard[0], 1f, 1.1f);
			Assert.Equal(new[] { "FINISHED", "Begin", "FINISHED", "FINISHED" }, fsms[0].EventsReceived);
			Assert.False(fsms[1].enabled);
			Assert.Empty(fsms[1].EventsReceived);
			Assert.Empty(PlayerLoop.Exceptions);
		}
	}
}
