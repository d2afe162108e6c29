using EarthVR.Host;
using jalmebex;
using jalmebex.earth;
using UnityEngine;
using SceneManager = UnityEngine.SceneManagement.SceneManager;
using Xunit;

namespace EarthVR.Tests
{
	public class EngineTests : EngineTest
	{
		static BoxCollider Box(string name, float z, int layer)
		{
			var go = Scene.Object(name, null, typeof(BoxCollider));
			go.transform.position = new Vector3(0f, 0f, z);
			go.layer = layer;
			return go.GetComponent<BoxCollider>();
		}

		[Fact]
		public void TheBeamsRayHitsTheNearestLiveColliderOnItsLayers()
		{
			Layers.Name();
			BoxCollider target = null;
			Scene.Load("Ray", () =>
			{
				Scene.Object("App", null, typeof(EarthVRApp), typeof(GameEventManager));
				Box("Disabled", 2f, Layers.Interactive).enabled = false;
				Box("Trigger", 3f, Layers.Interactive).isTrigger = true;
				Box("Menu", 4f, Layers.GameMenu);
				Box("Inactive", 5f, 0).gameObject.SetActive(false);
				target = Box("Kelp", 6f, Layers.Interactive);
				Box("Behind", 8f, 0);
			});
			PlayerLoop.Step();
			int mask = App.Instance.GetSelectorBeamLayerMask();

			Assert.True(Physics.Raycast(Vector3.zero, Vector3.forward, out RaycastHit hit, 20f, mask, QueryTriggerInteraction.Ignore));
			Assert.Same(target, hit.collider);
			Assert.Equal(5.5f, hit.distance, 4);
			Assert.Equal(new Vector3(0f, 0f, 5.5f), hit.point);
			Assert.Equal(Vector3.back, hit.normal);
			Assert.False(Physics.Raycast(Vector3.zero, Vector3.forward, out hit, 5f, mask, QueryTriggerInteraction.Ignore));
			Assert.Empty(PlayerLoop.Exceptions);
		}

		[Fact]
		public void TheCameraSwimmingThroughAZoneShowsItsObjectsThenHidesThem()
		{
			GameObject kelp = null;
			Rigidbody camera = null;
			Scene.Load("Zone", () =>
			{
				var zone = Scene.Object("Zone", null, typeof(SphereCollider), typeof(GameObjectZone));
				zone.transform.position = new Vector3(0f, 0f, 5f);
				zone.GetComponent<SphereCollider>().isTrigger = true;
				kelp = Scene.Object("Kelp", zone.transform);
				zone.GetComponent<GameObjectZone>().gameObjects = new[] { kelp };
				// An untagged body inside the zone from the start does not open it.
				Scene.Object("Fish", zone.transform, typeof(SphereCollider), typeof(Rigidbody));
				var cam = Scene.Object("Camera", null, typeof(Camera), typeof(SphereCollider), typeof(Rigidbody));
				cam.tag = "MainCamera";
				cam.GetComponent<SphereCollider>().radius = 0.1f;
				camera = cam.GetComponent<Rigidbody>();
				camera.velocity = new Vector3(0f, 0f, 2f);
			});

			PlayerLoop.Run(1f);
			Assert.False(kelp.activeSelf);
			PlayerLoop.Run(1.5f);
			Assert.True(kelp.activeSelf);
			Assert.Equal(5f, camera.transform.position.z, 1);
			PlayerLoop.Run(1f);
			Assert.False(kelp.activeSelf);
			Assert.Empty(PlayerLoop.Exceptions);
		}

		[Fact]
		public void AZonesClipStopsPlayingAtItsLength()
		{
			AudioZone zone = null;
			Scene.Load("Audio", () =>
			{
				zone = Scene.Object("Zone", null, typeof(SphereCollider), typeof(AudioZone)).GetComponent<AudioZone>();
				zone.startActive = true;
				Scene.Set(zone, "_clip", AudioClip.Create("Waves", 44100, 1, 44100, false));
			});
			AudioSource source = zone.GetComponent<AudioSource>();

			PlayerLoop.Run(0.9f);
			Assert.True(source.isPlaying);
			Assert.Equal(0.9f, source.time, 2);
			PlayerLoop.Run(0.2f);
			Assert.False(source.isPlaying);
			Assert.Empty(PlayerLoop.Exceptions);
		}

		[Fact]
		public void TheLoaderShowsTheMainSceneOnlyWhenToldAndKeepsWhatIsKept()
		{
			SceneManager.RegisterScene("SceneMain", () => Scene.Object("PlayerRig"));
			Scene.Load("Loader", () => Scene.Object("Loader", null, typeof(EarthVRLoadScene)));
			var kept = Scene.Object("GameMenu");
			Object.DontDestroyOnLoad(kept);
			var loader = Object.FindObjectOfType<EarthVRLoadScene>();
			string loaded = "";
			SceneManager.sceneLoaded += (scene, mode) => loaded += scene.name;

			PlayerLoop.Step(10);
			Assert.Equal("Loader", SceneManager.GetActiveScene().name);
			loader.LoadLevel();
			PlayerLoop.Step(2);

			Assert.Equal("SceneMain", loaded);
			Assert.Equal("SceneMain", SceneManager.GetActiveScene().name);
			Assert.False(loader);
			Assert.True(kept);
			Assert.NotNull(GameObject.Find("PlayerRig"));
			Assert.Empty(PlayerLoop.Exceptions);
		}

		static GameSave NewRun()
		{
			PlayerPrefs.Reload();
			Scene.Load("Save", () =>
			{
				var go = Scene.Object("App", null, typeof(GameEventManager), typeof(ChapterManager), typeof(GameSave));
				var chapters = go.GetComponent<ChapterManager>();
				chapters.Bubbles = go;
				chapters.enabled = false;
			});
			PlayerLoop.Step();
			return GameSave.Instance;
		}

		[Fact]
		public void WhatOneRunSavesTheNextRunReadsBack()
		{
			try
			{
				GameSave save = NewRun();
				save.SetMaxChapter(3);
				Assert.True(save.FoundDiscovery(0));
				Assert.True(save.FoundDiscovery(2));
				Assert.False(save.FoundDiscovery(2));
				Assert.True(save.FoundAudioIcon(1));

				GameSave next = NewRun();
				Assert.NotSame(save, next);
				Assert.Equal(3, ChapterManager.Instance.MaxChapterUnlock);
				Assert.True(next.IsDiscoveryFound(2));
				Assert.False(next.IsDiscoveryFound(1));
				Assert.Equal(42, next.GetProgress());
				Assert.Empty(PlayerLoop.Exceptions);
			}
			finally { LanguageManager.language = 0; }
		}
	}
}
