using System;
using HutongGames.PlayMaker;
using jalmebex;
using jalmebex.earth;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using static EarthVR.Host.Scene;

namespace EarthVR.Host
{
	/// <summary>
	/// The scene SceneMain in code, as the editor would have saved it: the objects whose scripts start the game,
	/// their children and serialized fields. Art is blank: empty meshes, plain materials and silent clips.
	/// </summary>
	public static class SceneMain
	{
		public const string Name = "SceneMain";

		/// <summary>Registers SceneMain (and the loader scene that preloads it) with the scene manager.</summary>
		public static void Register()
		{
			Layers.Name();
			var mixer = new AudioMixer("Global", "Master", "Resonance", "Ambience", "Music", "Creature", "SFX", "Vocal");
			// Build and BuildApp load the mixer by this key when the scene is built, so it has to
			// be registered here first.
			Resources.Register("Global", mixer);
			UnityEngine.SceneManagement.SceneManager.RegisterScene(Name, Build);
			// The loader scene holds a single root object with EarthVRLoadScene.
			UnityEngine.SceneManagement.SceneManager.RegisterScene("SceneLoader", () => Object("Loader", null, typeof(EarthVRLoadScene)));
		}

		/// <summary>
		/// A silent mono clip at 1000 samples per second, so the sample count is the length in
		/// milliseconds: 10 seconds gives 10000 samples. Fractions of a millisecond are cut off.
		/// </summary>
		public static AudioClip Clip(string name, float seconds) { return AudioClip.Create(name, (int)(seconds * 1000), 1, 1000, false); }

		/// <summary>
		/// No shader, since the art is blank; the name is what tells these materials apart.
		/// </summary>
		static Material Blank(string name) { return new Material((Shader)null) { name = name }; }

		static T Add<T>(GameObject go) where T : Component { return go.AddComponent<T>(); }

		/// <summary>A blank object that the beam and the camera can hit: a box collider and a renderer.</summary>
		static GameObject Solid(string name, Transform parent, Vector3 position, Vector3 size, int layer)
		{
			GameObject go = Object(name, parent, typeof(MeshFilter), typeof(MeshRenderer), typeof(BoxCollider));
			go.transform.localPosition = position;
			go.GetComponent<BoxCollider>().size = size;
			go.GetComponent<MeshRenderer>().sharedMaterial = Blank(name);
			// The layer is passed in: the splash button uses layer 0, the menu buttons the game
			// menu layer.
			go.layer = layer;
			return go;
		}

		static void Build()
		{
			// App comes first, because BuildChapters fills the ChapterManager that BuildApp adds.
			GameObject app = BuildApp();
			GameObject rig = BuildPlayerRig();
			BuildSplashMenu();
			BuildGameMenu();
			BuildChapters(app.GetComponent<ChapterManager>());
			// This is set after the rig exists, since the SubtitleManager is made inside
			// BuildPlayerRig.
			Set(rig.GetComponentInChildren<SubtitleManager>(), "_mixer", Resources.Load("Global"));
			rig.GetComponent<MoveToSurface>().target = Object("SurfaceTarget", null).transform;
			rig.GetComponent<MoveToSurface>().target.position = new Vector3(0f, 0f, 2f);
		}

		static GameObject BuildApp()
		{
			GameObject app = Object("App", null, typeof(EarthVRApp), typeof(GameEventManager), typeof(ChapterManager), typeof(GameSave),
				typeof(LanguageManager), typeof(PreloadedTracking), typeof(Tracking), typeof(PlayMakerManager));
			var mixer = (AudioMixer)Resources.Load("Global");
			GameObject audio = Object("AudioManager", app.transform);
			// One AudioSource per entry in this order, with Music twice, so six in all.
			// FindMatchingGroups gives an empty array for a name the mixer lacks, and [0] then
			// throws.
			string[] channels = { "Ambience", "Music", "Music", "Creature", "SFX", "Vocal" };
			foreach (string channel in channels)
				Add<AudioSource>(audio).outputAudioMixerGroup = mixer.FindMatchingGroups(channel)[0];
			AudioManager audioManager = Add<AudioManager>(audio);
			Set(audioManager, "_oneSecondSilence", Clip("silence", 1f));
			Set(audioManager, "_audioMaps", new AudioMap[6]);

			LanguageManager languages = app.GetComponent<LanguageManager>();
			// Ten font sets, as many as the language buttons in BuildGameMenu; every set names the
			// same four fonts.
			languages.Fonts = new LanguageFonts[10];
			for (int i = 0; i < languages.Fonts.Length; i++)
				languages.Fonts[i] = new LanguageFonts { StandardBOK = new TMP_FontAsset { name = "Regular" }, Medium = new TMP_FontAsset { name = "Medium" },
					Bold = new TMP_FontAsset { name = "Bold" }, Subtitle = new TMP_FontAsset { name = "Subtitle" } };

			// The chapter FSMs: chapters 0 to 4, each waiting in one state; the host prints what they receive.
			for (int i = 0; i < 5; i++)
			{
				// Five PlayMakerFSM components on App itself, told apart only by FsmName.
				PlayMakerFSM fsm = Add<PlayMakerFSM>(app);
				fsm.FsmName = "Chapter " + i;
				fsm.AddState("Waiting");
			}

			GameObject fade = Object("ScreenFade", null, typeof(MeshRenderer), typeof(ScreenFadeManager));
			fade.GetComponent<MeshRenderer>().sharedMaterial = Blank("Fade");
			// The menu fade is a child of the screen fade, which is a root object rather than part
			// of App.
			Set(fade.GetComponent<ScreenFadeManager>(), "menuRenderer", Object("MenuFade", fade.transform, typeof(MeshRenderer)).GetComponent<MeshRenderer>());
			return app;
		}

		static GameObject BuildPlayerRig()
		{
			GameObject rig = Object("PlayerRig", null, typeof(Rigidbody), typeof(PlayerRig), typeof(MoveToSurface));
			rig.layer = Layers.PlayerRig;
			GameObject head = Object("Head", rig.transform);
			GameObject camera = Object("Camera", head.transform, typeof(Camera), typeof(CalculateDepth), typeof(SphereCollider));
			camera.tag = "MainCamera";
			camera.GetComponent<SphereCollider>().radius = 0.1f;
			// The menu and echo-vision cameras start disabled, so at first only the main camera
			// renders.
			Object("MenuCamera", head.transform, typeof(Camera)).GetComponent<Camera>().enabled = false;
			Object("EchoVisionCamera", head.transform, typeof(Camera)).GetComponent<Camera>().enabled = false;

			GameObject subtitles = Object("Subtitles", rig.transform);
			GameObject subtitle = Object("Subtitle", subtitles.transform, typeof(TextMeshPro), typeof(SubtitleManager));
			Set(subtitle.GetComponent<SubtitleManager>(), "clipSubLinks", new ClipSubLink[0]);
			Set(subtitle.GetComponent<SubtitleManager>(), "whaleAudioClips", new AudioClip[0]);
			Object("Background", subtitle.transform, typeof(MeshRenderer));

			GameObject arm = Object("ArmDaydream", rig.transform, typeof(ControllerDevice));
			arm.transform.localPosition = new Vector3(0.2f, -0.3f, 0.2f);
			Set(arm.GetComponent<ControllerDevice>(), "_laserObject", Object("Laser", arm.transform, typeof(MeshRenderer)));
			Set(arm.GetComponent<ControllerDevice>(), "_selectorBeamAttachTransform", Object("BeamAttach", arm.transform).transform);

			GameObject beam = Object("SelectorBeam", null, typeof(LineRenderer), typeof(SelectorBeam));
			// The beam is a root object, not a child of the arm; its start position is copied once
			// from the arm's world position.
			beam.transform.position = arm.transform.position;
			// Prefabs are kept under an inactive holder, so they stay out of play while their clones are active.
			Transform prefabs = Object("Prefabs", null).transform;
			prefabs.gameObject.SetActive(false);
			GameObject dot = Object("Dot", prefabs);
			Object("DotMesh", dot.transform, typeof(MeshRenderer)).transform.localScale = Vector3.one * 0.02f;
			GameObject cursor = Object("Cursor", prefabs, typeof(Animator));
			Object("UI-Ring", Object("Canvas", cursor.transform).transform, typeof(Image));
			SelectorBeam selector = beam.GetComponent<SelectorBeam>();
			Set(selector, "_dotPrefab", dot);
			Set(selector, "_cursorPrefab", cursor);

			PlayerRig player = rig.GetComponent<PlayerRig>();
			Set(player, "_camera", camera);
			Set(player, "_subtitles", subtitles);
			Set(player, "_armDaydream", arm);
			// The other arm objects are empty; only the Daydream arm has a ControllerDevice.
			Set(player, "_armVirtualDaydream", Object("ArmVirtualDaydream", rig.transform));
			Set(player, "_armOculus", Object("ArmOculus", rig.transform));
			Set(player, "_selectorBeam", selector);
			return rig;
		}

		static void BuildSplashMenu()
		{
			GameObject splash = Object("SplashMenu", null, typeof(SplashScreenTrackingEvent));
			splash.transform.position = new Vector3(0f, 0.5f, 3f);
			GameObject button = Solid("Begin Button", splash.transform, Vector3.zero, new Vector3(1f, 0.4f, 0.1f), 0);
			Add<Animator>(button);
			Object("Button Hold", button.transform, typeof(TextMeshPro)).GetComponent<TextMeshPro>().text = "Begin";
			Object("ButtonBorder", button.transform, typeof(SpriteRenderer));
			Set(Add<SplashMenu>(splash), "_objectType", InteractiveObjectType.UI);
		}

		/// <summary>A text that shows the UI string of that id in the current language.</summary>
		static LanguageSelector Label(string name, Transform parent, int stringId, bool ugui = false)
		{
			GameObject go = Object(name, parent, ugui ? typeof(TextMeshProUGUI) : typeof(TextMeshPro));
			LanguageSelector selector = Add<LanguageSelector>(go);
			selector.text = go.GetComponent<TMP_Text>();
			selector.stringId = stringId;
			return selector;
		}

		/// <summary>A menu button on the menu layer that broadcasts its game event when clicked.</summary>
		public static GameObject Button(string name, Transform parent, Vector3 position, string clickEvent)
		{
			GameObject go = Solid(name, parent, position, new Vector3(0.6f, 0.3f, 0.05f), Layers.GameMenu);
			ClickInteraction click = Add<ClickInteraction>(go);
			Set(click, "_objectType", InteractiveObjectType.UI);
			Set(click, "_clickEvent", clickEvent);
			return go;
		}

		static void BuildGameMenu()
		{
			GameObject menu = Object("GameMenu", null);
			Transform content = Object("Content", menu.transform).transform;
			Button("Resume", content, new Vector3(0f, -1f, 0f), "CloseMenu");
			Transform chaptersMenu = Object("ChaptersMenu", content, typeof(Animator)).transform;
			// Chapter buttons 2 to 4 only, at x = i - 3, so -1, 0 and 1; they send LoadChapter2,
			// LoadChapter3 and LoadChapter4.
			for (int i = 2; i <= 4; i++)
			{
				GameObject chapter = Button("Chapter" + i, chaptersMenu, new Vector3(i - 3f, 0.5f, 0f), "LoadChapter" + i);
				Transform elements = Object("Elements", chapter.transform).transform;
				Object("PanelImage", elements, typeof(Image));
				Object("PanelLock", elements, typeof(Image));
				ChapterButton button = Add<ChapterButton>(chapter);
				button.ChapterNumber = i;
				button.allow = true;
			}
			Button("Confirm", chaptersMenu, new Vector3(0f, -0.5f, 0f), "ConfirmLevelLoad");
			Button("Cancel", chaptersMenu, new Vector3(1f, -0.5f, 0f), "CancelLevelLoad");
			Object("text-counter", Button("Btn-Discoveries", chaptersMenu, new Vector3(-1.5f, -1f, 0f), "OpenDiscoveries").transform, typeof(TextMeshProUGUI));
			Add<ChapterMenu>(chaptersMenu.gameObject);

			Transform discoveries = Object("Discoveries", content).transform;
			Label("text-TotalDiscoveries", Object("TitleBlock", discoveries).transform, 45);
			Add<DiscoveryMenu>(discoveries.gameObject);

			Button("Btn-About", content, new Vector3(1.5f, -1f, 0f), "OpenCredits");
			GameObject about = Object("SettingsAbout", content, typeof(Animator));
			AboutScreen aboutScreen = Add<AboutScreen>(about);
			aboutScreen.voiceoverText = Label("VoiceOver", Button("Btn-VoiceOver", about.transform, new Vector3(-1f, 0.5f, 0f), "VoiceOver").transform, 36);
			aboutScreen.subtitleText = Label("Subtitles", Button("Btn-Subtitles", about.transform, new Vector3(1f, 0.5f, 0f), "Subtitles").transform, 36);
			string[] languages = { "English", "Japanese", "Korean", "German", "French", "Spanish", "US", "Canadian", "Italian", "LatinAmerica" };
			for (int i = 0; i < languages.Length; i++)
				Button("Btn-" + languages[i], about.transform, new Vector3(-1.6f + 0.8f * (i % 5), i < 5 ? 0f : -0.4f, 0f), "Set" + languages[i]);
			Button("Btn-Back", about.transform, new Vector3(-1.5f, -1.5f, 0f), "Back");
			// Pairs of button name and click event, laid out in one row at y 1 with the same 0.8
			// spacing.
			string[,] settings = { { "Btn-Reset", "ConfirmReset" }, { "Btn-ResetYes", "ResetSave" }, { "Btn-ResetCancel", "CancelReset" },
				{ "Btn-Language", "SelectLanguage" }, { "Btn-LanguageCancel", "SelectLanguageCancel" } };
			for (int i = 0; i < settings.GetLength(0); i++)
				Button(settings[i, 0], about.transform, new Vector3(-1.6f + 0.8f * i, 1f, 0f), settings[i, 1]);
			Button("Btn-Credits", about.transform, new Vector3(0f, -1.5f, 0f), "ShowFullCredits");
			Object("Intro", content);
			Object("Onboarding", content);
			Object("Credits", content);
			Set(Add<GameMenu>(menu), "chapter3StartAudio", Clip("Chapter3Start", 10f));
		}

		static void BuildChapters(ChapterManager chapters)
		{
			Transform world = Object("World", null).transform;
			chapters.seaLevel = Object("SeaLevel", world).transform;
			chapters.aboveBelowSwitch = Object("AboveBelowSwitch", world).transform;
			chapters.aboveBelowSwitchVO = Object("AboveBelowSwitchVO", world).transform;
			chapters.HDSea = Object("HDSea", world, typeof(MeshRenderer));
			chapters.LODSea = Object("LODSea", world, typeof(MeshRenderer));
			chapters.Bubbles = Object("Bubbles", world, typeof(ParticleSystem));
			chapters.HDSeaChapter4 = Object("HDSeaChapter4", world, typeof(MeshRenderer));
			chapters.LODSeaChapter4 = Object("LODSeaChapter4", world, typeof(MeshRenderer));
			chapters.underWaterOnly = new[] { Object("UnderWaterOnly", world) };
			chapters.aboveWaterOnly = new[] { Object("AboveWaterOnly", world) };
			chapters.underWaterOnlyChapter4 = new[] { Object("UnderWaterOnlyChapter4", world) };
			chapters.aboveWaterOnlyChapter4 = new[] { Object("AboveWaterOnlyChapter4", world) };
			// Six chapter settings, indexes 0 to 5. farClipPlane is 100 + 50 * i (100 for chapter
			// 0, 350 for chapter 5), and the scan range is 8 + i (8 to 13).
			chapters.chapterSettings = new ChapterSettings[6];
			for (int i = 0; i < 6; i++)
			{
				GameObject chapter = Object("Chapter" + i, world);
				chapters.chapterSettings[i] = new ChapterSettings
				{
					name = "Chapter " + i,
					colourRamp = new Texture2D(4, 1),
					farClipPlane = 100 + 50 * i,
					chapter = chapter,
					sideStories = Object("SideStories" + i, world),
					cameraStartPoint = Object("CameraStart", chapter.transform).transform,
					keepFromPreviousChapter = new GameObject[0],
					selectorBeamScanRange = 8f + i,
				};
			}
			// Only chapter 0's camera start point is moved up; the others stay at their chapter's
			// origin.
			chapters.chapterSettings[0].cameraStartPoint.localPosition = new Vector3(0f, 0.5f, 0f);
			Object("ScalePosition", chapters.chapterSettings[1].chapter.transform);
			Object("KrillBallLocation", chapters.chapterSettings[2].chapter.transform);
			// This is a second object named PlayerRig, apart from the rig root, so a lookup by
			// name alone can match either.
			Object("PlayerRig", Object("ScaleToKrill", chapters.chapterSettings[2].chapter.transform).transform);
			GameObject krill = Object("KrillBall", Object("KrillBallRoot", world).transform, typeof(MeshFilter), typeof(InstanceBall), typeof(AudioSource));
			Set(krill.GetComponent<InstanceBall>(), "_material", Blank("Krill"));
			Set(krill.GetComponent<InstanceBall>(), "AnimCurve", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f)));
			chapters._krillBall = krill.GetComponent<InstanceBall>();
		}
	}
}
