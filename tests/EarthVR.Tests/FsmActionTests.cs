using System.Collections.Generic;
using EarthVR.Host;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using jalmebex;
using jalmebex.earth;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using Xunit;

namespace EarthVR.Tests
{
	public class FsmActionTests : EngineTest
	{
		static readonly FsmEvent Next = FsmEvent.GetFsmEvent("Next");

		[Fact]
		public void ChapterFsmAnnouncesWaitsAndChangesToTheNextChapter()
		{
			PlayMakerFSM[] fsms = World();
			var heard = new List<string>();
			GameEventManager.Instance.RegisterListener("OnGameStarted", () => heard.Add("OnGameStarted"));
			fsms[0].AddState("Announce", new GameEventAction { gameEvent = "OnGameStarted" });
			fsms[0].AddState("Hold", new Wait { time = 2f, finishEvent = Next });
			fsms[0].AddState("Change", new ChangeChapter { chapterNumber = 1 });
			fsms[0].AddTransition("Announce", "FINISHED", "Hold");
			fsms[0].AddTransition("Hold", "Next", "Change");
			fsms[1].AddState("Dive", new Wait { time = 100f });
			fsms[1].AddState("Surface");
			fsms[1].AddTransition("Dive", "Surface", "Surface");

			PlayerLoop.Run(1.9f);
			Assert.Equal(new[] { "OnGameStarted" }, heard);
			Assert.Equal(0, ChapterManager.Instance.ChapterNumber);
			PlayerLoop.Run(0.2f);
			new GameObject("Animated", typeof(PlayMakerAnimation)).GetComponent<PlayMakerAnimation>().SendEvent("Surface");

			Assert.Empty(PlayerLoop.Exceptions);
			Assert.Equal(1, ChapterManager.Instance.ChapterNumber);
			Assert.False(fsms[0].enabled);
			Assert.DoesNotContain("Surface", fsms[0].EventsReceived);
			Assert.Equal("Surface", fsms[1].ActiveStateName);
			Assert.True(ChapterManager.Instance.chapterSettings[1].chapter.activeSelf);
			Assert.False(ChapterManager.Instance.chapterSettings[2].chapter.activeSelf);
			Assert.Equal(101f, Camera.main.farClipPlane);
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
			Time.timeScale = 0.5f;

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
			AudioClip clip = AudioClip.Create("Theme", 2000, 1, 1000, false);
			fsm.AddState("Music", new PlayMusic { volume = 1f, audio = clip, finishedEvent = Next, fadeTime = 0f, fadeIn = false, queue = false });
			fsm.AddState("After");
			fsm.AddTransition("Music", "Next", "After");
			AudioSource track = AudioManager.Instance.GetComponents<AudioSource>()[1];

			PlayerLoop.Run(1.9f);
			Assert.True(track.isPlaying && track.clip == clip);
			PlayerLoop.Run(0.5f);
			Assert.False(track.isPlaying);
			Assert.Equal("Music", fsm.ActiveStateName);
			PlayerLoop.Run(0.2f);
			Assert.Equal("After", fsm.ActiveStateName);
		}

		[Fact]
		public void VRCameraFadeOutRunsOnRealTimeHidesUnderTheMenuAndEndsOnBlack()
		{
			PlayMakerFSM fsm = World()[0];
			fsm.AddState("Fade", new VRCameraFadeOut { colour = Color.black, time = 1f, finishEvent = Next });
			fsm.AddState("Black");
			fsm.AddTransition("Fade", "Next", "Black");
			Time.timeScale = 0f;
			GameMenu.isShowing = true;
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

		/// <summary>The chapter scene as ChapterManager, PlayerRig and the audio and fade managers need it; returns the five chapter FSMs.</summary>
		static PlayMakerFSM[] World()
		{
			PlayMakerFSM[] fsms = null;
			var mixer = new AudioMixer("Global", "Master", "Resonance");
			Resources.Register("Global", mixer);
			Scene.Load("Fsm", () =>
			{
				Scene.Object("App", null, typeof(EarthVRApp), typeof(GameEventManager), typeof(PreloadedTracking), typeof(Tracking));
				var rig = Scene.Object("PlayerRig", null, typeof(Rigidbody));
				rig.transform.position = new Vector3(0, 1, 0);
				var cam = Scene.Object("Camera", rig.transform, typeof(Camera), typeof(CalculateDepth));
				cam.tag = "MainCamera";
				var fade = Scene.Object("Fade", cam.transform, typeof(MeshRenderer));
				fade.GetComponent<Renderer>().sharedMaterial = new Material((Shader)null);
				Scene.Set(fade.AddComponent<ScreenFadeManager>(), "menuRenderer", Scene.Object("MenuFade", cam.transform, typeof(MeshRenderer)).GetComponent<Renderer>());
				var arm = Scene.Object("Arm", rig.transform, typeof(ControllerDevice));
				Scene.Set(arm.GetComponent<ControllerDevice>(), "_laserObject", Scene.Object("Laser", arm.transform, typeof(MeshRenderer)));
				Scene.Set(arm.GetComponent<ControllerDevice>(), "_selectorBeamAttachTransform", arm.transform);
				var beam = Scene.Object("Beam", rig.transform, typeof(SelectorBeam), typeof(LineRenderer)).GetComponent<SelectorBeam>();
				var dot = Scene.Object("Dot");
				Scene.Object("DotMesh", dot.transform, typeof(MeshRenderer));
				var cursor = Scene.Object("Cursor", null, typeof(Animator));
				Scene.Object("UI-Ring", Scene.Object("Canvas", cursor.transform).transform, typeof(Image));
				Scene.Set(beam, "_dotPrefab", dot);
				Scene.Set(beam, "_cursorPrefab", cursor);
				var playerRig = rig.AddComponent<PlayerRig>();
				Scene.Set(playerRig, "_camera", cam);
				Scene.Set(playerRig, "_subtitles", Scene.Object("Subtitles", rig.transform));
				Scene.Set(playerRig, "_armDaydream", arm);
				Scene.Set(playerRig, "_armOculus", Scene.Object("ArmOculus", rig.transform));
				Scene.Set(playerRig, "_armVirtualDaydream", Scene.Object("ArmVirtual", rig.transform));
				Scene.Set(playerRig, "_selectorBeam", beam);

				var world = Scene.Object("World");
				var settings = new ChapterSettings[6];
				for (int i = 0; i < 6; i++)
				{
					var chapter = Scene.Object("Chapter" + i, world.transform);
					settings[i] = new ChapterSettings { name = chapter.name, chapter = chapter, sideStories = Scene.Object("Side" + i, world.transform), farClipPlane = 100 + i, keepFromPreviousChapter = new GameObject[0] };
					foreach (string child in new[] { "ScalePosition", "KrillBallLocation", "CameraOutShot", "ScaleToKrill" })
						Scene.Object(child, chapter.transform);
				}
				Scene.Object("PlayerRig", settings[2].chapter.transform.Find("ScaleToKrill"));
				settings[0].cameraStartPoint = Scene.Object("Start0", settings[0].chapter.transform).transform;
				settings[0].cameraStartPoint.position = new Vector3(0, 1, 0);
				var ballRoot = Scene.Object("KrillBallRoot", world.transform);
				var ball = Scene.Object("KrillBall", ballRoot.transform, typeof(InstanceBall));
				ball.SetActive(false); // chapter 2's krill ball: only its parent is placed here

				var manager = Scene.Object("ChapterManager", null, typeof(ChapterManager), typeof(GameSave)).GetComponent<ChapterManager>();
				manager.chapterSettings = settings;
				manager.seaLevel = Scene.Object("SeaLevel", world.transform).transform;
				manager.aboveBelowSwitch = Scene.Object("Switch", world.transform).transform;
				manager.aboveBelowSwitchVO = Scene.Object("SwitchVO", world.transform).transform;
				manager.underWaterOnly = manager.aboveWaterOnly = manager.underWaterOnlyChapter4 = manager.aboveWaterOnlyChapter4 = new GameObject[0];
				manager.HDSea = Scene.Object("HDSea", world.transform);
				manager.LODSea = Scene.Object("LODSea", world.transform);
				manager.HDSeaChapter4 = Scene.Object("HDSea4", world.transform);
				manager.LODSeaChapter4 = Scene.Object("LODSea4", world.transform);
				manager.Bubbles = Scene.Object("Bubbles", world.transform, typeof(ParticleSystem));
				manager._krillBall = ball.GetComponent<InstanceBall>();

				var audio = Scene.Object("Audio");
				for (int i = 0; i < 6; i++) audio.AddComponent<AudioSource>().outputAudioMixerGroup = mixer.FindMatchingGroups("Master")[0];
				audio.AddComponent<AudioManager>();

				var playMaker = Scene.Object("PlayMaker", null, typeof(PlayMakerManager));
				fsms = new PlayMakerFSM[5];
				for (int i = 0; i < 5; i++) fsms[i] = playMaker.AddComponent<PlayMakerFSM>();
			});
			return fsms;
		}
	}
}
