/*
 * Runs otter and urchin behaviour in a built chapter scene, steering with a simulated mouse button
 * and a beam turned toward targets. It checks positions, events, states and beam locks over many
 * frames. Build sets up the app, audio, fade and rig, then calls the test's creature callback
 * inside the same scene load. Hero, Otter, Waypoint and Path make the creatures and their routes.
 * Aim turns the beam and waits 20 frames, and Lasso adds a 1.2 s hold. The fields pass the beam
 * transform from Build, and the hero's waypoints from Hero, to the test bodies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EarthVR.Host;
using HutongGames.PlayMaker.Actions;
using jalmebex;
using jalmebex.earth;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using Xunit;

namespace EarthVR.Tests
{
	public class OtterTests : EngineTest
	{
		/// <summary>
		/// Set by Build; Aim rotates it.
		/// </summary>
		Transform _beam;
		/// <summary>
		/// Set by Hero; tests compare the otter's final position with its last point.
		/// </summary>
		Transform[] _path;

		[Fact]
		public void HeroOtterSwimsInWaitsForTheLassoAndDivesAlongItsPath()
		{
			AIOtter hero = null;
			Build(() => hero = Hero(Vector3.zero));
			var dives = new List<string>();
			GameEventManager.Instance.RegisterListener("OnStartedHeroDive", () => dives.Add("dive"));
			var lasso = hero.GetComponent<OtterLassoInteraction>();
			var beam = PlayerRig.Instance.SelectorBeam;

			PlayerLoop.Step(10);
			// Ten frames in, before OnReadyToStart, the hero has been placed 24 m out along z and
			// cannot be lassoed yet.
			Assert.Equal(24f, hero.transform.position.z, 3);
			Assert.False(lasso.CanInteract);
			GameEventManager.Instance.BroadcastEvent("OnReadyToStart");
			// After the start event it swims in to wait 2 to 4 m ahead, and the surface clip has
			// been put on some AudioSource.
			PlayerLoop.Run(15f);
			Assert.True(hero.IsInWaitingToBeLassoedState);
			Assert.True(lasso.CanInteract);
			Assert.InRange(hero.transform.position.z, 2f, 4f);
			Assert.Contains(UnityEngine.Object.FindObjectsOfType<AudioSource>(), a => a.clip?.name == "surface");

			Lasso(hero);
			Assert.False(hero.IsInWaitingToBeLassoedState);
			// Lassoing raises OnStartedHeroDive exactly once.
			Assert.Equal(new[] { "dive" }, dives);
			bool autoLocked = false;
			// 15 s of frames. autoLocked records whether the beam auto-locked onto the lasso on
			// any frame; in Hero only the middle waypoint has the auto-lock flag.
			for (int i = 0; i < 60 * 15; i++)
			{
				PlayerLoop.Step();
				autoLocked |= beam.AutoLockedObject == lasso;
			}
			Assert.True(autoLocked);
			// By the end the lock has gone, the otter sits at the last waypoint and the rig has
			// been pulled past z = 10.
			Assert.Null(beam.AutoLockedObject);
			Assert.True(Vector3.Distance(hero.transform.position, _path[2].position) < 0.1f, hero.transform.position.ToString());
			Assert.True(PlayerRig.Instance.transform.position.z > 10f, PlayerRig.Instance.transform.position.ToString());
			Assert.Empty(PlayerLoop.Exceptions);
		}

		[Fact]
		public void AutoLockWaypointsHoldTheDiveAfterLettingGoThenTheHeroWaitsAheadUntilLassoedAgain()
		{
			AIOtter hero = null;
			PlayMakerFSM fsm = null;
			Build(() =>
			{
				hero = Hero(new Vector3(0, -1, 2));
				fsm = Scene.Object("Chapter1", null, typeof(PlayMakerFSM)).GetComponent<PlayMakerFSM>();
				fsm.AddState("Intro");
				// The SKIP transition runs OtterToLassos on the hero, which puts it straight into
				// the waiting state at (0, 0, 3).
				fsm.AddState("Otter to lassos", new OtterToLassos { HeroOtter = hero });
				fsm.AddTransition("Intro", "SKIP", "Otter to lassos");
			});
			var lasso = hero.GetComponent<OtterLassoInteraction>();
			var beam = PlayerRig.Instance.SelectorBeam;
			var look = hero.GetComponent<OtterAnimControl>();
			PlayerLoop.Step();
			fsm.SendEvent("SKIP");
			PlayerLoop.Step();
			Assert.True(hero.IsInWaitingToBeLassoedState);
			Assert.Equal(new Vector3(0, 0, 3), hero.transform.position);
			var model = hero.transform.Find("Model");
			PlayerLoop.Run(2f);
			// While it waits, the model child bobs off its rest height by up to 0.7.
			Assert.InRange(Mathf.Abs(model.localPosition.y), 0.001f, 0.7f);

			Lasso(hero);
			// Hold until the auto-lock takes over (at most 10 s), then let go; the lock keeps the
			// dive going without the button.
			for (int i = 0; i < 60 * 10 && beam.AutoLockedObject != lasso; i++)
				PlayerLoop.Step();
			Input.Release(KeyCode.Mouse0);
			PlayerLoop.Run(1f);
			Assert.Same(lasso, beam.LockedAndReadyObject);
			Assert.Null(look.LookTarget);
			// Wait out the auto-lock, then step one more frame before checking.
			for (int i = 0; i < 60 * 10 && beam.AutoLockedObject == lasso; i++)
				PlayerLoop.Step();
			PlayerLoop.Step();
			Assert.Null(beam.LockedObject);
			Assert.Same(PlayerRig.Instance.CameraTransform, look.LookTarget);
			Assert.Contains(PreloadedTracking.Events, e => e.Action == "Creature Lassoed" && e.Label == "Otter");
			PlayerLoop.Run(3f);
			// After 3 s the hero's target lies within ±2 m in x, ±1 m in y and ±2 m in z of a
			// point 2.6 m ahead of the rig along z.
			Vector3 fromCentre = hero.GetComponent<OtterMovementControl>().TargetPoint - PlayerRig.Instance.transform.position - new Vector3(0, 0, 2.6f);
			Assert.True(Mathf.Abs(fromCentre.x) <= 2f && Mathf.Abs(fromCentre.y) <= 1f && Mathf.Abs(fromCentre.z) <= 2f, fromCentre.ToString());

			Lasso(hero);
			Assert.Null(look.LookTarget);
			PlayerLoop.Run(10f);
			// After the second lasso the hero finishes the path with its model back at rest.
			Assert.True(Vector3.Distance(hero.transform.position, _path[2].position) < 0.1f, hero.transform.position.ToString());
			Assert.Equal(Vector3.zero, model.localPosition);
			Assert.Empty(PlayerLoop.Exceptions);
		}

		[Fact]
		public void TheHerosIntroValuesKeepItsOwnDragPointWhenTheIntroOneIsGone()
		{
			AIOtter hero = null;
			Build(() => hero = Hero(Vector3.zero));
			var lasso = hero.GetComponent<OtterLassoInteraction>();
			Transform own = lasso.DragPoint;
			GameObject intro = Scene.Object("IntroDragPoint", hero.transform);
			Scene.Set(lasso, "_introDragPoint", intro.transform);
			// Object.Destroy takes effect at the end of the frame, so the step below lets the
			// intro point vanish before UseIntroValues reads it.
			UnityEngine.Object.Destroy(intro);
			PlayerLoop.Step();
			lasso.UseIntroValues();
			Assert.Same(own, lasso.DragPoint);
		}

		[Fact]
		public void GroupSendsOneOtterAtATimeToTheSurfaceAndToThePlayer()
		{
			AIOtter[] otters = null;
			Transform urchin = null;
			Build(() =>
			{
				var group = Scene.Object("Otters", null, typeof(OtterGroupController)).GetComponent<OtterGroupController>();
				// Four otters around the group at y = -8: the hero, two sea-bed otters and the
				// urchin eater.
				group.transform.position = new Vector3(0, -8, 10);
				otters = new[]
				{
					Otter("Hero", AIOtter.BehaviourType.Hero, new Vector3(0, -8, 10), typeof(OtterLassoInteraction)),
					Otter("Left", AIOtter.BehaviourType.GenericSeaBed, new Vector3(-3, -8, 12)),
					Otter("Right", AIOtter.BehaviourType.GenericSeaBed, new Vector3(3, -8, 12)),
					Otter("Eater", AIOtter.BehaviourType.UrchinEater, new Vector3(3, -8, 14)),
				};
				// The urchin point names the animator trigger to fire and the prop to pick up; the
				// eater's Paw is where the prop goes.
				var point = Scene.Object("UrchinPoint", null, typeof(CannedAnimTarget)).GetComponent<CannedAnimTarget>();
				point.transform.position = new Vector3(4, -9, 18);
				urchin = Scene.Object("Urchin", point.transform).transform;
				Scene.Set(point, "_animTriggerName", "TriggerPickUpUrchin");
				Scene.Set(point, "_targetProp", urchin);
				Scene.Set(otters[3].GetComponent<OtterAnimControl>(), "_propJoint", Scene.Object("Paw", otters[3].transform).transform);
				Scene.Set(group, "_otters", otters);
				Scene.Set(group, "_urchinPoints", new[] { point });
				Scene.Set(group, "_genericUrchinSearchPoints", new Transform[0]);
				Scene.Set(group, "_eventStartUrchinHunt", "OnStartUrchinHunt");
				// Each otter's model bobs with the waves while the otter is at the surface.
				Scene.Object("Water", null, typeof(WaterSurfaceManager));
				foreach (var otter in otters)
					Scene.Set(otter.gameObject.AddComponent<WaterHeightAffector>(), "_affectedChild", Scene.Object("Model", otter.transform).transform);
			});
			PlayerLoop.Step();
			GameEventManager.Instance.BroadcastEvent("OnPlayerArrivedAtSeaBed");
			GameEventManager.Instance.BroadcastEvent("OnStartUrchinHunt");
			var eater = otters[3].GetComponent<Animator>();

			var surfaced = new HashSet<AIOtter>();
			var approached = new HashSet<AIOtter>();
			float bob = 0f;
			// 40 s of frames.
			for (int i = 0; i < 60 * 40; i++)
			{
				PlayerLoop.Step();
				if (eater.GetBool("TriggerPickUpUrchin"))
				{
					// The grab animation: its pick-up event, then the swim it ends in.
					eater.ResetTrigger("TriggerPickUpUrchin");
					otters[3].SendMessage("AnimEventPickUp");
					eater.Play("SwimWithUrchin");
				}
				// On every frame, at most one otter may be away (not the eater and not interacting
				// with the player) and at most one may be approaching.
				var away = otters.Where(o => !o.IsUrchinEater && !o.IsInInteractWithPlayerState).ToList();
				var near = otters.Where(o => o.IsApproachingPlayer).ToList();
				Assert.True(away.Count <= 1 && near.Count <= 1, $"{Time.time}: {away.Count} away, {near.Count} approaching");
				surfaced.UnionWith(away);
				approached.UnionWith(near);
				// bob keeps the largest gap seen between an otter's height and its model's height.
				bob = Mathf.Max(bob, otters.Max(o => Mathf.Abs(o.transform.Find("Model").position.y - o.transform.position.y)));
			}
			// By the end, all three non-eaters have been away once, the urchin has moved to the
			// paw and been hidden, and the eater is with the player.
			Assert.Equal(3, surfaced.Count);
			Assert.True(bob > 0.1f, bob.ToString());
			Assert.True(approached.Count >= 2);
			Assert.Equal("Paw", urchin.parent.name);
			Assert.False(urchin.gameObject.activeSelf);
			Assert.True(otters[3].IsInInteractWithPlayerState);
			Assert.Empty(PlayerLoop.Exceptions);
		}

		[Fact]
		public void LassoedUrchinWalksToTheKelpOnlyWhileHeldAndEatsForFiveHeldSeconds()
		{
			AIUrchin urchin = null;
			Build(() =>
			{
				urchin = Scene.Object("Urchin", null, typeof(Animator), typeof(UrchinMovementControl), typeof(UrchinAnimControl), typeof(LassoInteraction), typeof(SphereCollider), typeof(AIUrchin)).GetComponent<AIUrchin>();
				urchin.gameObject.layer = Layers.Interactive;
				urchin.transform.position = new Vector3(0, -3, 4);
				Scene.Set(urchin.GetComponent<LassoInteraction>(), "_eventTargetReached", "OnLassoReachedUrchin");
				// The kelp waypoint is 0.6 m beyond the urchin's start, and the being-eaten point
				// is 1.2 m beyond it.
				Scene.Set(urchin, "_pathToKelp", Path(Waypoint(new Vector3(0, -3, 4.6f))));
				Scene.Set(urchin, "_pathToBeingEaten", Path(Waypoint(new Vector3(0, -3, 5.2f))));
			});
			int lassoed = 0;
			GameEventManager.Instance.RegisterListener("OnUrchinLassoed", () => lassoed++);
			var animator = urchin.GetComponent<Animator>();
			try
			{
				PlayerLoop.Step();
				Assert.True(urchin.IsWaitingToBeLassoed);
				// The chapter's FSM makes the urchin lassoable; the player's pull to it sends OnLassoReachedUrchin.
				urchin.GetComponent<LassoInteraction>().CanInteract = true;
				Aim(urchin.transform);
				Input.Press(KeyCode.Mouse0);
				// Hold until OnUrchinLassoed first fires (at most 30 s). The app's fake time scale
				// is 10 at that point; the finally block puts it back to 1.
				for (int i = 0; i < 60 * 30 && lassoed == 0; i++)
					PlayerLoop.Step();
				Assert.Equal(10f, EarthVRApp.FakeTimeScale);
				PlayerLoop.Run(1f);
				Input.Release(KeyCode.Mouse0);
				PlayerLoop.Run(1f);
				Vector3 halted = urchin.transform.position;
				PlayerLoop.Run(2f);
				// Once released, the urchin stops short of the kelp at 4.6 and stays put for 2 s.
				Assert.Equal(halted, urchin.transform.position);
				Assert.InRange(halted.z, 4.05f, 4.5f);

				Aim(urchin.transform);
				Input.Press(KeyCode.Mouse0);
				// Holding again walks it on until Eating is set, which must happen within 5 cm of
				// the kelp point.
				for (int i = 0; i < 60 * 30 && !animator.GetBool("Eating"); i++)
					PlayerLoop.Step();
				Assert.True(Vector3.Distance(urchin.transform.position, new Vector3(0, -3, 4.6f)) < 0.05f, urchin.transform.position.ToString());
				// Eating time counts only while held: 3 s now, then 1.8 s more still eating,
				// ending within 2.2 s. That is about five held seconds, and the end raises
				// OnUrchinLassoed a second time.
				PlayerLoop.Run(3f);
				Input.Release(KeyCode.Mouse0);
				PlayerLoop.Step(100);
				Aim(urchin.transform);
				Assert.False(animator.GetBool("Eating"));
				Input.Press(KeyCode.Mouse0);
				PlayerLoop.Run(1.8f);
				Assert.True(animator.GetBool("Eating"));
				Assert.Equal(1, lassoed);
				PlayerLoop.Run(0.4f);
				Assert.False(animator.GetBool("Eating"));
				Assert.Equal(2, lassoed);
				// After eating, it moves on to the being-eaten point at z = 5.2.
				PlayerLoop.Run(20f);
				Assert.True(Vector3.Distance(urchin.transform.position, new Vector3(0, -3, 5.2f)) < 0.05f, urchin.transform.position.ToString());
			}
			finally { EarthVRApp.FakeTimeScale = 1f; }
			Assert.Empty(PlayerLoop.Exceptions);
		}

		void Aim(Transform target)
		{
			// The 20 frames give the beam time to select what it now points at.
			_beam.rotation = Quaternion.LookRotation(target.position - _beam.position);
			PlayerLoop.Step(20);
		}

		void Lasso(AIOtter hero)
		{
			Aim(hero.transform);
			Input.Press(KeyCode.Mouse0);
			PlayerLoop.Run(1.2f);
			// The dive animation ends in the swim loop.
			hero.GetComponent<Animator>().Play("Swim");
		}

		AIOtter Hero(Vector3 position)
		{
			// Three waypoints stepping down and out; only the middle one auto-locks.
			_path = new[] { new Vector3(0, -2, 6), new Vector3(0, -4, 9), new Vector3(0, -6, 12) }.Select((p, i) => Waypoint(p, i == 1)).ToArray();
			var hero = Otter("Hero", AIOtter.BehaviourType.Hero, position, typeof(OtterLassoInteraction), typeof(OtterAudioControl), typeof(WaterHeightAffector), typeof(SphereCollider));
			Scene.Set(hero, "_path", Path(_path));
			Scene.Set(hero.GetComponent<WaterHeightAffector>(), "_affectedChild", Scene.Object("Model", hero.transform).transform);
			var audio = hero.GetComponent<OtterAudioControl>();
			// Clip lengths: squeak 0.5 s, dive and surface 1 s each.
			Scene.Set(audio, "_SqueakSFX", new[] { AudioClip.Create("squeak", 22050, 1, 44100, false) });
			Scene.Set(audio, "_DiveSFX", new[] { AudioClip.Create("dive", 44100, 1, 44100, false) });
			Scene.Set(audio, "_AtSurfaceSFX", new[] { AudioClip.Create("surface", 44100, 1, 44100, false) });
			return hero;
		}

		void Build(Action creatures)
		{
			Layers.Name();
			// A fixed seed of 1 makes the Random draws repeat from run to run.
			UnityEngine.Random.InitState(1);
			var mixer = new AudioMixer("Global", "Resonance");
			Resources.Register("Global", mixer);
			Scene.Load("Chapter1", () =>
			{
				Scene.Object("App", null, typeof(EarthVRApp), typeof(GameEventManager), typeof(CreatureListManager), typeof(PreloadedTracking), typeof(Tracking), typeof(WaterSurfaceManager));
				var audio = Scene.Object("Audio", null, Enumerable.Repeat(typeof(AudioSource), 6).Concat(new[] { typeof(AudioManager), typeof(ChapterManager) }).ToArray());
				foreach (var source in audio.GetComponents<AudioSource>())
					source.outputAudioMixerGroup = mixer.FindMatchingGroups("Resonance")[0];
				// The six sources go to the Resonance group. The AudioManager and ChapterManager
				// beside them are disabled, though the chapter manager still gets a Bubbles
				// object.
				audio.GetComponent<AudioManager>().enabled = false;
				var chapters = audio.GetComponent<ChapterManager>();
				chapters.enabled = false;
				chapters.Bubbles = audio;
				var fade = Scene.Object("Fade", null, typeof(MeshRenderer), typeof(ScreenFadeManager));
				fade.GetComponent<Renderer>().sharedMaterial = new Material((Shader)null);
				Scene.Set(fade.GetComponent<ScreenFadeManager>(), "menuRenderer", fade.GetComponent<Renderer>());

				var rig = Scene.Object("Rig", null, typeof(Rigidbody), typeof(PlayerRig));
				var camera = Scene.Object("Camera", rig.transform, typeof(Camera));
				camera.tag = "MainCamera";
				var arm = Scene.Object("Arm", rig.transform, typeof(ControllerDevice));
				Scene.Set(arm.GetComponent<ControllerDevice>(), "_laserObject", Scene.Object("Laser", arm.transform, typeof(MeshRenderer)));
				Scene.Set(arm.GetComponent<ControllerDevice>(), "_selectorBeamAttachTransform", arm.transform);
				var beam = Scene.Object("Beam", rig.transform, typeof(SelectorBeam)).GetComponent<SelectorBeam>();
				_beam = beam.transform;
				// The beam sits offset from the rig, and Aim measures its direction from this
				// point.
				_beam.localPosition = new Vector3(0.2f, -0.3f, 0.3f);
				var cursor = Scene.Object("Cursor", null, typeof(Animator));
				Scene.Object("UI-Ring", Scene.Object("Canvas", cursor.transform).transform, typeof(Image));
				Scene.Set(beam, "_cursorPrefab", cursor);
				Scene.Set(beam, "_dotPrefab", Scene.Object("Dot", null, typeof(MeshRenderer)));
				var player = rig.GetComponent<PlayerRig>();
				Scene.Set(player, "_camera", camera);
				Scene.Set(player, "_selectorBeam", beam);
				Scene.Set(player, "_armDaydream", arm);
				foreach (string field in new[] { "_subtitles", "_armVirtualDaydream", "_armOculus" })
					Scene.Set(player, field, Scene.Object(field, rig.transform));
				// creatures runs last inside the load, so the creatures join the same scene after
				// the app and rig exist.
				creatures();
			});
		}

		static AIOtter Otter(string name, AIOtter.BehaviourType type, Vector3 position, params Type[] extra)
		{
			// AIOtter is added after the animator, the movement and animation controls and any
			// extras.
			var go = Scene.Object(name, null, new[] { typeof(Animator), typeof(OtterMovementControl), typeof(OtterAnimControl) }.Concat(extra).Concat(new[] { typeof(AIOtter) }).ToArray());
			go.layer = Layers.Interactive;
			go.transform.position = position;
			// Scene.Set returns the object it set, here the AIOtter.
			return Scene.Set(go.GetComponent<AIOtter>(), "_behaviourType", type);
		}

		static Transform Waypoint(Vector3 position, bool autoLock = false)
		{
			var go = Scene.Object("Waypoint", null, typeof(WaypointInfo));
			go.transform.position = position;
			Scene.Set(go.GetComponent<WaypointInfo>(), "_autoLock", autoLock);
			return go.transform;
		}

		static WaypointPath Path(params Transform[] points)
		{
			// A new WaypointPath with the given transforms as its points.
			return Scene.Set(new WaypointPath(), "_points", points);
		}
	}
}
