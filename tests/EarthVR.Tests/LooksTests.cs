/*
 * Builds small scenes, runs them through the engine's player loop and checks what the look-related
 * behaviours write: global shader values, camera clip planes, renderer and object switches, and
 * line geometry. Each test loads its scene with Scene.Load, then moves a transform or sets a
 * field, steps frames with PlayerLoop.Step and reads the results back. The Sea, Rig and Chapters
 * helpers build the rig, six chapter settings and the save, FSM and audio objects that a chapter
 * change uses. The sea tests rely on Chapters placing both the sea level and the switch at 0.
 * Tests that change the refresh rate or the fake time scale put them back in finally.
 */
using EarthVR.Host;
using jalmebex;
using jalmebex.earth;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using Xunit;

namespace EarthVR.Tests
{
	/// <summary>
	/// Most tests end by asserting PlayerLoop.Exceptions is empty, so an exception in any frame
	/// fails them even when every value matches.
	/// </summary>
	public class LooksTests : EngineTest
	{
		[Fact]
		public void CrossingTheWaterLineSwapsChapterSeaAndObjectsAndSetsTheFogAndDepthGlobals()
		{
			ChapterManager chapters = Sea();
			ChapterSettings[] s = chapters.chapterSettings;
			Transform cam = PlayerRig.Instance.CameraTransform;

			// The camera starts at y = 1, above the sea. Chapter 0's ramp and falloff feed the
			// fog, chapter 1's falloff already feeds the creature falloff, and the far clip is
			// chapter 0's 100.
			PlayerLoop.Step(2);
			Assert.Same(s[0].colourRamp, Shader.GetGlobalTexture("_FogLookup"));
			Assert.Equal((Vector4)s[0].FallOff, Shader.GetGlobalVector("_FalloffDistance"));
			Assert.Equal((Vector4)s[1].FallOff, Shader.GetGlobalVector("_FalloffDistanceCreature"));
			// This test leaves XRDevice.refreshRate alone, unlike the high-spec test below, which
			// raises it to 72; 0.7 is the above-water value here.
			Assert.Equal(0.7f, Shader.GetGlobalFloat("_SeaTransparency"));
			Assert.Equal(100f, Camera.main.farClipPlane);

			// Between the sea level (0) and the switch, lowered to -0.15 on a low-spec device, the sea clears linearly.
			cam.position = new Vector3(0, -0.1f, 0);
			PlayerLoop.Step(2);
			// At -0.1 the camera is two thirds of the way to the switch at -0.15: 0.7 + 0.3 × (0.1
			// / 0.15) = 0.9. The chapter stays 0 until the switch is crossed.
			Assert.Equal(0.9f, Shader.GetGlobalFloat("_SeaTransparency"), 4);
			Assert.Equal(0, chapters.ChapterNumber);

			// A quarter metre under the switch: chapter 1's fog, its falloff eased in from 50.
			cam.position = new Vector3(0, -0.4f, 0);
			PlayerLoop.Step(2);
			Assert.Equal(1, chapters.ChapterNumber);
			Assert.Same(s[1].colourRamp, Shader.GetGlobalTexture("_FogLookup"));
			// With chapter 1's FallOff.x of 11 this works out to 50 + 0.5^0.2 × (11 − 50) ≈ 50 −
			// 0.871 × 39 ≈ 16.05, checked to three decimals.
			Assert.Equal(50f + Mathf.Pow(0.5f, 0.2f) * (s[1].FallOff.x - 50f), Shader.GetGlobalVector("_FalloffDistance").x, 3);
			Assert.Equal(1f, Shader.GetGlobalFloat("_SeaTransparency"));
			// 101 is chapter 1's far clip (100 + 1).
			Assert.Equal(101f, Camera.main.farClipPlane);
			// Going under starts the bubble particles and swaps the under-water and above-water
			// object sets.
			Assert.True(chapters.Bubbles.GetComponent<ParticleSystem>().isEmitting);
			Assert.True(chapters.underWaterOnly[0].activeSelf && !chapters.aboveWaterOnly[0].activeSelf);
			// The LOD sea takes over 2 m under the switch.
			Assert.True(chapters.HDSea.activeSelf);
			// -2.5 lies 2.35 m under the lowered switch at -0.15, beyond the 2 m hand-over point.
			cam.position = new Vector3(0, -2.5f, 0);
			PlayerLoop.Step(2);
			Assert.True(chapters.LODSea.activeSelf && !chapters.HDSea.activeSelf);

			// Back above the water, everything returns to chapter 0: the fog globals, the 0.7 sea,
			// the stopped bubbles, the HD sea and the above-water set.
			cam.position = new Vector3(0, 1, 0);
			PlayerLoop.Step(2);
			Assert.Equal(0, chapters.ChapterNumber);
			Assert.Same(s[0].colourRamp, Shader.GetGlobalTexture("_FogLookup"));
			Assert.Equal((Vector4)s[0].FallOff, Shader.GetGlobalVector("_FalloffDistance"));
			Assert.Equal(0.7f, Shader.GetGlobalFloat("_SeaTransparency"));
			Assert.False(chapters.Bubbles.GetComponent<ParticleSystem>().isEmitting);
			Assert.True(chapters.HDSea.activeSelf && chapters.aboveWaterOnly[0].activeSelf);
			Assert.False(chapters.LODSea.activeSelf || chapters.underWaterOnly[0].activeSelf);
			// The chapter change left the camera where the test put it.
			Near(new Vector3(0, 1, 0), cam.position);
			Assert.Empty(PlayerLoop.Exceptions);
		}

		[Fact]
		public void AManagerThatReplacesAnotherStartsTheBubblesUnderTheWater()
		{
			// Two managers are built, so the one returned is the second, the one that replaced the
			// first.
			ChapterManager chapters = Sea(2);
			PlayerLoop.Step(2);
			PlayerRig.Instance.CameraTransform.position = new Vector3(0, -0.4f, 0);
			PlayerLoop.Step(2);
			// The replacing manager is the instance, and it still reacts to the dive with chapter
			// 1 and emitting bubbles.
			Assert.Same(chapters, ChapterManager.Instance);
			Assert.Equal(1, chapters.ChapterNumber);
			Assert.True(chapters.Bubbles.GetComponent<ParticleSystem>().isEmitting);
			Assert.Empty(PlayerLoop.Exceptions);
		}

		[Fact]
		public void HighSpecHeadsetBlendsFalloffAndTransparencyAcrossTheSwitch()
		{
			// 72 is the refresh rate this test uses to reach the high-spec path; the finally block
			// sets it back to 60.
			UnityEngine.XR.XRDevice.refreshRate = 72f;
			try
			{
				ChapterManager chapters = Sea();
				PlayerLoop.Step(2);
				// Two metres each side of the switch (kept at 0): a metre above it the sea is 0.6 opaque, chapter 0's falloff.
				Assert.Equal(0f, chapters.aboveBelowSwitch.position.y);
				Assert.Equal(0.6f, Shader.GetGlobalFloat("_SeaTransparency"), 4);
				Assert.Equal(new Vector4(10, 2, 0.5f, 0), Shader.GetGlobalVector("_FalloffDistance"));

				// One metre below the switch the chapter is still 0, yet _SeaTransparency is 1 and
				// the falloff x is 10.5, halfway between chapter 0's 10 and chapter 1's 11.
				PlayerRig.Instance.CameraTransform.position = new Vector3(0, -1, 0);
				PlayerLoop.Step(2);
				Assert.Equal(0, chapters.ChapterNumber);
				Assert.Equal(1f, Shader.GetGlobalFloat("_SeaTransparency"));
				Assert.Equal(10.5f, Shader.GetGlobalVector("_FalloffDistance").x, 4);
				Assert.Empty(PlayerLoop.Exceptions);
			}
			finally { UnityEngine.XR.XRDevice.refreshRate = 60f; }
		}

		[Fact]
		public void ShaderClocksStepAboveFakeScaleOneAndSlowWithTheTimeScale()
		{
			// The scene holds the app, which owns the fake time scale, and one object with both
			// shader clocks. Its IncrementTime targets that same object and runs at 0.45 per
			// second.
			Scene.Load("Clocks", () =>
			{
				Scene.Object("App", null, typeof(EarthVRApp));
				var clocks = Scene.Object("Clocks", null, typeof(EternalShaderTime), typeof(IncrementTime));
				clocks.GetComponent<IncrementTime>().Target = clocks.transform;
				clocks.GetComponent<IncrementTime>()._speed = 0.45f;
			});
			try
			{
				EarthVRApp.FakeTimeScale = 10f;
				// 62 frames at 1/60 s make 1.0333 s, the figure all the later expectations build
				// on.
				PlayerLoop.Step(62);
				// 1.033 s at ten times: floor(5.17) tenths, not 0.05 a second.
				Assert.Equal(0.5f, Shader.GetGlobalFloat("_ShaderTime"), 5);

				EarthVRApp.FakeTimeScale = 0.5f;
				Time.timeScale = 0.5f;
				// 60 frames at time scale 0.5 add 0.5 s, for 1.5333 s in all. _ShaderTime is then
				// 1.5333 × 0.05 ≈ 0.0767 with no stepping, and _myTime is 1.5333 × 0.45 ≈ 0.69.
				PlayerLoop.Step(60);
				// Half a second more of game time; a fake scale below 1 does not slow the app's clock.
				Assert.Equal(1.5333f * 0.05f, Shader.GetGlobalFloat("_ShaderTime"), 4);
				Assert.Equal(1.5333f * 0.05f, Shader.GetGlobalFloat("_EternalShaderTime"), 4);
				Assert.Equal(1.5333f * 0.45f, Shader.GetGlobalFloat("_myTime"), 3);

				// The ramp passes 1 on the 42nd frame, drops to 0 and climbs again.
				Time.timeScale = 1f;
				// From 0.69, _myTime gains 0.0075 a frame (0.45 / 60). 41 frames give 0.9975 and
				// the 42nd gives 1.005, which resets it to 0, so the 6 frames left of 48 leave 6 ×
				// 0.0075 = 0.045.
				PlayerLoop.Step(48);
				Assert.Equal(6 * 0.0075f, Shader.GetGlobalFloat("_myTime"), 4);
				Assert.Empty(PlayerLoop.Exceptions);
			}
			finally { EarthVRApp.FakeTimeScale = 1f; }
		}

		[Fact]
		public void FoamRingFadesInAboveTheWaterLineAndOutBelowIt()
		{
			GameObject water = null, foam = null;
			Scene.Load("Foam", () =>
			{
				water = Scene.Object("Water");
				// The water sits just under the surface and is tilted 30 degrees about x. The foam
				// hangs 2 m along the water's forward axis with an x scale of 2.
				water.transform.position = new Vector3(5, -0.05f, 0);
				water.transform.rotation = Quaternion.Euler(30, 0, 0);
				foam = Scene.Object("Foam", water.transform, typeof(MeshRenderer), typeof(FoamRing));
				foam.transform.localPosition = new Vector3(0, 0, 2);
				foam.transform.localScale = new Vector3(2, 1, 1);
			});
			var renderer = foam.GetComponent<MeshRenderer>();

			// Just under the surface still counts as above the -0.08 limit: half faded in after half a second.
			PlayerLoop.Step(30);
			// It fades in at 1 per second, so 30 frames give 0.5.
			Assert.Equal(0.5f, renderer.material.GetFloat("_fresnelMult"), 4);
			// The tilt would put the foam at (5, -1.05, 1.732). It keeps z = 2 cos 30° ≈ 1.732,
			// but its height is pinned at 0.001.
			Near(new Vector3(5, 0.001f, 2 * Mathf.Cos(30 * Mathf.Deg2Rad)), foam.transform.position);
			// The x scale ends at 1.5, not the 2 set in the scene.
			Assert.Equal(1.5f, foam.transform.localScale.x, 4);

			// -0.1 is below the -0.08 limit, so the foam fades out at the same rate: 0.5 − 20/60 ≈
			// 0.167 after 20 frames. 11 more frames would take it past zero, and by then the
			// renderer is off.
			water.transform.position = new Vector3(5, -0.1f, 0);
			PlayerLoop.Step(20);
			Assert.True(renderer.enabled);
			Assert.Equal(0.5f - 20 / 60f, renderer.material.GetFloat("_fresnelMult"), 4);
			PlayerLoop.Step(11);
			Assert.False(renderer.enabled);
			Assert.Empty(PlayerLoop.Exceptions);
		}

		[Fact]
		public void EchoVisionSwitchesCamerasAndRenderersWhenDarkenCrossesOne()
		{
			GameObject echo = null;
			DarkenFog fog = null;
			Scene.Load("Echo", () =>
			{
				Rig();
				echo = Scene.Object("EchoCamera", null, typeof(Camera), typeof(EchovisionReplacement));
				var pulse = echo.GetComponent<EchovisionReplacement>();
				pulse._camera = echo.GetComponent<Camera>();
				pulse.Sphere = Scene.Object("Pulse").transform;
				pulse.Sphere2 = Scene.Object("Pulse2").transform;
				fog = Scene.Object("DarkenFog", null, typeof(Animator), typeof(DarkenFog)).GetComponent<DarkenFog>();
				// With Darken at 0 the first frame leaves echo vision off.
				fog.Darken = 0;
				fog.TurnOn = new[] { Scene.Object("On", null, typeof(MeshRenderer)).GetComponent<MeshRenderer>() };
				fog.TurnOff = new[] { Scene.Object("Off", null, typeof(MeshRenderer)).GetComponent<MeshRenderer>() };
				fog.EchovisionCamera = echo.GetComponent<Camera>();
			});
			Camera main = Camera.main, echoCamera = echo.GetComponent<Camera>();
			PlayerLoop.Step(1);
			Assert.False(fog.TurnOn[0].enabled);
			Assert.True(fog.TurnOff[0].enabled);

			// Darken reaching 1 switches everything in a single frame: echo mode, both renderer
			// lists, the two cameras and the animator's EchoOn bool.
			fog.Darken = 1;
			echo.GetComponent<EchovisionReplacement>().EchoFade = 0.25f;
			PlayerLoop.Step(1);
			Assert.True(PlayerRig.Instance.EchoMode);
			Assert.True(fog.TurnOn[0].enabled && !fog.TurnOff[0].enabled);
			Assert.True(echoCamera.enabled && !main.enabled);
			Assert.True(fog.GetComponent<Animator>().GetBool("EchoOn"));
			Assert.Equal(75f, Shader.GetGlobalFloat("EchoPulse"));

			// Any Darken under 1 switches back, and the value itself is published as _DarkenFog.
			fog.Darken = 0.5f;
			PlayerLoop.Step(1);
			Assert.False(PlayerRig.Instance.EchoMode);
			Assert.True(!fog.TurnOn[0].enabled && fog.TurnOff[0].enabled);
			Assert.True(main.enabled && !echoCamera.enabled);
			Assert.Equal(0.5f, Shader.GetGlobalFloat("_DarkenFog"));
			Assert.Empty(PlayerLoop.Exceptions);
		}

		[Fact]
		public void LightRaysEndAtWhatTheyHitOrAHundredUnitsAlongTheirWay()
		{
			GameObject wall = null;
			LightRaysRaycast rays = null;
			Scene.Load("Rays", () =>
			{
				rays = Scene.Object("Rays", null, typeof(LightRaysRaycast)).GetComponent<LightRaysRaycast>();
				// One line (no spread) runs straight along z from (10, 5, 0). The wall's unit box
				// at z = 20 has its near face at 19.5.
				rays.transform.position = new Vector3(10, 5, 0);
				rays.NumberLines = 1;
				rays.Spread = 0;
				rays.ReduceFactor = 4;
				rays.EndWidth = 2;
				rays.Live = true;
				wall = Scene.Object("Wall", null, typeof(BoxCollider));
				wall.transform.position = new Vector3(10, 5, 20);
			});
			PlayerLoop.Step(1);
			LineRenderer line = rays._lines[0];
			// Point index 9 sits at 0.9 of the hit distance: 0.9 × 19.5 = 17.55.
			Near(new Vector3(10, 5, 0.9f * 19.5f), line.GetPosition(9));
			// Expected end width: 1.95 / 4 = 0.4875.
			Assert.Equal(1.95f / 4, line.endWidth, 4);

			// With the wall inactive the ray runs its full 100 units. Point 9 lands at 90 and the
			// end width is 10 / (4 / 2) = 5.
			wall.SetActive(false);
			PlayerLoop.Step(1);
			Near(new Vector3(10, 5, 90), line.GetPosition(9));
			Assert.Equal(10f / (4f / 2f), line.endWidth, 4);
			Assert.Empty(PlayerLoop.Exceptions);
		}

		// The sea of chapters 0 and 1 as the app joins it: the rig, the chapters (each further manager replacing the last), the save, the FSMs and the audio the chapter change calls on.
		static ChapterManager Sea(int managers = 1)
		{
			ChapterManager chapters = null;
			// The audio sources need a mixer group, so a mixer named "Global" with a "Resonance"
			// group is registered before the scene loads.
			var mixer = new AudioMixer("Global", "Resonance");
			Resources.Register("Global", mixer);
			Scene.Load("Sea", () =>
			{
				Rig().transform.Find("Camera").position = new Vector3(0, 1, 0);
				// chapters ends up holding the last manager built.
				for (int i = 0; i < managers; i++) chapters = Chapters();
				Scene.Object("Save", null, typeof(GameEventManager), typeof(GameSave));
				Scene.Object("PlayMaker", null, typeof(PlayMakerFSM), typeof(PlayMakerFSM), typeof(PlayMakerFSM), typeof(PlayMakerFSM), typeof(PlayMakerFSM), typeof(PlayMakerManager));
				var audio = Scene.Object("Audio", null, typeof(AudioSource), typeof(AudioSource), typeof(AudioSource), typeof(AudioSource), typeof(AudioSource), typeof(AudioSource), typeof(AudioManager));
				// Every source is routed to the first group matched by an empty path.
				foreach (AudioSource a in audio.GetComponents<AudioSource>()) a.outputAudioMixerGroup = mixer.FindMatchingGroups("")[0];
			});
			return chapters;
		}

		/// <summary>
		/// Unity's == on Vector3 tolerates tiny float differences, so this checks approximate
		/// equality and puts both vectors in the failure message.
		/// </summary>
		static void Near(Vector3 expected, Vector3 actual) { Assert.True(expected == actual, expected + " != " + actual); }

		// The rig with its camera (main, with the depth fog) and what its Awake hands on: the arm's controller and the beam.
		static GameObject Rig()
		{
			var rig = Scene.Object("PlayerRig", null, typeof(Rigidbody), typeof(PlayerRig));
			// The camera child is named "Camera"; Sea finds it by that name to lift it to y = 1.
			var cam = Scene.Object("Camera", rig.transform, typeof(Camera), typeof(CalculateDepth));
			cam.tag = "MainCamera";
			var arm = Scene.Object("Arm", rig.transform, typeof(ControllerDevice));
			Scene.Set(arm.GetComponent<ControllerDevice>(), "_laserObject", Scene.Object("Laser", arm.transform, typeof(MeshRenderer)));
			var beam = Scene.Object("Beam", rig.transform, typeof(SelectorBeam));
			// The beam starts disabled.
			beam.GetComponent<SelectorBeam>().enabled = false;
			var cursor = Scene.Object("Cursor", null, typeof(Animator));
			// The cursor prefab carries a Canvas with a UI-Ring Image under it.
			Scene.Object("UI-Ring", Scene.Object("Canvas", cursor.transform).transform, typeof(Image));
			Scene.Set(beam.GetComponent<SelectorBeam>(), "_cursorPrefab", cursor);
			Scene.Set(beam.GetComponent<SelectorBeam>(), "_dotPrefab", Scene.Object("Dot", null, typeof(MeshRenderer)));
			var r = rig.GetComponent<PlayerRig>();
			Scene.Set(r, "_camera", cam);
			Scene.Set(r, "_selectorBeam", beam.GetComponent<SelectorBeam>());
			Scene.Set(r, "_armDaydream", arm);
			// The remaining rig fields each get a plain empty child.
			foreach (string f in new[] { "_subtitles", "_armOculus", "_armVirtualDaydream" }) Scene.Set(r, f, Scene.Object(f, rig.transform));
			return rig;
		}

		// Six chapters (fog ramp, far clip 100 + i, falloff (10 + i, 1 + i, 0.5)) from chapter 0; sea level and switch at 0, the chapter switch at -3.
		static ChapterManager Chapters()
		{
			var go = Scene.Object("Chapters", null, typeof(ChapterManager));
			var cm = go.GetComponent<ChapterManager>();
			cm.chapterSettings = new ChapterSettings[6];
			for (int i = 0; i < 6; i++)
				cm.chapterSettings[i] = new ChapterSettings { colourRamp = new Texture2D(1, 1), farClipPlane = 100 + i, chapter = Scene.Object("Chapter" + i, go.transform), sideStories = Scene.Object("Side" + i, go.transform), keepFromPreviousChapter = new GameObject[0], FallOff = new Vector3(10 + i, 1 + i, 0.5f) };
			Scene.Object("KrillBallLocation", cm.chapterSettings[2].chapter.transform);
			var ball = Scene.Object("KrillBall", Scene.Object("KrillBallParent", go.transform).transform, typeof(InstanceBall));
			// The krill ball starts inactive, under its own parent.
			ball.SetActive(false);
			cm._krillBall = ball.GetComponent<InstanceBall>();
			cm.underWaterOnly = new[] { Scene.Object("UnderWaterOnly", go.transform) };
			cm.aboveWaterOnly = new[] { Scene.Object("AboveWaterOnly", go.transform) };
			// Both chapter-4 lists share one empty array.
			cm.underWaterOnlyChapter4 = cm.aboveWaterOnlyChapter4 = new GameObject[0];
			cm.seaLevel = Scene.Object("SeaLevel", go.transform).transform;
			cm.aboveBelowSwitch = Scene.Object("Switch", go.transform).transform;
			cm.aboveBelowSwitchVO = Scene.Object("SwitchVO", go.transform).transform;
			cm.aboveBelowSwitchVO.position = new Vector3(0, -3, 0);
			cm.Bubbles = Scene.Object("Bubbles", go.transform, typeof(ParticleSystem));
			cm.HDSea = Scene.Object("HDSea", go.transform);
			cm.LODSea = Scene.Object("LODSea", go.transform);
			return cm;
		}
	}
}
