/*
 * Runs the game's PlayMaker actions inside the simulated engine. Each test takes the chapter FSMs
 * the started game leaves on the PlayMaker manager, adds states and transitions to one of them,
 * and moves it out of its waiting state with Go. It then runs the player loop for set times and
 * checks active states and manager state. World must run before any state is added. Go must come
 * last, because it fires its event at once. Run times straddle each action's deadline: one run
 * falls just short of it and the next passes it.
 */
using System.Collections.Generic;
using EarthVR.Host;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using jalmebex;
using jalmebex.earth;
using UnityEngine;
using Xunit;

namespace EarthVR.Tests
{
	public class FsmActionTests : EngineTest
	{
		/// <summary>
		/// One event shared as the finish event of Wait, PlayMusic, PlayAudio and VRCameraFadeOut.
		/// The transitions below name it by the same string, "Next".
		/// </summary>
		static readonly FsmEvent Next = FsmEvent.GetFsmEvent("Next");

		[Fact]
		public void ChapterFsmAnnouncesWaitsAndChangesToTheNextChapter()
		{
			PlayMakerFSM[] fsms = World();
			var heard = new List<string>();
			GameEventManager.Instance.RegisterListener("OnGameStarted", () => heard.Add("OnGameStarted"));
			// The first FSM raises OnGameStarted and finishes, holds for 2 s until Next, then
			// changes to chapter 1.
			fsms[0].AddState("Announce", new GameEventAction { gameEvent = "OnGameStarted" });
			fsms[0].AddState("Hold", new Wait { time = 2f, finishEvent = Next });
			fsms[0].AddState("Change", new ChangeChapter { chapterNumber = 1 });
			fsms[0].AddTransition("Announce", "FINISHED", "Hold");
			fsms[0].AddTransition("Hold", "Next", "Change");
			// The second FSM sits in a 100 s wait that only Surface leaves. This lets the test see
			// which FSMs an event sent from an unrelated PlayMakerAnimation reaches.
			fsms[1].AddState("Dive", new Wait { time = 100f });
			fsms[1].AddState("Surface");
			fsms[1].AddTransition("Dive", "Surface", "Surface");
			fsms[1].StartState = "Dive";
			Go(fsms[0], "Announce");

			// At 1.9 s the 2 s hold has not run out, so the event has been heard once and the
			// chapter is still 0. The next 0.2 s passes the deadline.
			PlayerLoop.Run(1.9f);
			Assert.Equal(new[] { "OnGameStarted" }, heard);
			Assert.Equal(0, ChapterManager.Instance.ChapterNumber);
			PlayerLoop.Run(0.2f);
			// The event from a fresh PlayMakerAnimation is expected to reach the second FSM but
			// not the first, which the chapter change has disabled.
			new GameObject("Animated", typeof(PlayMakerAnimation)).GetComponent<PlayMakerAnimation>().SendEvent("Surface");

			Assert.Empty(PlayerLoop.Exceptions);
			Assert.Equal(1, ChapterManager.Instance.ChapterNumber);
			Assert.False(fsms[0].enabled);
			Assert.DoesNotContain("Surface", fsms[0].EventsReceived);
			Assert.Equal("Surface", fsms[1].ActiveStateName);
			// The change is expected to activate chapter 1's object but not chapter 2's. It should
			// also copy chapter 1's far clip plane to the main camera and save 1 under the
			// chapters key.
			Assert.True(ChapterManager.Instance.chapterSettings[1].chapter.activeSelf);
			Assert.False(ChapterManager.Instance.chapterSettings[2].chapter.activeSelf);
			Assert.Equal(ChapterManager.Instance.chapterSettings[1].farClipPlane, Camera.main.farClipPlane);
			Assert.Equal(1, PlayerPrefs.GetInt(GameSave.CHAPTERS));
		}

		[Fact]
		public void WaitSendsItsEventAfterItsScaledTimeOrAtOnceWhenZero()
		{
			PlayMakerFSM fsm = World()[0];
			fsm.AddState("Zero", new Wait { time = 0f, finishEvent = Next });
			fsm.AddState("Hold", new Wait { time = 1f, finishEvent = Next });
			fsm.AddState("Done");
			fsm.AddTransition("Zero", "Next", "Hold");
			fsm.AddTransition("Hold", "Next", "Done");
			Go(fsm, "Zero");
			// A time scale of 0.5 stretches the 1 s wait to 2 s of real time. At 1.9 s it still
			// holds, and at 2.1 s it has moved to Done.
			Time.timeScale = 0.5f;

			// A zero wait needs only a single step to pass on its event.
			PlayerLoop.Step();
			Assert.Equal("Hold", fsm.ActiveStateName);
			PlayerLoop.Run(1.9f);
			Assert.Equal("Hold", fsm.ActiveStateName);
			PlayerLoop.Run(0.2f);
			Assert.Equal("Done", fsm.ActiveStateName);
		}

		[Fact]
		public void EarthAudioSendsItsEventHalfASecondAfterTheClipEnds()
		{
			PlayMakerFSM fsm = World()[0];
			// 2000 samples at 1000 Hz make a 2 s clip.
			AudioClip clip = AudioClip.Create("Theme", 2000, 1, 1000, false);
			fsm.AddState("Music", new PlayMusic { volume = 1f, audio = clip, finishedEvent = Next, fadeTime = 0f, fadeIn = false, queue = false });
			fsm.AddState("After");
			fsm.AddTransition("Music", "Next", "After");
			Go(fsm, "Music");
			// The music track is the second AudioSource on the audio manager, which the test
			// expects PlayMusic to play on.
			AudioSource track = AudioManager.Instance.GetComponents<AudioSource>()[1];
			// The same clip on a source of an FSM's own.
			GameObject go = AudioTests.Prefab("Radio", typeof(AudioSource), typeof(PlayMakerFSM));
			AudioSource radio = go.GetComponent<AudioSource>();
			PlayMakerFSM own = go.GetComponent<PlayMakerFSM>();
			own.AddState("Radio", new PlayAudio { volume = 1f, audio = clip, finishedEvent = Next, OverRideAudioSource = radio });
			own.AddState("After");
			own.AddTransition("Radio", "Next", "After");
			// The radio's object is activated only after its states are in place, so its FSM
			// starts in Radio together with the music.
			go.SetActive(true);

			PlayerLoop.Run(1.9f);
			Assert.True(track.isPlaying && track.clip == clip);
			// By 2.4 s both sources have stopped, yet both states still hold. At 2.6 s, more than
			// half a second past the clip's end, both have moved on.
			PlayerLoop.Run(0.5f);
			Assert.False(track.isPlaying || radio.isPlaying);
			Assert.Equal(new[] { "Music", "Radio" }, new[] { fsm.ActiveStateName, own.ActiveStateName });
			PlayerLoop.Run(0.2f);
			Assert.Equal(new[] { "After", "After" }, new[] { fsm.ActiveStateName, own.ActiveStateName });
		}

		[Fact]
		public void VRCameraFadeOutRunsOnRealTimeHidesUnderTheMenuAndEndsOnBlack()
		{
			PlayMakerFSM fsm = World()[0];
			fsm.AddState("Fade", new VRCameraFadeOut { colour = Color.black, time = 1f, finishEvent = Next });
			fsm.AddState("Black");
			fsm.AddTransition("Fade", "Next", "Black");
			Go(fsm, "Fade");
			// Time scale 0 does not stop the fade. The 0.5 s under the menu still counts even
			// though the screen stays invisible, so 0.25 s later the alpha is 0.75 of the 1 s
			// fade. After 0.3 s more, at 1.05 s, it has ended on black.
			Time.timeScale = 0f;
			GameMenu.isShowing = true;
			// The finally clears the static menu flag even when the run throws, so other tests do
			// not start with the menu showing.
			try { PlayerLoop.Run(0.5f); }
			finally { GameMenu.isShowing = false; }
			Assert.True(ScreenFadeManager.Instance.Invisible);

			PlayerLoop.Run(0.25f);
			Assert.Equal(0.75f, ScreenFadeManager.Instance.FadeColor.a, 2);
			Assert.Equal("Fade", fsm.ActiveStateName);
			PlayerLoop.Run(0.3f);
			Assert.Equal("Black", fsm.ActiveStateName);
			Assert.Equal(Color.black, ScreenFadeManager.Instance.FadeColor);
			Assert.False(ScreenFadeManager.Instance.Invisible);
		}

		[Fact]
		public void TheFinalKrillZoomBringsTheRigToTheOutShotThroughAScaledTurnedParent()
		{
			PlayMakerFSM fsm = World()[0];
			// The out shot is a child of chapter 3's object. The target sits under a parent turned
			// 90° and scaled 0.002. After 3.1 s the rig is expected at the out shot's world
			// position, carrying the 0.002 scale.
			Transform outShot = Scene.Object("CameraOutShot", ChapterManager.Instance.chapterSettings[3].chapter.transform).transform;
			outShot.position = new Vector3(3f, 20f, 8f);
			Transform krill = Scene.Object("KrillScale", null).transform;
			krill.position = new Vector3(1f, 10f, 2f);
			krill.rotation = Quaternion.Euler(0f, 90f, 0f);
			krill.localScale = Vector3.one * 0.002f;
			Transform target = Scene.Object("Target", krill).transform;
			fsm.AddState("Zoom", new LockCameraToKrillScale { target = target, isInitialZoom = false, isFinalZoom = true });
			Go(fsm, "Zoom");

			PlayerLoop.Run(3.1f);
			Assert.True(Vector3.Distance(outShot.position, PlayerRig.Instance.transform.position) < 0.001f, PlayerRig.Instance.transform.position.ToString());
			Assert.Equal(0.002f, PlayerRig.Instance.transform.localScale.x, 6);
		}

		/// <summary>The start with its onboarding page closed; returns the five chapter FSMs, each waiting in its first state.</summary>
		static PlayMakerFSM[] World()
		{
			StartGame();
			return PlayMakerManager.Instance.GetComponents<PlayMakerFSM>();
		}

		/// <summary>Leads the running FSM from its waiting state into the first state the test added.</summary>
		static void Go(PlayMakerFSM fsm, string state)
		{
			// The event is sent at once, so every state and transition the test needs must already
			// be added.
			fsm.AddTransition("Waiting", "Go", state);
			fsm.SendEvent("Go");
		}
	}
}
