using System;
using System.Collections.Generic;
using System.Linq;
using EarthVR.Host;
using jalmebex;
using jalmebex.earth;
using UnityEngine;
using Xunit;

namespace EarthVR.Tests
{
	public class MovementTests : EngineTest
	{
		readonly List<string> _heard = new List<string>();
		PlayMakerFSM _fsm;

		static Transform Rig { get { return PlayerRig.Instance.transform; } }
		static float Speed { get { return Rig.GetComponent<Rigidbody>().velocity.magnitude; } }
		static SelectorBeam Beam { get { return PlayerRig.Instance.SelectorBeam; } }

		/// <summary>The start with the onboarding page closed.</summary>
		void Begin()
		{
			StartGame();
			_fsm = PlayMakerManager.Instance.GetComponents<PlayMakerFSM>()[0];
		}

		/// <summary>An object on the interactive layer ahead of the rig, inactive so that its fields are set before Awake.</summary>
		static GameObject Target(string name, Vector3 position, Type script)
		{
			GameObject go = Scene.Object(name, null, typeof(BoxCollider));
			go.layer = Layers.Interactive;
			go.transform.position = position;
			go.SetActive(false);
			go.AddComponent(script);
			return go;
		}

		/// <summary>A rock to lasso 5 m ahead, its drag point 1 m right of it and beyond; the beam points at it.</summary>
		LassoInteraction Rock()
		{
			Begin();
			GameObject rock = Target("Rock", new Vector3(0f, 1f, 5f), typeof(LassoInteraction));
			LassoInteraction lasso = rock.GetComponent<LassoInteraction>();
			Transform drag = Scene.Object("DragPoint", rock.transform).transform;
			drag.localPosition = new Vector3(1f, 0f, 1f);
			Scene.Set(lasso, "_dragPoint", drag);
			Scene.Set(lasso, "_fsm", _fsm);
			Scene.Set(lasso, "_fsmFailEvent", "Missed");
			Scene.Set(lasso, "_eventTargetReached", "RockReached");
			GameEventManager.Instance.RegisterListener("RockReached", () => _heard.Add("RockReached"));
			rock.SetActive(true);
			Program.Run("point Rock");
			return lasso;
		}

		/// <summary>A straight spline along z from the position given, of that many curves with their end points evenly spaced.</summary>
		static BezierSpline Line(Vector3 from, float length, int curves = 1, float easeIn = 0f, float easeOut = 0f)
		{
			BezierSpline spline = Scene.Object("Spline", null, typeof(BezierSpline)).GetComponent<BezierSpline>();
			spline.transform.position = from;
			Scene.Set(spline, "points", Enumerable.Range(0, 3 * curves + 1).Select(i => new Vector3(0f, 0f, length * i / (3 * curves))).ToArray());
			spline.EaseIn = easeIn;
			spline.EaseOut = easeOut;
			return spline;
		}

		static SplineWalker Walker(BezierSpline spline, SplineWalkerMode mode, bool fixedSpeed = false)
		{
			SplineWalker walker = Scene.Object("Walker", null, typeof(SplineWalker)).GetComponent<SplineWalker>();
			walker.spline = spline;
			walker.mode = mode;
			walker.fixedSpeed = fixedSpeed;
			walker.autoplay = true;
			return walker;
		}

		[Fact]
		public void HoldingALassoDragsTheRigToItsDragPointAndAReleaseLetsItEaseToAStop()
		{
			LassoInteraction rock = Rock();
			Program.Run("press; wait 12");
			Assert.Same(rock, Beam.CursorLockedObject);
			Assert.Contains("Continue", _fsm.EventsReceived);
			Assert.Equal(new[] { "RockReached" }, _heard);
			// The rig stops its close range (1 m) short of the drag point.
			Assert.Equal(1f, Vector3.Distance(Rig.position, rock.DragPoint.position), 1);
			Assert.True(Speed < 0.05f);

			// The rock moves on, and the held rig follows its drag point.
			rock.transform.position += new Vector3(0f, 0f, 3f);
			Program.Run("wait 1");
			float speed = Speed;
			Assert.True(speed > 0.5f);
			Program.Run("release; wait 1");
			Assert.Null(Beam.LockedObject);
			Assert.InRange(Speed, speed - 0.5f, speed - 0.3f);
			Program.Run("wait 5");
			Vector3 rest = Rig.position;
			Program.Run("wait 1");
			Assert.Equal(0f, Speed);
			Assert.Equal(rest, Rig.position);
			Assert.DoesNotContain("Missed", _fsm.EventsReceived);
			Assert.Empty(PlayerLoop.Exceptions);
		}

		[Fact]
		public void AHoldShorterThanTheLassoDelayNeitherDragsNorTellsTheFsmAndCountsAsMissedEachTime()
		{
			Rock();
			Vector3 start = Rig.position;
			Program.Run("press; wait 0.4; release; press; wait 0.4; release");
			Assert.Equal(start, Rig.position);
			Assert.DoesNotContain("Continue", _fsm.EventsReceived);
			Assert.Equal(2, _fsm.EventsReceived.Count(e => e == "Missed"));

			Program.Run("press; wait 0.6");
			Assert.Contains("Continue", _fsm.EventsReceived);
			Assert.True(Rig.position.z > start.z);
		}

		[Fact]
		public void TheRigStopsShortOfAWallOnTheDefaultLayerButNotOfATrigger()
		{
			LassoInteraction rock = Rock();
			Program.Run("press");
			BoxCollider wall = Scene.Object("Wall", null, typeof(BoxCollider)).GetComponent<BoxCollider>();
			wall.transform.position = new Vector3(0f, 1f, 2.5f);
			wall.size = new Vector3(4f, 4f, 0.2f);
			Program.Run("wait 12");
			// At least the avoidance radius (0.5 m) from the wall's face.
			Assert.InRange(Rig.position.z, 1f, 2.4f - 0.5f);

			wall.isTrigger = true;
			Program.Run("wait 12");
			Assert.Equal(1f, Vector3.Distance(Rig.position, rock.DragPoint.position), 1);
		}

		[Fact]
		public void AWalkerStopsAtTheEndOnceStartsAgainOnLoopAndTurnsBackOnPingPong()
		{
			SplineWalker once = Walker(Line(Vector3.zero, 3f), SplineWalkerMode.Once);
			SplineWalker loop = Walker(Line(Vector3.zero, 3f), SplineWalkerMode.Loop);
			SplineWalker pingPong = Walker(Line(Vector3.zero, 3f), SplineWalkerMode.PingPong);
			PlayerLoop.Run(1.25f);
			Assert.Equal(3f, once.transform.position.z, 2);
			Assert.Equal(0.75f, loop.transform.position.z, 2);
			Assert.Equal(2.25f, pingPong.transform.position.z, 2);
			PlayerLoop.Run(1f);
			Assert.Equal(3f, once.transform.position.z, 2);
			Assert.Equal(0.75f, pingPong.transform.position.z, 2);
		}

		[Fact]
		public void AFixedSpeedWalkerEasesInFromRestAndBrakesIntoTheEnd()
		{
			// 1 m/s, 2 s to reach it and 2 s to brake, 1 m covered in each ramp: 8 s for the 6 m.
			SplineWalker walker = Walker(Line(Vector3.zero, 6f, 1, 2f, 2f), SplineWalkerMode.Once, true);
			PlayerLoop.Run(1f);
			Assert.Equal(0.25f, walker.transform.position.z, 0.05f);
			PlayerLoop.Run(3f);
			Assert.Equal(3f, walker.transform.position.z, 0.05f);
			PlayerLoop.Run(3f);
			Assert.Equal(5.75f, walker.transform.position.z, 0.05f);
			Assert.False(walker.MotionComplete);
			PlayerLoop.Run(1.5f);
			Assert.True(walker.MotionComplete);
			Assert.Equal(6f, walker.transform.position.z, 0.1f);
		}

		[Fact]
		public void AFixedSpeedWalkerBrakesToAStopOnAShortLastCurveAndLoopsOnThroughItsStart()
		{
			// 9 m, then 0.6 m, on which its 2 s of braking end.
			SplineWalker once = Walker(Scene.Set(Line(Vector3.zero, 9f, 1, 0f, 2f), "points", new[] { 0f, 3f, 6f, 9f, 9.2f, 9.4f, 9.6f }.Select(z => new Vector3(0f, 0f, z)).ToArray()), SplineWalkerMode.Once, true);
			// A lap of 8.4 m from the origin, out along its left side (x < 0) and back along its right.
			Vector3[] oval = { Vector3.zero, new Vector3(-1.5f, 0f, 0f), new Vector3(-1.5f, 0f, 3f), new Vector3(0f, 0f, 3f), new Vector3(1.5f, 0f, 3f), new Vector3(1.5f, 0f, 0f), Vector3.zero };
			SplineWalker loop = Walker(Scene.Set(Line(Vector3.zero, 0f), "points", oval), SplineWalkerMode.Loop, true);
			PlayerLoop.Run(10f);
			Assert.True(loop.transform.position.x < -0.5f, loop.transform.position.ToString());
			PlayerLoop.Run(2f);
			Assert.True(once.MotionComplete);
			Assert.Equal(9.6f, once.transform.position.z, 0.05f);
		}

		[Fact]
		public void TheCameraConfigTurnsEasingOffAndScalesTheSpeedOnceWhateverTheNumberOfSplines()
		{
			CameraConfig.AllowEasing = false;
			CameraConfig.SpeedMultiplier = 2f;
			SplineWalker walker = Walker(Line(Vector3.zero, 6f, 1, 2f, 2f), SplineWalkerMode.Once, true);
			PlayerLoop.Run(1f);
			Assert.Equal(2f, walker.transform.position.z, 0.05f);
			PlayerLoop.Run(2.5f);
			Assert.True(walker.MotionComplete);
			walker.AttachToSpline(Line(new Vector3(0f, 0f, 10f), 6f));
			walker.Play();
			PlayerLoop.Run(1f);
			Assert.Equal(12f, walker.transform.position.z, 0.05f);
		}

		[Fact]
		public void ACreatureSnapsToItsHeadingAfterAnAnimationAndBrakesItsRiseAMetreBelowTheWaterLine()
		{
			// Its target 45 degrees to its right; snapping, as the squid and otter set it after a turn.
			MovementControl turner = Scene.Object("Turner", null, typeof(MovementControl)).GetComponent<MovementControl>();
			Scene.Set(turner, "_snapRotation", true);
			turner.MoveToPoint(new Vector3(5f, 0f, 5f), 1f, false, false);
			turner.SetAnimationControl();
			turner.ReleaseAnimationControl();
			PlayerLoop.Run(0.15f);
			Assert.InRange(Quaternion.Angle(turner.transform.rotation, Quaternion.LookRotation(new Vector3(5f, 0f, 5f) - turner.transform.position)), 0f, 1f);

			// Rising at 2 m/s toward a point above the surface (y = 0), it brakes hardest as it enters the
			// last metre below it, then creeps up to rest just under it.
			MovementControl riser = Scene.Object("Riser", null, typeof(MovementControl)).GetComponent<MovementControl>();
			riser.transform.position = new Vector3(0f, -3f, 0f);
			riser.MoveToPoint(new Vector3(0f, 2f, 0f), 2f, false, false);
			for (int i = 0; i < 120 && riser.transform.position.y < -0.9f; i++) PlayerLoop.Step();
			Assert.True(riser.Velocity.y < 1f, riser.Velocity.ToString());
			PlayerLoop.Run(10f);
			Assert.InRange(riser.transform.position.y, -0.15f, 0f);
		}

		[Fact]
		public void TheMarkerBetweenThePlayerAndACentreSitsOnTheFirstInteractiveSurfaceBetweenThem()
		{
			Begin();
			// To the rig's left: a wall on the default layer 4 m away, then an interactive box 8 m away, the centre at 12 m.
			Scene.Object("Wall", null, typeof(BoxCollider)).transform.position = Rig.position + Vector3.right * -4f;
			GameObject box = Scene.Object("Box", null, typeof(BoxCollider));
			box.layer = Layers.Interactive;
			box.transform.position = Rig.position + Vector3.right * -8f;
			GameObject centre = Scene.Object("Centre");
			centre.transform.position = Rig.position + Vector3.right * -12f;
			Transform marker = Scene.Object("Marker", centre.transform, typeof(RaycastBetweenPlayerAndCentre)).transform;
			PlayerLoop.Step(2);
			Assert.Equal(Rig.position.x - 7.5f, marker.position.x, 3);
		}

		[Fact]
		public void ARideMovesTheRigWhileHeldOrBetweenAutoCompleteAndCancelPointsAndItsEndEnablesTheNextRoute()
		{
			Begin();
			// The rig as the ride chapters have it: with a walker.
			SplineWalker walker = Rig.gameObject.AddComponent<SplineWalker>();
			walker.fixedSpeed = true;
			Scene.Set(PlayerRig.Instance, "_splineWalker", walker);
			BezierSpline spline = Line(Rig.position, 6f, 3);
			Scene.Set(spline, "modes", new[] { AutoCompleteMode.None, AutoCompleteMode.AutoComplete, AutoCompleteMode.CancelAutoComplete, AutoCompleteMode.None });
			GameObject ride = Target("Ride", new Vector3(0f, 1.5f, 5f), typeof(ClickHoldLassoSpline));
			ride.GetComponent<ClickHoldLassoSpline>().spline = spline;
			GameObject next = Target("Next", new Vector3(2f, 1f, 5f), typeof(ClickHoldLasso));
			GameObject routes = Scene.Object("Routes", null);
			routes.SetActive(false);
			routes.AddComponent<RouteManager>().routes = new InteractiveObject[] { ride.GetComponent<ClickHoldLassoSpline>(), next.GetComponent<ClickHoldLasso>() };
			ride.SetActive(true);
			next.SetActive(true);
			routes.SetActive(true);

			Program.Run("point Ride; press; wait 1; release; wait 1");
			Assert.Equal(1f, Rig.position.z, 1);
			// Past the auto-complete point (2 m) it runs on alone, up to the point that cancels it (4 m).
			Program.Run("press; wait 1.5; release; wait 3");
			Assert.Equal(4f, Rig.position.z, 1);
			Program.Run("point Ride; press; wait 2.5; release");
			Assert.True(walker.MotionComplete);
			Assert.Equal(6f, Rig.position.z, 1);
			Assert.False(ride.GetComponent<ClickHoldLassoSpline>().enabled);
			Assert.True(next.GetComponent<ClickHoldLasso>().enabled);
			Assert.Empty(PlayerLoop.Exceptions);
		}

		[Fact]
		public void AHeldLassoTeleportPullsTheRigAfterItsMovingTargetWithTheRopeShownAndTheCursorOnIt()
		{
			Begin();
			GameObject post = Target("Post", new Vector3(0f, 1f, 5f), typeof(ClickHoldLassoTeleport));
			// It moves 2 m on to its goal in the first second of the hold, the rope's end and the cursor with it.
			post.GetComponent<ClickHoldLassoTeleport>().canMove = true;
			post.AddComponent<TempMoveToGoal>();
			Scene.Object("Goal", post.transform).transform.localPosition = new Vector3(0f, 0f, 2f);
			// The controller model's line point, and the rope with a handle at each end.
			Scene.Object("Sphere", Scene.Object("LinePoint", Scene.Object("ddcontroller", PlayerRig.Instance.Arm.transform).transform).transform);
			VerletSolver rope = Scene.Object("Rope", null, typeof(VerletSolver)).GetComponent<VerletSolver>();
			rope.Points = new Transform[0];   // as the editor saves an empty list: the rope takes its children
			for (int i = 0; i < 4; i++)
				Scene.Object("Point" + i, rope.transform, i % 3 == 0 ? new[] { typeof(RopeHandles) } : new Type[0]).transform.localPosition = Vector3.forward * i;
			post.SetActive(true);

			Program.Run("point Post; press; wait 2");
			Assert.Equal(7f, post.transform.position.z, 1);
			Assert.True(Rig.position.z > 1f);
			Assert.Equal(0.015f, rope.Width);
			Assert.Equal(post.transform.position, Beam.CursorTransform.position);
			Program.Run("release");
			Assert.Equal(0f, rope.Width);
			Assert.Empty(PlayerLoop.Exceptions);
		}

		[Fact]
		public void MovingToTheSurfacePullsTheRigToItsTargetAndAnnouncesReadyToStartOnce()
		{
			Begin();
			GameEventManager.Instance.RegisterListener("OnReadyToStart", () => _heard.Add("Ready"));
			MoveToSurface surface = Rig.GetComponent<MoveToSurface>();
			surface.StartCameraMoving();
			Program.Run("wait 6");
			Assert.True((Rig.position - surface.target.position).sqrMagnitude < 0.05f);
			Assert.Equal(new[] { "Ready" }, _heard);
		}
	}
}
