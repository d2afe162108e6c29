/*
 * Exercises the kelp, culling, voxel, mesh-combine and rope classes in the simulated engine.
 * Helpers build each scene. Chapters makes a disabled chapter manager, and Chapter writes its
 * number straight into the named field. Forest and Fast build the two kelp drawers over strands
 * under parent objects, and Voxels builds a voxel block around the player rig. Each test loads its
 * scene, steps or runs the player loop, then reads back the instanced draws recorded in
 * Graphics.InstancedDraws, renderer and active flags, or positions. Several tests choose chapter 1
 * only after the scene's first steps.
 */
using System.Linq;
using EarthVR.Host;
using jalmebex;
using jalmebex.earth;
using UnityEngine;
using Xunit;

namespace EarthVR.Tests
{
	public class KelpTests : EngineTest
	{
		/// <summary>
		/// The chapter manager as far as these jobs read it: its number (0 until Chapter sets it). Its own start
		/// and chapter switch are the chapters' job, so it stays disabled and Chapter sets what SetChapter leaves.
		/// </summary>
		static void Chapters()
		{
			var cm = Scene.Object("Chapters", null, typeof(ChapterManager)).GetComponent<ChapterManager>();
			cm.Bubbles = Scene.Object("Bubbles");
			cm.enabled = false;
		}

		static void Chapter(int number) { Scene.Set(ChapterManager.Instance, "_chapterNumber", number); }

		/// <summary>
		/// A strand is told apart only by its mesh's name. The default is ribbon 1, and other names
		/// test which meshes each drawer takes.
		/// </summary>
		static GameObject Strand(Transform parent, Vector3 at, string mesh = "KelpRibbon_v2_1")
		{
			var strand = Scene.Object("Strand", parent, typeof(MeshFilter), typeof(MeshRenderer));
			strand.GetComponent<MeshFilter>().sharedMesh = new Mesh { name = mesh };
			strand.transform.position = at;
			return strand;
		}

		/// <summary>
		/// A culling optimiser over a forest of the given strands, ribbon 1 having a live copy of five bones; the camera
		/// (at z -5) and a diver (at x 10, z 3) are its colliders.
		/// </summary>
		static CullingOptimiser Forest(params (Vector3 at, string mesh)[] strands)
		{
			Chapters();
			var cam = Scene.Object("Camera", null, typeof(Camera)).transform;
			cam.position = new Vector3(0, 0, -5);
			var prefabs = Scene.Object("Prefabs");
			// The prefab parent is inactive before the live copy goes under it, so that copy is
			// inactive in the hierarchy and does not run as part of the scene.
			prefabs.SetActive(false);
			var live = Scene.Object("KelpPhysics", prefabs.transform, typeof(KelpCloth));
			Scene.Object("Kelp", live.transform, typeof(MeshRenderer));
			// The bones stand 0.5 m apart up local y, from 0 to 2 m.
			live.GetComponent<KelpCloth>().bones = Enumerable.Range(0, 5)
				.Select(i => { var b = Scene.Object("Bone" + i, live.transform).transform; b.localPosition = new Vector3(0, i * 0.5f, 0); return b; }).ToArray();
			var forest = Scene.Object("Forest");
			foreach (var (at, mesh) in strands) Strand(forest.transform, at, mesh);
			var diver = Scene.Object("Diver").transform;
			diver.position = new Vector3(10, -5, 3);
			var optimiser = Scene.Object("KelpCulling", null, typeof(CullingOptimiser)).GetComponent<CullingOptimiser>();
			Scene.Set(optimiser, "_parents", new[] { forest });
			optimiser.kelp1 = live;
			optimiser.cam = cam;
			optimiser.kelpColliders = new[] { diver };
			optimiser.kelpMeshs = new[] { new Mesh(), new Mesh() };
			optimiser.material = new Material((Shader)null);
			return optimiser;
		}

		[Fact]
		public void AStrandPushedByAColliderSpringsBackToRestAndReturnsToTheInstancedBatch()
		{
			CullingOptimiser optimiser = null;
			Transform diver = null;
			Scene.Load("Kelp", () =>
			{
				optimiser = Forest((new Vector3(0, -6, 3), "KelpRibbon_v2_1"));
				diver = optimiser.kelpColliders[0];
			});
			// Two steps before and two after choosing chapter 1 leave the single strand in one
			// instanced draw of count 1.
			PlayerLoop.Step(2);
			Chapter(1);
			PlayerLoop.Step(2);
			Assert.Equal(1, Graphics.InstancedDraws.Single().count);

			KelpCloth cloth = optimiser.GetComponentInChildren<KelpCloth>();
			Vector3[] rest = cloth.bones.Select(b => b.position).ToArray();
			// With the diver 0.3 m across from the strand, the strand is expected to switch to the
			// live cloth and drop out of the batch. Bone 2 should be pushed at least 0.7 m from
			// the diver and more than 0.3 m from rest.
			diver.position = new Vector3(0.3f, -5, 3);
			PlayerLoop.Step(3);
			Assert.True(cloth.enabled);
			Assert.Empty(Graphics.InstancedDraws);
			Assert.True(Vector3.Distance(cloth.bones[2].position, diver.position) >= 0.7f - 1e-4f);
			Assert.True(Vector3.Distance(cloth.bones[2].position, rest[2]) > 0.3f);

			// Out of range again, the cloth first stays live with its renderer on. Only after 6 s
			// of settling do all bones return exactly to rest, the cloth switch off and the strand
			// rejoin the batch.
			diver.position = new Vector3(10, -5, 3);
			PlayerLoop.Step(2);
			Assert.True(cloth.enabled);
			Assert.True(cloth.transform.Find("Kelp").GetComponent<Renderer>().enabled);
			PlayerLoop.Run(6);
			Assert.Equal(rest, cloth.bones.Select(b => b.position));
			Assert.False(cloth.enabled);
			Assert.Equal(1, Graphics.InstancedDraws.Single().count);
			Assert.Empty(PlayerLoop.Exceptions);
		}

		[Fact]
		public void AStrandStaysLiveWhileTheDiverStepsWithinRangeAndOtherMeshesKeepOutOfTheBatch()
		{
			CullingOptimiser optimiser = null;
			Scene.Load("Kelp", () => optimiser = Forest((new Vector3(0, -6, 3), "KelpRibbon_v2_1"),
				(new Vector3(-1, -6, 3), "KelpRibbon_v2_3"), (new Vector3(1, -6, 3), "Rock")));
			PlayerLoop.Step(2);
			Chapter(1);
			PlayerLoop.Step(2);
			KelpCloth cloth = optimiser.GetComponentInChildren<KelpCloth>();
			// At x -2.5 and -2.75 the diver stands 2.5 and 2.75 m from the ribbon-1 strand, which
			// stays live in both steps. The ribbon-3 and Rock strands are not batched, so the draw
			// list stays empty.
			foreach (float x in new[] { -2.5f, -2.75f })
			{
				optimiser.kelpColliders[0].position = new Vector3(x, -5, 3);
				PlayerLoop.Step(2);
				Assert.True(cloth.enabled);
				Assert.Empty(Graphics.InstancedDraws);
			}
			Assert.Empty(PlayerLoop.Exceptions);
		}

		[Fact]
		public void InstancedKelpFollowsTheEdgesOfTheViewSquareAndDrawsPastTheLimitOfACall()
		{
			CullingOptimiser optimiser = null;
			Scene.Load("Kelp", () =>
			{
				var edges = new[] { (-29.5f, 0f), (0f, -29.5f), (30.5f, 0f), (0f, 30.5f), (30.5f, 30.5f), (-30.5f, 0f), (0f, -30.5f) };
				// 1100 strands on a grid 40 wide and 0.25 m apart fill x 0 to 9.75 and z 0 to
				// 6.75. That alone exceeds one call's 1023 instances, so the edge strands land in
				// the second draw.
				optimiser = Forest(Enumerable.Range(0, 1100).Select(i => (new Vector3(i % 40 * 0.25f, -5, i / 40 * 0.25f), "KelpRibbon_v2_1"))
					.Concat(edges.Select(e => (new Vector3(e.Item1, -5, e.Item2), "KelpRibbon_v2_1"))).ToArray());
				// With physics off, the diver at (10,-5,3) beside the grid is not expected to take
				// any strand out of the batch, so the counts stay exact.
				optimiser.usePhysics = false;
			});
			Chapter(1);
			// At 0, the first two edge strands are in the square; a cell on in +x and +z, the third to fifth join them
			// (the fifth in the corner); a cell back from 0, the first two and the last two.
			foreach (var (x, z, edge) in new[] { (0f, 0f, 2), (0.5f, 0.5f, 5), (-0.5f, -0.5f, 4) })
			{
				optimiser.cam.position = new Vector3(x, 0, z);
				PlayerLoop.Step(2);
				// The first draw is full at 1023 and the second holds the rest. At the origin that
				// is 1100 + 2 - 1023 = 79.
				Assert.Equal(new[] { 1023, 1100 + edge - 1023 }, Graphics.InstancedDraws.Select(d => d.count));
			}
			Assert.Empty(PlayerLoop.Exceptions);
		}

		[Fact]
		public void ARenderCulledObjectIsHiddenOutOfRangeOfTheCameraAndShownBackInIt()
		{
			Transform cam = null;
			GameObject rock = null;
			Scene.Load("Reef", () =>
			{
				Chapters();
				cam = Scene.Object("Camera", null, typeof(Camera)).transform;
				cam.tag = "MainCamera";
				Scene.Object("Culling", null, typeof(CullingManager));
				// The rock is the 21st object registered.
				for (int i = 0; i < 20; i++) Scene.Object("Stone", null, typeof(RenderCuller));
				rock = Scene.Object("Rock", null, typeof(RenderCuller), typeof(MeshRenderer));
				Scene.Object("Weed", rock.transform, typeof(MeshRenderer));
				// The rock sits at the origin with a cull distance of 10 m.
				rock.GetComponent<RenderCuller>().cullDistance = 10;
			});
			Chapter(1);
			PlayerLoop.Step();
			Renderer[] renderers = rock.GetComponentsInChildren<Renderer>();

			// At 11 m both renderers, the child's included, are expected off. At 9.9 m both are
			// back on.
			cam.position = new Vector3(0, 0, 11);
			PlayerLoop.Step();
			Assert.All(renderers, r => Assert.False(r.enabled));
			cam.position = new Vector3(0, 0, 9.9f);
			PlayerLoop.Step();
			Assert.All(renderers, r => Assert.True(r.enabled));
			Assert.Empty(PlayerLoop.Exceptions);
		}

		/// <summary>
		/// The player rig (as the fish use it) and a voxel block made by RayCaster from two rocks in a 2 m
		/// boundary: the taller rock's column is solid from its top (y -2) to its bottom (y -4).
		/// </summary>
		static Transform Voxels()
		{
			Transform cam = FishTests.World();
			Chapters();
			Scene.Object("Voxel", null, typeof(Voxel));
			var caster = Scene.Object("RayCaster", null, typeof(MeshRenderer), typeof(RayCaster)).GetComponent<RayCaster>();
			caster.boundary = Scene.Object("Boundary").transform;
			// The boundary is centred at (0,-3,5) and scaled 2, so it spans y -4 to -2. The taller
			// rock fills x -1 to 0 and y -4 to -2; the lower one fills x 0 to 1 and y -4 to -3.
			caster.boundary.position = new Vector3(0, -3, 5);
			caster.boundary.localScale = Vector3.one * 2;
			foreach (var (at, size) in new[] { (new Vector3(-0.5f, -3, 5), new Vector3(1, 2, 2)), (new Vector3(0.5f, -3.5f, 5), new Vector3(1, 1, 2)) })
			{
				var rock = Scene.Object("Rock", null, typeof(BoxCollider));
				rock.transform.position = at;
				rock.GetComponent<BoxCollider>().size = size;
			}
			return cam;
		}

		[Fact]
		public void TheCameraInsideAVoxelBlockFadesTheScreenUntilItLeaves()
		{
			Transform cam = null;
			Scene.Load("Reef", () => cam = Voxels());
			PlayerLoop.Step();
			var fade = ScreenFadeManager.Instance;
			try
			{
				// The point (-0.5,-2.5,5) lies in the taller rock's solid column. The later point
				// (0.5,-2.5,5) lies above the lower rock's top at -3, so it is outside.
				cam.position = new Vector3(-0.5f, -2.5f, 5);
				// Thirty steps give the fade time to reach an alpha above 0.95, and later to clear
				// back to 0.
				PlayerLoop.Step(30);
				Assert.True(Voxel.InsideVoxel);
				Assert.False(fade.Invisible);
				Assert.True(fade.FadeColor.a > 0.95f);

				cam.position = new Vector3(0.5f, -2.5f, 5);
				PlayerLoop.Step(30);
				Assert.False(Voxel.InsideVoxel);
				Assert.True(fade.Invisible);
				Assert.Equal(0f, fade.FadeColor.a);
				Assert.Empty(PlayerLoop.Exceptions);
			}
			finally { Voxel.InsideVoxel = false; }
		}

		[Fact]
		public void InsideAVoxelTheBeamHoldsItsObjectAfterTheClickUntilTheCameraLeaves()
		{
			Transform cam = null;
			InteractiveObject crab = null;
			Scene.Load("Reef", () => { cam = Voxels(); crab = Scene.Object("Crab", null, typeof(InteractiveObject)).GetComponent<InteractiveObject>(); });
			PlayerLoop.Step();
			SelectorBeam beam = PlayerRig.Instance.SelectorBeam;
			try
			{
				// The lock taken before entering is expected to become an auto lock due to the
				// voxel. Unlocking inside keeps the crab until the camera leaves the block, when
				// both flags clear and the beam drops it.
				beam.LockCursorToObject(crab);
				cam.position = new Vector3(-0.5f, -2.5f, 5);
				PlayerLoop.Step(2);
				Assert.True(crab.IsAutoLocked && crab.GetLockeDueToVoxel());
				beam.UnlockCursor();
				PlayerLoop.Step(2);
				Assert.Same(crab, beam.LockedObject);

				cam.position = new Vector3(0.5f, -2.5f, 5);
				PlayerLoop.Step(2);
				Assert.False(crab.IsAutoLocked || crab.GetLockeDueToVoxel());
				Assert.Null(beam.LockedObject);
				Assert.Empty(PlayerLoop.Exceptions);
			}
			finally { Voxel.InsideVoxel = false; }
		}

		[Fact]
		public void RunTimeCombineMergesTheMeshesAndThenReleasesThem()
		{
			GameObject group = null;
			Scene.Load("Reef", () =>
			{
				group = Scene.Object("Rocks", null, typeof(SimpleMeshCombine), typeof(RunTimeCombineAndRelease));
				// Three one-triangle parts at x 0, 2 and 4, each given a different marker
				// component.
				foreach (var (at, marker) in new[] { (0, typeof(FlipTriangles)), (2, typeof(CombineSection)), (4, typeof(DontCombine)) })
				{
					var part = Scene.Object("Part", group.transform, typeof(MeshFilter), typeof(MeshRenderer), marker);
					part.transform.localPosition = new Vector3(at, 0, 0);
					part.GetComponent<MeshFilter>().sharedMesh = new Mesh { vertices = new[] { Vector3.zero, Vector3.up, Vector3.right }, triangles = new[] { 0, 1, 2 } };
				}
			});
			var combine = group.GetComponent<SimpleMeshCombine>();
			Renderer[] parts = group.GetComponentsInChildren<Renderer>();

			PlayerLoop.Run(1);
			Mesh merged = combine.combined.GetComponent<MeshFilter>().sharedMesh;
			// Only the first two parts are merged: six indices, with the first triangle reversed
			// to 2,1,0. Vertex 4 is the second part's up vertex, moved to (2,1,0). The third part
			// keeps its renderer on while the other two are turned off.
			Assert.Equal(new[] { 2, 1, 0, 3, 4, 5 }, merged.triangles);
			Assert.Equal(new Vector3(2, 1, 0), merged.vertices[4]);
			Assert.Equal(new[] { false, false, true }, parts.Select(r => r.enabled));

			// After 1.1 s more the combined object is destroyed and every part draws again.
			PlayerLoop.Run(1.1f);
			Assert.True(combine.combined == null);
			Assert.All(parts, r => Assert.True(r.enabled));
			Assert.Empty(PlayerLoop.Exceptions);
		}

		/// <summary>A FastKelp over the strands of the given parents, with a copy for each of the three ribbons.</summary>
		static void Fast(params GameObject[] parents)
		{
			var prefabs = Scene.Object("Prefabs");
			prefabs.SetActive(false);
			var kelp = new GameObject[3];
			for (int i = 0; i < 3; i++) Scene.Object("Kelp", (kelp[i] = Scene.Object("Copy", prefabs.transform)).transform, typeof(MeshRenderer));
			var fast = Scene.Object("FastKelp", null, typeof(FastKelp)).GetComponent<FastKelp>();
			Scene.Set(fast, "_parents", parents);
			(fast.kelp1, fast.kelp2, fast.kelp3) = (kelp[0], kelp[1], kelp[2]);
			fast.kelpMeshs = new[] { new Mesh { name = "1" }, new Mesh { name = "2" }, new Mesh { name = "3" } };
			fast.material = new Material((Shader)null);
		}

		[Fact]
		public void FastKelpDrawsTheStrandsOfItsGridSquareThatTheCameraSees()
		{
			Transform rig = null;
			Scene.Load("Reef", () =>
			{
				rig = FishTests.World().parent;
				var forest = Scene.Object("Forest");
				// Two ribbon-1 strands and a ribbon-3 strand lie ahead of the rig. One strand is
				// behind it at z -5 and one is far off at z 40.
				Strand(forest.transform, new Vector3(0, -2, 5));
				Strand(forest.transform, new Vector3(0.1f, -2, 5.1f));
				Strand(forest.transform, new Vector3(1, -2, 8), "KelpRibbon_v2_3");
				Strand(forest.transform, new Vector3(0, -2, -5));
				Strand(forest.transform, new Vector3(0, -2, 40));
				Fast(forest);
			});
			// At x 0 the draws are two of mesh 1 and one of mesh 3. At x 60 nothing is drawn, and
			// back at 0 the same draws return.
			foreach (float x in new[] { 0f, 60f, 0f })
			{
				rig.position = new Vector3(x, 0, 0);
				PlayerLoop.Step(2);
				Assert.Equal(x == 0 ? new[] { "1:2", "3:1" } : new string[0], Graphics.InstancedDraws.Select(d => d.mesh.name + ":" + d.count));
			}
			Assert.Empty(PlayerLoop.Exceptions);
		}

		[Fact]
		public void FastKelpDrawsTheStrandsEnteringItsSquareAndThoseTheCameraTurnsTo()
		{
			Transform rig = null;
			GameObject near = null;
			Scene.Load("Reef", () =>
			{
				rig = FishTests.World().parent;
				var forest = Scene.Object("Forest");
				foreach (var (x, z) in new[] { (25.5f, 0f), (-25.5f, 0f), (0f, 25.5f), (0f, -25.5f), (25.5f, 25.5f) }) Strand(forest.transform, new Vector3(x, -2, z));
				// The Rock strand at z 5 lies ahead when facing +z, yet that case expects nothing
				// drawn.
				Strand(forest.transform, new Vector3(0, -2, 5), "Rock");
				var more = Scene.Object("More");
				// The strand under a second parent, at x 10, is expected to be inactive in the
				// hierarchy by the end while still being drawn.
				near = Strand(more.transform, new Vector3(10, -2, 0));
				Fast(forest, more);
			});
			// The strands at 25.5 lie one cell past the square's edge until the rig steps a cell toward them (the last
			// one, in the corner, diagonally).
			foreach (var (x, z, yaw, seen) in new[] { (0f, 0f, 0f, 0), (0f, 0f, 90f, 1), (0.5f, 0f, 90f, 2), (-0.5f, 0f, 270f, 1), (0f, 0.5f, 0f, 1), (0f, -0.5f, 180f, 1), (0.5f, 0.5f, 45f, 1) })
			{
				rig.position = new Vector3(x, 0, z);
				rig.rotation = Quaternion.Euler(0, yaw, 0);
				PlayerLoop.Step(2);
				Assert.Equal(seen, Graphics.InstancedDraws.Sum(d => d.count));
			}
			Assert.False(near.activeInHierarchy);
			Assert.Empty(PlayerLoop.Exceptions);
		}

		[Fact]
		public void CullingKeepsStateOutsideTheObjectsChaptersAndInsideTheMarginAndHidersFollowTheirRules()
		{
			Transform cam = null;
			GameObject wreck = null, rock = null;
			Animator marker = null;
			RendererHider hider = null;
			Scene.Load("Reef", () =>
			{
				cam = FishTests.World();
				Chapters();
				Scene.Object("Culling", null, typeof(CullingManager));
				wreck = Scene.Object("Wreck", null, typeof(RenderCuller));
				var culler = wreck.GetComponent<RenderCuller>();
				(culler.useSetActive, culler.cullDistance, culler.chapterNum, culler.secondChapterNum) = (true, 10, 2, 3);
				rock = Scene.Object("Rock", null, typeof(MeshRenderer));
				Scene.Object("Weed", rock.transform, typeof(MeshRenderer)).GetComponent<Renderer>().enabled = false;
				hider = Scene.Object("Hider", null, typeof(RendererHider)).GetComponent<RendererHider>();
				Scene.Set(hider, "_gameObjects", new[] { rock });
				marker = Scene.Object("Marker", null, typeof(Animator), typeof(HideOnDistance)).GetComponent<Animator>();
				marker.transform.position = new Vector3(0, 0, 4);
			});
			Chapter(1);
			PlayerLoop.Step();
			Assert.False(marker.GetBool("Hide"));
			// The hider is expected to turn off the rock's renderers at start. Show turns the
			// rock's own renderer back on but leaves Weed off, as it was disabled before the hider
			// ran.
			Assert.All(rock.GetComponentsInChildren<Renderer>(), r => Assert.False(r.enabled));
			hider.Show();
			Assert.Equal(new[] { true, false }, rock.GetComponentsInChildren<Renderer>().Select(r => r.enabled));

			PlayerRig.Instance.transform.position = new Vector3(0, 0, -2);
			// The camera's world z is the rig's -2 plus its local z, which puts it 11, 10.4 and
			// then 9.9 m from the wreck. The marker at z 4 is then 7 m away and reports Hide.
			cam.localPosition = new Vector3(0, 0, 13);
			PlayerLoop.Step();
			Assert.True(marker.GetBool("Hide"));
			Assert.True(wreck.activeSelf);
			// In chapter 1 the wreck keeps its active state at 11 m. In chapter 3 it goes inactive
			// at 11 m, stays so at 10.4 m and comes back at 9.9 m.
			Chapter(3);
			PlayerLoop.Step();
			Assert.False(wreck.activeSelf);
			cam.localPosition = new Vector3(0, 0, 12.4f);
			PlayerLoop.Step();
			Assert.False(wreck.activeSelf);
			cam.localPosition = new Vector3(0, 0, 11.9f);
			PlayerLoop.Step();
			Assert.True(wreck.activeSelf);
			Assert.Empty(PlayerLoop.Exceptions);
		}

		[Fact]
		public void TheRopeSagsBetweenItsPinnedEndsAndAMovedEndDrawsItsNeighbour()
		{
			VerletSolver rope = null;
			Scene.Load("Reef", () =>
			{
				rope = Scene.Object("Rope", null, typeof(VerletSolver)).GetComponent<VerletSolver>();
				// Four points 0.5 m apart along x, with ends 0 and 3 pinned. Points starts empty,
				// and by the checks it is expected to hold the four children.
				for (int i = 0; i < 4; i++) Scene.Object("Point", rope.transform).transform.position = new Vector3(i * 0.5f, 0, 0);
				rope.Points = new Transform[0];
				rope.InitialPins.AddRange(new[] { 0, 3 });
			});
			PlayerLoop.Run(2);
			Vector3[] p = rope.Points.Select(t => t.position).ToArray();
			// After 2 s both middle points hang more than 0.1 m low. Each link stretches at most
			// to 0.55 m, and the line renderer holds 40 positions.
			Assert.True(p[1].y < -0.1f && p[2].y < -0.1f);
			for (int i = 1; i < 4; i++) Assert.InRange(Vector3.Distance(p[i - 1], p[i]), 0.5f, 0.55f);
			Assert.Equal(40, rope.GetComponent<LineRenderer>().positionCount);

			// Raising the pinned end by 1 m lifts its neighbour more than 0.7 m within one step,
			// while the other pin stays at the origin.
			rope.Points[3].position += Vector3.up;
			PlayerLoop.Step();
			Assert.True(rope.Points[2].position.y > p[2].y + 0.7f);
			Assert.Equal(Vector3.zero, rope.Points[0].position);
			Assert.Empty(PlayerLoop.Exceptions);
		}

		[Fact]
		public void UnevenlySpacedChainsRestAtTheirOwnLinksAndAPointInsideARockStays()
		{
			VerletSolver rope = null;
			SimpleDynamics chain = null;
			// The rope links are 1, 0.5 and 1 m and the chain links 2 and 0.5 m. With no gravity
			// and a global scale of 0, each point is expected to stay within 1e-4 of where it was
			// placed.
			float[] ropeAt = { 0, 1, 1.5f, 2.5f }, chainAt = { 10, 12, 12.5f };
			Scene.Load("Reef", () =>
			{
				rope = Scene.Object("Rope", null, typeof(VerletSolver)).GetComponent<VerletSolver>();
				foreach (float x in ropeAt) Scene.Object("Point", rope.transform).transform.position = new Vector3(x, 0, 0);
				(rope.Points, rope.Gravity) = (new Transform[0], Vector3.zero);
				rope.InitialPins.AddRange(new[] { 0, 3 });
				chain = Scene.Object("Chain", null, typeof(SimpleDynamics)).GetComponent<SimpleDynamics>();
				chain.Points = chainAt.Select(x => { var t = Scene.Object("Link").transform; t.position = new Vector3(x, 0, 0); return t; }).ToArray();
				(chain.Mass, chain.GlobalScale) = (new[] { 1f, 1f, 1f }, 0f);
				chain.Pins.AddRange(new[] { 0, 2 });
				var rock = Scene.Object("Rock", null, typeof(Rigidbody), typeof(SphereCollider));
				// The kinematic rock at x 12.1 with radius 0.3 encloses the middle chain link at x
				// 12, which is expected to stay inside.
				rock.transform.position = new Vector3(12.1f, 0, 0);
				(rock.GetComponent<SphereCollider>().radius, rock.GetComponent<Rigidbody>().isKinematic) = (0.3f, true);
			});
			PlayerLoop.Run(1);
			Assert.All(rope.Points.Zip(ropeAt), p => Assert.True(Vector3.Distance(p.First.position, new Vector3(p.Second, 0, 0)) < 1e-4f));
			Assert.All(chain.Points.Zip(chainAt), p => Assert.True(Vector3.Distance(p.First.position, new Vector3(p.Second, 0, 0)) < 1e-4f));
			Assert.Empty(PlayerLoop.Exceptions);
		}

		[Fact]
		public void AKelpMeshAwayFromTheOriginBendsAroundTheDiverAndSettlesBackToRest()
		{
			KelpCloth cloth = null;
			Transform diver = null;
			Vector3[] rest = Enumerable.Range(0, 5).Select(i => new Vector3(0, i * 0.5f, 0)).ToArray();
			Scene.Load("Kelp", () =>
			{
				cloth = Scene.Object("Kelp", null, typeof(MeshFilter), typeof(KelpCloth)).GetComponent<KelpCloth>();
				// The cloth sits at (10,-6,3), so the diver at (10.3,-5,3) is at local (0.3,1,0),
				// beside vertex 2 at (0,1,0).
				cloth.transform.position = new Vector3(10, -6, 3);
				cloth.GetComponent<MeshFilter>().sharedMesh = new Mesh { vertices = rest };
				diver = Scene.Object("Diver").transform;
				diver.position = new Vector3(10.3f, -5, 3);
				(cloth.bones, cloth.cam, cloth.colliders, cloth.kelpMat) = (new Transform[0], Scene.Object("Camera").transform, new[] { diver }, new KelpMat { inChapter1 = true });
			});
			PlayerLoop.Run(1);
			Vector3[] bent = cloth.GetComponent<MeshFilter>().mesh.vertices;
			// Vertex 2 is expected at least 0.7 m from the diver's local position, and no vertex
			// moves 1 m or more from rest.
			Assert.True(Vector3.Distance(bent[2], new Vector3(0.3f, 1, 0)) >= 0.7f - 1e-4f);
			Assert.All(bent.Zip(rest), v => Assert.True(Vector3.Distance(v.First, v.Second) < 1f));

			// With the diver 10 m away and canHide set, 10 s is expected to bring every vertex
			// exactly back to rest.
			diver.position = new Vector3(20, -5, 3);
			cloth.canHide = true;
			PlayerLoop.Run(10);
			Assert.Equal(rest, cloth.GetComponent<MeshFilter>().mesh.vertices);
			Assert.Empty(PlayerLoop.Exceptions);
		}

		[Fact]
		public void KelpOptimiserBakesOrInstancesEveryStrandTheCameraSaw()
		{
			// Four runs pair baked or instanced drawing with the camera facing +z or turned 180°.
			// Only facing +z are the strands at z 5 and 6 seen. Baking then adds the HD mesh's
			// three vertices per strand, giving 6 or 0 vertices; instancing draws 2 or 0.
			foreach (bool instanced in new[] { false, true })
				foreach (float yaw in new[] { 0f, 180f })
				{
					KelpOptimiser optimiser = null;
					Scene.Load("Kelp", () =>
					{
						var cam = Scene.Object("Camera", null, typeof(Camera));
						cam.tag = "MainCamera";
						cam.transform.rotation = Quaternion.Euler(0, yaw, 0);
						optimiser = Scene.Object("Kelp", null, typeof(MeshFilter), typeof(KelpOptimiser)).GetComponent<KelpOptimiser>();
						foreach (var at in new[] { new Vector3(0, 0, 5), new Vector3(1, 0, 6) })
							Scene.Object("Strand", optimiser.transform, typeof(LODGroup), typeof(MeshRenderer)).transform.position = at;
						optimiser.kelpMeshHD = new Mesh { vertices = new[] { Vector3.zero, Vector3.up, Vector3.right }, uv = new Vector2[3], triangles = new[] { 0, 1, 2 } };
						optimiser.kelpMaterial = new Material((Shader)null);
						(optimiser.useInstancing, optimiser.simulateUpdate) = (instanced, true);
					});
					PlayerLoop.Step(6);
					int seen = yaw == 0 ? 2 : 0;
					if (instanced) Assert.Equal(seen, Graphics.InstancedDraws.Single().count);
					else Assert.Equal(seen * 3, optimiser.GetComponent<MeshFilter>().sharedMesh.vertices.Length);
					Assert.Empty(PlayerLoop.Exceptions);
				}
		}

		[Fact]
		public void PushBeamKelpFollowsTheBeamToTheKelpItHitsAndStopsAtOtherThings()
		{
			Transform leaf = null;
			Scene.Load("Reef", () =>
			{
				FishTests.World();
				leaf = Scene.Object("Leaf", null, typeof(PushBeamKelpInteraction)).transform;
				leaf.position = new Vector3(1, 0, 3);
			});
			// With nothing in the way, the leaf at (1,0,3) is expected to move onto the x 0 line
			// at its own z.
			PlayerLoop.Run(3);
			Assert.True(Vector3.Distance(leaf.position, new Vector3(0, 0, 3)) < 0.01f);

			// A plain box at z 6 holds the leaf where it is. Once the box carries a Kelp, the leaf
			// moves to (0,0,5.5), the near face of the default 1 m box.
			var rock = Scene.Object("Rock", null, typeof(BoxCollider));
			rock.transform.position = new Vector3(0, 0, 6);
			leaf.position = new Vector3(1, 0, 3);
			PlayerLoop.Run(3);
			Assert.Equal(new Vector3(1, 0, 3), leaf.position);
			rock.AddComponent<Kelp>();
			PlayerLoop.Run(3);
			Assert.True(Vector3.Distance(leaf.position, new Vector3(0, 0, 5.5f)) < 0.01f);
			Assert.Empty(PlayerLoop.Exceptions);
		}
	}
}
