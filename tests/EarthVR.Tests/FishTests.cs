/*
 * Builds a small reef scene: the app object with its managers, the player rig with camera, arm and
 * beam, and fish spawners made from inactive templates. It then runs the clock to check shoaling,
 * fleeing the camera and an avoided creature group, hiding on game events, distance culling and a
 * boid watcher's facing. Scene.Set returns the object it writes to, which is why calls nest to set
 * several fields on one component.
 */
using System.Linq;
using EarthVR.Host;
using jalmebex;
using jalmebex.earth;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace EarthVR.Tests
{
	public class FishTests : EngineTest
	{
		/// <summary>
		/// The app object with the managers the reef uses, and the player rig with its camera, arm and
		/// selector beam, as the main scene holds them (KelpTests builds on it too). Returns the camera.
		/// </summary>
		internal static Transform World()
		{
			var app = Scene.Object("App", null, typeof(EarthVRApp), typeof(GameEventManager), typeof(CreatureListManager),
				typeof(FishCulling), typeof(MeshRenderer), typeof(ScreenFadeManager));
			var fade = app.GetComponent<MeshRenderer>();
			fade.sharedMaterial = new Material((Shader)null);
			Scene.Set(app.GetComponent<ScreenFadeManager>(), "menuRenderer", fade);
			var rig = Scene.Object("PlayerRig", null, typeof(Rigidbody), typeof(PlayerRig)).GetComponent<PlayerRig>();
			var cam = Scene.Object("Camera", rig.transform, typeof(Camera));
			// The MainCamera tag is what Camera.main looks for.
			cam.tag = "MainCamera";
			var arm = Scene.Object("Arm", rig.transform, typeof(MeshRenderer), typeof(ControllerDevice));
			// The arm serves as its own laser object and beam attach point, and the rig uses it
			// for all three arm fields below.
			Scene.Set(Scene.Set(arm.GetComponent<ControllerDevice>(), "_laserObject", arm), "_selectorBeamAttachTransform", arm.transform);
			var cursor = Scene.Object("Cursor", null, typeof(Animator));
			Scene.Object("UI-Ring", Scene.Object("Canvas", cursor.transform).transform, typeof(Image));
			var beam = Scene.Object("Beam", null, typeof(SelectorBeam)).GetComponent<SelectorBeam>();
			Scene.Set(Scene.Set(beam, "_dotPrefab", Scene.Object("Dot", null, typeof(MeshRenderer))), "_cursorPrefab", cursor);
			foreach (string f in new[] { "_armDaydream", "_armOculus", "_armVirtualDaydream" }) Scene.Set(rig, f, arm);
			Scene.Set(Scene.Set(Scene.Set(rig, "_camera", cam), "_subtitles", Scene.Object("Subtitles")), "_selectorBeam", beam);
			return cam.transform;
		}

		/// <summary>A spawner of fish made from a prefab (kept under an inactive parent, as an asset is).</summary>
		static Spawner Spawner(Vector3 at, int count, Vector3 range, bool shoal = false, CreatureGroupID avoid = CreatureGroupID.None)
		{
			var prefabs = Scene.Object("Prefabs");
			// The inactive parent keeps the fish and shoal templates from running their own
			// components, so only spawned copies move.
			prefabs.SetActive(false);
			var fish = Scene.Object("Fish", prefabs.transform, typeof(MovementControl), typeof(AISimpleFish));
			Scene.Object("Body", fish.transform, typeof(MeshRenderer));
			// Fish outside a shoal get a zero wander range and a wander speed of 2.
			if (!shoal) Scene.Set(Scene.Set(fish.GetComponent<AISimpleFish>(), "_wanderRange", Vector3.zero), "_wanderSpeed", 2f);
			var spawner = Scene.Object("Spawner", null, typeof(Spawner)).GetComponent<Spawner>();
			spawner.transform.position = at;
			Scene.Set(Scene.Set(Scene.Set(spawner, "_spawnPrefab", fish), "_numSpawn", count), "_spawnRange", range);
			Scene.Set(spawner, "_avoidGroup", avoid);
			if (shoal) Scene.Set(spawner, "_shoalPrefab", Scene.Object("Shoal", prefabs.transform, typeof(Shoal)).GetComponent<Shoal>());
			return spawner;
		}

		/// <summary>
		/// The templates sit under Prefabs rather than under the spawner, so only spawned fish are
		/// found here.
		/// </summary>
		static AISimpleFish[] Fish(Spawner s) { return s.GetComponentsInChildren<AISimpleFish>(); }

		[Fact]
		public void SpawnedFishSwimWithTheirShoalAndFleeTheCamera()
		{
			Spawner spawner = null;
			Transform cam = null;
			Scene.Load("Reef", () => { cam = World(); spawner = Spawner(new Vector3(3, -2, 4), 4, new Vector3(1, 0.5f, 1), shoal: true); });
			PlayerLoop.Run(1);

			Shoal shoal = Object.FindObjectOfType<Shoal>();
			AISimpleFish[] fish = Fish(spawner);
			Assert.Equal(4, fish.Length);
			float shoalPath = 0;
			// For four seconds every fish stays within 1 unit of the shoal's position at each
			// one-second check, while the shoal moves over 2 units in total.
			for (int second = 0; second < 4; second++)
			{
				Vector3 was = shoal.Position;
				PlayerLoop.Run(1);
				shoalPath += Vector3.Distance(was, shoal.Position);
				Assert.All(fish, f => Assert.InRange(Vector3.Distance(f.transform.position, shoal.Position), 0f, 1f));
			}
			Assert.True(shoalPath > 2f);

			Transform near = fish[0].transform;
			// With the camera 0.15 units beside a fish, 20 frames later the fish is 0.5 to 3 units
			// away: it flees, but not far.
			cam.position = near.position + new Vector3(0.15f, 0, 0);
			PlayerLoop.Step(20);
			Assert.InRange(Vector3.Distance(near.position, cam.position), 0.5f, 3f);
			Assert.Empty(PlayerLoop.Exceptions);
		}

		[Fact]
		public void FishFleeTheGroupTheirSpawnerAvoidsWhileItsCreaturesAreEnabled()
		{
			Spawner spawner = null;
			GameObject otter = null;
			Scene.Load("Reef", () =>
			{
				World();
				spawner = Spawner(new Vector3(3, -2, 4), 1, Vector3.zero, avoid: CreatureGroupID.Otter);
				otter = Scene.Object("Otter", null, typeof(CreatureGroupIdentifier));
				Scene.Set(otter.GetComponent<CreatureGroupIdentifier>(), "_groupID", CreatureGroupID.Otter);
				otter.transform.position = new Vector3(3.5f, -2, 4);
			});
			PlayerLoop.Run(1);
			Transform fish = Fish(spawner)[0].transform;
			// The single fish spawns at (3, -2, 4), 0.5 from the otter, and after a second keeps
			// more than 0.9 away. Once the otter is disabled the fish comes back within 0.7 in 3
			// s.
			Assert.True(Vector3.Distance(fish.position, otter.transform.position) > 0.9f);

			otter.SetActive(false);
			PlayerLoop.Run(3);
			Assert.True(Vector3.Distance(fish.position, otter.transform.position) < 0.7f);
			Assert.Empty(PlayerLoop.Exceptions);
		}

		[Fact]
		public void GroupHideTriggerSendsSpawnedFishToHidingPlacesByIndexAndCallsThemBack()
		{
			Spawner spawner = null;
			Transform[] places = null;
			Scene.Load("Reef", () =>
			{
				World();
				spawner = Spawner(new Vector3(3, -2, 4), 3, new Vector3(1, 0, 1));
				places = new[] { Scene.Object("Rock").transform, Scene.Object("Weed").transform };
				places[0].position = new Vector3(4, -3, 5);
				places[1].position = new Vector3(2, -2, 5);
				places[1].rotation = Quaternion.Euler(0, 90, 0);
				var trigger = spawner.gameObject.AddComponent<GroupHideTrigger>();
				Scene.Set(Scene.Set(Scene.Set(trigger, "_eventHide", "Danger"), "_eventStopHiding", "Safe"), "_hidingPlaces", places);
			});
			PlayerLoop.Step();
			AISimpleFish[] fish = Fish(spawner);
			Vector3[] homes = fish.Select(f => f.transform.position).ToArray();

			GameEventManager.Instance.BroadcastEvent("Danger");
			PlayerLoop.Run(4);
			// Fish i goes to place i % 2, so fish 0 and 2 go to the rock and fish 1 to the weed,
			// each within 0.05 after 4 s.
			for (int i = 0; i < 3; i++) Assert.True(Vector3.Distance(fish[i].transform.position, places[i % 2].position) < 0.05f);

			GameEventManager.Instance.BroadcastEvent("Safe");
			PlayerLoop.Run(6);
			// On Safe each fish returns within 0.05 of the position it had on the first frame,
			// within 6 s.
			for (int i = 0; i < 3; i++) Assert.True(Vector3.Distance(fish[i].transform.position, homes[i]) < 0.05f);
			Assert.Empty(PlayerLoop.Exceptions);
		}

		[Fact]
		public void FishCullingShowsFishOnlyWithinItsDistanceOfTheCamera()
		{
			Transform cam = null;
			Spawner spawner = null;
			Scene.Load("Reef", () => { cam = World(); spawner = Spawner(new Vector3(3, -2, 4), 1, Vector3.zero); });
			PlayerLoop.Step();
			Renderer body = Fish(spawner)[0].GetComponentInChildren<Renderer>();
			Assert.True(body.enabled);

			// The fish sits at z 4 with zero spawn range. A camera at z 34.5 is 30.5 away and
			// hides it, while at z 33.5 it is 29.5 away and shows it, so the cut-off lies between.
			cam.position = new Vector3(3, -2, 34.5f);
			PlayerLoop.Step();
			Assert.False(body.enabled);
			cam.position = new Vector3(3, -2, 33.5f);
			PlayerLoop.Step();
			Assert.True(body.enabled);
			Assert.Empty(PlayerLoop.Exceptions);
		}

		[Fact]
		public void BoidWatcherFacesTheMeanOfTheFlockAndTurnsAsItMoves()
		{
			Transform a = null, b = null, watcher = null;
			Scene.Load("Reef", () =>
			{
				var flock = Scene.Object("Flock", null, typeof(BoidController)).transform;
				flock.position = new Vector3(10, 0, 0);
				a = Scene.Object("FishA", flock).transform;
				b = Scene.Object("FishB", flock).transform;
				a.position = new Vector3(8, 0, 4);
				b.position = new Vector3(12, 0, 4);
				watcher = Scene.Object("Watcher", null, typeof(BoidWatcher)).transform;
				watcher.GetComponent<BoidWatcher>().boidController = flock;
			});
			PlayerLoop.Step();
			// The watcher at the origin faces the children's mean (10, 0, 4) rather than the
			// flock's own position (10, 0, 0), which lies about 21.8 degrees away.
			Assert.True(Vector3.Angle(watcher.forward, new Vector3(10, 0, 4)) < 0.1f);

			a.position = new Vector3(-2, 0, 0);
			b.position = new Vector3(-2, 0, 0);
			PlayerLoop.Step();
			// With both children moved to (-2, 0, 0) the mean moves, and the watcher turns to face
			// -x.
			Assert.True(Vector3.Angle(watcher.forward, new Vector3(-1, 0, 0)) < 0.1f);
			Assert.Empty(PlayerLoop.Exceptions);
		}
	}
}
