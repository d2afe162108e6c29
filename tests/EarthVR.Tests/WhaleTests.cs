/*
 * Builds a small chapter-three scene in code and drives it with game events and simulated time.
 * The scene holds the app managers, the rig with its arm and beam, a hero whale with two waypoint
 * paths, a timeline and the splash objects. The tests check the whale's intro, the timeline
 * hand-off, the lasso and tow, a timeline's answers to pause and resume, and a delayed animation
 * trigger. BuildChapter fills the fields that the whale tests read. _heard gathers the events that
 * the registered listeners catch after each scene loads.
 */
using System.Collections.Generic;
using EarthVR.Host;
using jalmebex;
using jalmebex.earth;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using UnityEngine.UI;
using Xunit;

namespace EarthVR.Tests
{
	public class WhaleTests : EngineTest
	{
		/// <summary>
		/// These are the last waypoints of the intro and main paths. BuildChapter takes only their
		/// z when placing waypoints, and all waypoints share x 0 and y -5.
		/// </summary>
		static readonly Vector3 IntroEnd = new Vector3(0, -5, 7), MainEnd = new Vector3(0, -5, 19);
		/// <summary>
		/// Event names in arrival order, compared with exact lists in the timeline test.
		/// </summary>
		readonly List<string> _heard = new List<string>();
		AIWhale _whale;
		WhaleConstrainPlayerRig _pin;
		TriggerSplash _splash;
		Transform _dragPoint;

		[Fact]
		public void HeroWhaleGoesFromItsIntroPathThroughTheTimelineToTheLassoAndTowsThePlayerAlongTheMainPath()
		{
			BuildChapter("Timeline_Whale_Intro");
			Transform whale = _whale.transform, rig = PlayerRig.Instance.transform;
			// In 2 s the whale leaves z 12 and heads along its intro path, so it must already be
			// below z 11.5.
			PlayerLoop.Run(2f);
			Assert.Contains("WhaleReadyToPlayIntro", _heard);
			Assert.True(whale.position.z < 11.5f, "swims its intro path towards z 9: " + whale.position);

			Send("PlayWhaleIntro");
			_splash.BlowOut(); // as the timeline's signal calls it
			PlayerLoop.Run(1f);
			// This is where the timeline froze the whale. It is compared again after the timeline
			// ends.
			Vector3 held = whale.position;
			Assert.True(_pin.enabled);
			// The pin's offset (0, 0, -6) puts the rig 6 m behind the whale.
			Assert.True((rig.position - (held + _pin.Offset)).magnitude < 1e-3f, "rig pinned to the whale: " + rig.position);
			Assert.Equal(0.4f, _whale.GetComponent<WhaleAnimControl>().BendX);
			Assert.True((_splash.BlowOutGO.transform.position - (held + Vector3.up)).magnitude < 1e-3f);
			// 1 s plus 1.5 s passes the 2 s timeline, so it has finished and released the pin.
			PlayerLoop.Run(1.5f);
			Assert.Contains("WhaleIntroDone", _heard);
			Assert.False(_pin.enabled);
			Assert.True((whale.position - held).magnitude < 1e-3f, "the timeline held the whale");

			Lasso();
			Assert.Contains("WhaleLassoed", _heard);
			Assert.Same(_whale.GetComponent<WhaleLassoInteraction>(), PlayerRig.Instance.SelectorBeam.AutoLockedObject);
			_whale.CalledFromPlayMakerForQuickStart(); // as the chapter's FSM calls it once lassoed
			// Twelve seconds cover the main path from z 13 to 19 and the tow behind it.
			PlayerLoop.Run(12f);
			// The tracking point stopped at the path's end with the drag point 1 m behind it, and the rig is
			// towed to its close range (1 m) short of the drag point, while the whale swims on past.
			Assert.Null(_dragPoint.parent);
			// With MainEnd at z 19, the drag point is expected at 18 and the rig at 17, to one
			// decimal place.
			Assert.Equal(MainEnd.z - 1f, _dragPoint.position.z, 1);
			Assert.Equal(MainEnd.z - 2f, rig.position.z, 1);
			Assert.True(whale.position.z > MainEnd.z, "swam the main path: " + whale.position);
			Assert.False(_splash.BlowOutGO.activeSelf);

			// Following the path again gives up the auto-lock and re-parents the drag point under
			// the whale.
			Send("WhaleFollowPath");
			PlayerLoop.Step(2);
			Assert.Null(PlayerRig.Instance.SelectorBeam.AutoLockedObject);
			Assert.Same(whale, _dragPoint.parent);
			Assert.Empty(PlayerLoop.Exceptions);
		}

		[Fact]
		public void AnotherTimelineHandsTheWhaleBackToItsIntroPathAtWhoseEndItMillsAboutUntilLassoable()
		{
			// Same chapter, but a different timeline is built under this name. After it ends, the
			// whale is expected back on its intro path instead of frozen.
			BuildChapter("Timeline_Whale_Breach");
			Transform whale = _whale.transform;
			var lasso = _whale.GetComponent<WhaleLassoInteraction>();
			PlayerLoop.Run(2f);
			Send("PlayWhaleIntro");
			PlayerLoop.Run(2.5f);
			Assert.Contains("WhaleIntroDone", _heard);
			// Still above z 9.5, so the whale had not yet reached its first intro waypoint at z 9.
			float handedBackAt = whale.position.z;
			PlayerLoop.Run(11f);
			// Off the path's line (x 0) but within the mill-about range (2, 1, 2) of the intro's end.
			Vector3 away = whale.position - IntroEnd;
			Assert.True(handedBackAt > 9.5f && Mathf.Abs(away.x) > 0.2f && Mathf.Abs(away.x) <= 2f && Mathf.Abs(away.z) <= 2f, "mills about the intro's end: " + away);
			// The whale stays unlassoable until WhaleLassoable is broadcast, even after milling
			// about for 11 s.
			Assert.False(lasso.CanInteract);
			Send("WhaleLassoable");
			Assert.True(lasso.CanInteract);
			Assert.Empty(PlayerLoop.Exceptions);
		}

		[Fact]
		public void TimelinesAnswerPauseAndResumeOnlyWhilePlayingAndPlayOnce()
		{
			// Both timelines start on Go and run 2 s. Only the held one has _tempHackHoldAtEnd
			// set.
			PlayableDirector held = null, ends = null;
			Scene.Load("Timelines", () =>
			{
				Scene.Object("App", null, typeof(GameEventManager));
				ends = Timeline("Timeline_A", "Go", "DoneA", 2f).GetComponent<PlayableDirector>();
				held = Scene.Set(Timeline("Timeline_B", "Go", "DoneB", 2f), "_tempHackHoldAtEnd", true).GetComponent<PlayableDirector>();
			});
			// These are registered after Scene.Load, when GameEventManager.Instance is the App's
			// component. Each lambda captures its own loop variable.
			foreach (string e in new[] { "DoneA", "DoneB" })
				GameEventManager.Instance.RegisterListener(e, () => _heard.Add(e));

			Send("Go");
			PlayerLoop.Run(1f);
			Send("Pause");
			PlayerLoop.Run(3f);
			// Paused at 1 s, the timeline stays at 1.0 through 3 s of loop time.
			Assert.Equal(1.0, ends.time, 2);
			Assert.Equal(PlayState.Paused, held.state);
			Assert.Empty(_heard);
			Send("Resume");
			// After resuming, 1.1 s more passes the 2 s end. Only DoneA arrives, and that timeline
			// rewinds to 0 and sits paused.
			PlayerLoop.Run(1.1f);
			Assert.Equal(new[] { "DoneA" }, _heard);
			Assert.Equal(0.0, ends.time);
			Assert.Equal(PlayState.Paused, ends.state);
			// The held one finished without a word and keeps its last frame, deaf to Pause now.
			Send("Pause");
			// A second Go must not restart either timeline. The held one stays Playing at 2.0, and
			// no second DoneA comes.
			Send("Go");
			PlayerLoop.Run(3f);
			Assert.Equal(PlayState.Playing, held.state);
			Assert.Equal(2.0, held.time);
			Assert.Equal(PlayState.Paused, ends.state);
			Assert.Equal(new[] { "DoneA" }, _heard);
			Assert.Empty(PlayerLoop.Exceptions);
		}

		[Fact]
		public void WhaleAnimationPlaysOnlyItsDelayAfterTheGameStarted()
		{
			Animator animator = null;
			Scene.Load("Title", () =>
			{
				Scene.Object("App", null, typeof(GameEventManager));
				var trigger = Scene.Object("Whale", null, typeof(Animator), typeof(WhaleAnimationTrigger)).GetComponent<WhaleAnimationTrigger>();
				Scene.Set(trigger, "_animName", "Breach");
				Scene.Set(trigger, "_delayBy", 1f);
				animator = trigger.GetComponent<Animator>();
			});
			// Three seconds without OnGameStarted must not start Breach.
			PlayerLoop.Run(3f);
			Assert.False(animator.GetCurrentAnimatorStateInfo(0).IsName("Breach"));
			Send("OnGameStarted");
			// 0.9 s is short of the 1 s delay, and 0.2 s more passes it.
			PlayerLoop.Run(0.9f);
			Assert.False(animator.GetCurrentAnimatorStateInfo(0).IsName("Breach"));
			PlayerLoop.Run(0.2f);
			Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Breach"));
			Assert.Empty(PlayerLoop.Exceptions);
		}

		/// <summary>
		/// Announces the whale as lassoable and gives the beam two frames to lock on. Then it holds
		/// the mouse button 1.5 s and releases it.
		/// </summary>
		void Lasso()
		{
			Send("WhaleLassoable");
			PlayerLoop.Step(2);
			Input.Press(KeyCode.Mouse0);
			PlayerLoop.Run(1.5f);
			Input.Release(KeyCode.Mouse0);
			PlayerLoop.Step(2);
		}

		/// <summary>
		/// Every event goes through the shared GameEventManager, so listeners and components in the
		/// scene hear it the same way.
		/// </summary>
		void Send(string gameEvent) { GameEventManager.Instance.BroadcastEvent(gameEvent); }

		/// <summary>
		/// Chapter 3 as its scene joins it: the app and its managers, the player rig with its arm and beam, the hero
		/// whale 12 m ahead with its intro path (z 9, 7) and lasso-locking main path (z 13, 16, 19), a timeline that
		/// pins the rig 6 m behind the whale, and the whale's splash and blowout.
		/// </summary>
		void BuildChapter(string timelineName)
		{
			// Called before Scene.Load, whose builder puts the whale on Layers.Interactive.
			Layers.Name();
			Scene.Load("Chapter3", () =>
			{
				// The mixer is registered as a "Global" resource, and six app audio sources route
				// into one of its groups.
				var mixer = new AudioMixer("Global", "Resonance");
				Resources.Register("Global", mixer);
				var app = Scene.Object("App", null, typeof(EarthVRApp), typeof(GameEventManager), typeof(PathManager), typeof(MeshRenderer), typeof(ScreenFadeManager));
				app.GetComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
				Scene.Set(app.GetComponent<ScreenFadeManager>(), "menuRenderer", app.GetComponent<MeshRenderer>());
				for (int i = 0; i < 6; i++) app.AddComponent<AudioSource>().outputAudioMixerGroup = mixer.FindMatchingGroups("")[0];
				// AudioManager and ChapterManager are added disabled. ChapterManager gets the app
				// object as its Bubbles.
				app.AddComponent<AudioManager>().enabled = false;
				var chapters = app.AddComponent<ChapterManager>();
				chapters.Bubbles = app;
				chapters.enabled = false;

				var rig = Scene.Object("Rig", null, typeof(Rigidbody), typeof(PlayerRig));
				// The rig starts at y -5, the depth shared by the whale and every waypoint, 12 m
				// behind the whale.
				rig.transform.position = new Vector3(0, -5, 0);
				var arm = Scene.Object("Arm", rig.transform, typeof(ControllerDevice));
				Scene.Set(arm.GetComponent<ControllerDevice>(), "_laserObject", Scene.Object("Laser", arm.transform, typeof(MeshRenderer)));
				Scene.Set(arm.GetComponent<ControllerDevice>(), "_selectorBeamAttachTransform", arm.transform);
				var beam = Scene.Object("Beam", rig.transform, typeof(SelectorBeam)).GetComponent<SelectorBeam>();
				var cursor = Scene.Object("Cursor", null, typeof(Animator));
				Scene.Object("UI-Ring", Scene.Object("Canvas", cursor.transform).transform, typeof(Image));
				Scene.Set(beam, "_cursorPrefab", cursor);
				Scene.Set(beam, "_dotPrefab", Scene.Object("Dot", null, typeof(MeshRenderer)));
				var player = rig.GetComponent<PlayerRig>();
				// Each of these PlayerRig fields gets an empty child of the rig named after the
				// field.
				foreach (string field in new[] { "_camera", "_subtitles", "_armOculus", "_armVirtualDaydream" })
					Scene.Set(player, field, Scene.Object(field, rig.transform));
				Scene.Set(player, "_armDaydream", arm);
				Scene.Set(player, "_selectorBeam", beam);

				var go = Scene.Object("Whale", null, typeof(Animator), typeof(SphereCollider), typeof(WhaleMovementControl),
					typeof(WhaleAnimControl), typeof(WhaleLassoInteraction), typeof(WhaleConstrainPlayerRig), typeof(AIWhale));
				go.layer = Layers.Interactive;
				go.transform.position = new Vector3(0, -5, 12);
				_whale = go.GetComponent<AIWhale>();
				_dragPoint = Scene.Object("DragPoint", go.transform).transform;
				// The drag point sits 1 m behind the whale and is handed to the lasso interaction.
				_dragPoint.localPosition = new Vector3(0, 0, -1);
				Scene.Set(go.GetComponent<WhaleLassoInteraction>(), "_dragPoint", _dragPoint);
				Scene.Set(go.GetComponent<WhaleAnimControl>(), "_animateBendX", 0.4f);
				Scene.Set(_whale, "_behaviourType", AIWhale.BehaviourType.Hero);
				Scene.Set(_whale, "_introPath", Path(false, 9, IntroEnd.z));
				Scene.Set(_whale, "_mainPath", Path(true, 13, 16, MainEnd.z));
				Scene.Set(_whale, "_eventBecomeLassoable", "WhaleLassoable");
				Scene.Set(_whale, "_sendEventLassoed", "WhaleLassoed");
				Scene.Set(_whale, "_sendEventReadyToPlayIntro", "WhaleReadyToPlayIntro");

				var target = Scene.Object("RigTarget").transform;
				_pin = go.GetComponent<WhaleConstrainPlayerRig>();
				_pin.Target = target;
				_pin.Offset = new Vector3(0, 0, -6);
				// The pin starts disabled. It follows RigTarget with the rig 6 m behind, and the
				// timeline holds both the pin and the target.
				_pin.enabled = false;
				// The timeline lasts 2 s and notifies the whale and rig objects. PlayWhaleIntro
				// starts it, and it sends WhaleIntroDone when it finishes.
				var timeline = Timeline(timelineName, "PlayWhaleIntro", "WhaleIntroDone", 2f, go, rig);
				Scene.Set(timeline, "_playerRigTrackingTarget", target);
				Scene.Set(timeline, "_playerRigConstrainer", _pin);

				_splash = Scene.Object("Splash", null, typeof(TriggerSplash)).GetComponent<TriggerSplash>();
				_splash.SplashGO1 = Scene.Object("Splash1");
				_splash.SplashGO2 = Scene.Object("Splash2");
				// The blowout tracks the whale with an offset of Vector3.up, which is why the
				// first test expects it 1 m above the whale.
				_splash.BlowOutGO = Scene.Object("BlowOut", null, typeof(TrackBlowout1));
				_splash.BlowOutGO.GetComponent<TrackBlowout1>().WhaleTrans = go.transform;
				_splash.BlowOutGO.GetComponent<TrackBlowout1>().Offset = Vector3.up;
			});
			foreach (string e in new[] { "WhaleReadyToPlayIntro", "WhaleIntroDone", "WhaleLassoed" })
				GameEventManager.Instance.RegisterListener(e, () => _heard.Add(e));
		}

		/// <summary>
		/// Makes one waypoint per z at x 0 and y -5, each with the same autoLock flag. It returns
		/// the WaypointPath that Scene.Set returns after storing the points.
		/// </summary>
		static WaypointPath Path(bool autoLock, params float[] zs)
		{
			var points = new Transform[zs.Length];
			for (int i = 0; i < zs.Length; i++)
			{
				var point = Scene.Object("Waypoint", null, typeof(WaypointInfo));
				point.transform.position = new Vector3(0, -5, zs[i]);
				Scene.Set(point.GetComponent<WaypointInfo>(), "_autoLock", autoLock);
				points[i] = point.transform;
			}
			return Scene.Set(new WaypointPath(), "_points", points);
		}

		/// <summary>
		/// Gives a PlayableDirector an empty TimelineAsset of the given length. It wires the
		/// controller to start on one event, send another when finished, and notify the given
		/// objects.
		/// </summary>
		static TimelineController Timeline(string name, string start, string finish, float seconds, params GameObject[] notify)
		{
			var go = Scene.Object(name, null, typeof(PlayableDirector), typeof(TimelineController));
			go.GetComponent<PlayableDirector>().playableAsset = new TimelineAsset { duration = seconds };
			var timeline = go.GetComponent<TimelineController>();
			Scene.Set(timeline, "_notifyObjects", notify);
			Scene.Set(timeline, "_receiveEventStart", start);
			return Scene.Set(timeline, "_sendEventFinish", finish);
		}
	}
}
