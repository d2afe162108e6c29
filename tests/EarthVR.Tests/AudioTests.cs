/*
 * Tests that drive the game's AudioManager through the host player loop and check what its
 * channels, pooled spatial sources, ambience map and mixer parameters do over simulated time. Each
 * test starts the game through StartGame from EngineTest, builds any objects it needs with Prefab
 * (inactive, so fields are set before Awake, then activated), and advances the clock with
 * PlayerLoop.Run or Step. Results are read back from the AudioSource components that Channel, the
 * map or the pool expose, from the Global mixer through Mixer, and from the subtitle text through
 * Subtitle. Each test ends by asserting that the loop raised no exceptions.
 */
using System.Collections.Generic;
using System.Linq;
using EarthVR.Host;
using HutongGames.PlayMaker;
using jalmebex;
using jalmebex.earth;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;

namespace EarthVR.Tests
{
	public class AudioTests : EngineTest
	{
		static AudioManager Audio { get { return AudioManager.Instance; } }

		/// <summary>The manager's channels in their order: 0 ambience, 1 and 2 music, 3 creature, 4 2D SFX, 5 vocal.</summary>
		internal static AudioSource Channel(int i) { return Audio.GetComponents<AudioSource>()[i]; }

		/// <summary>
		/// The bool that GetFloat returns is discarded, so a parameter the mixer lacks is not
		/// reported as missing.
		/// </summary>
		static float Mixer(string parameter) { ((AudioMixer)Resources.Load("Global")).GetFloat(parameter, out float db); return db; }

		/// <summary>
		/// A disabled subtitle text reads as "-", so a hidden subtitle and an empty channel sample
		/// the same way in the tests.
		/// </summary>
		static string Subtitle { get { TMP_Text text = SubtitleManager.Instance.GetComponent<TMP_Text>(); return text.enabled ? text.text : "-"; } }

		/// <summary>Objects added to the running game wake when activated, as an instantiated prefab does.</summary>
		internal static GameObject Prefab(string name, params System.Type[] components)
		{
			GameObject go = Scene.Object(name, null);
			// Deactivating before AddComponent holds back each component's Awake until the caller
			// has set its fields and activates the object.
			go.SetActive(false);
			foreach (System.Type type in components) go.AddComponent(type);
			return go;
		}

		/// <summary>
		/// A map 10 units wide over a row of pixels, with 60 s clips of the given names and a default, given to the
		/// manager; the chapter's music 74 s in, where the underwater loops begin.
		/// </summary>
		static GameObject Map(Color[] pixels, string[] clips, string[] heroClips, string heroDefault)
		{
			GameObject go = Prefab("AudioMap", typeof(MeshRenderer), typeof(AudioMap));
			// One texel per colour in a single row; the 10-unit scale below spreads them across
			// the map, so with two pixels each covers one side of x = 0.
			var tex = new Texture2D(pixels.Length, 1);
			for (int i = 0; i < pixels.Length; i++) tex.SetPixel(i, 0, pixels[i]);
			go.GetComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null) { mainTexture = tex };
			go.transform.localScale = new Vector3(10f, 1f, 1f);
			AudioMap map = go.GetComponent<AudioMap>();
			// The ambience sources are routed to the first group named "Ambience" in the Global
			// mixer.
			map.mixer = ((AudioMixer)Resources.Load("Global")).FindMatchingGroups("Ambience")[0];
			map.clips = clips.Select(n => SceneMain.Clip(n, 60f)).ToArray();
			map.heroLassoedClips = heroClips.Select(n => SceneMain.Clip(n, 60f)).ToArray();
			map.defaultClip = SceneMain.Clip("default", 60f);
			// With a null hero default the field is left unset, which the test for missing hero
			// clips relies on.
			if (heroDefault != null) map.heroDefaultClip = SceneMain.Clip(heroDefault, 60f);
			// Activated only after every clip and the mixer are assigned.
			go.SetActive(true);
			((AudioMap[])Get(Audio, "_audioMaps"))[0] = map;

			Audio.PlayMusic(SceneMain.Clip("music", 180f));
			// The music is moved 74 s in before the command, so the underwater loops are prepared
			// at that point of the track.
			Channel(1).time = 74f;
			Audio.PassCommand("prepareUnderWaterLoops");
			return go;
		}

		[Fact]
		public void TwoVoiceOversQueuedPlayOneAfterTheOtherEachWithItsSubtitle()
		{
			PlayerPrefs.SetInt(GameSave.SUBTITLEOFF, 1); // subtitles on, saved by an earlier run
			AudioClip first = SceneMain.Clip("vo_test", 3f), second = SceneMain.Clip("vo_whale", 2f);
			// The two clips get subtitle ids 0 and 1 in the order given.
			StartGame(first, second);

			Audio.PlayVocal(first);
			Audio.PlayVocal(second);
			var heard = new List<string>();
			// The first half second puts every sample mid-second, at 0.5, 1.5 … 6.5 s.
			PlayerLoop.Run(0.5f);
			// The loop's increment runs a further second after each of the seven samples. Traced:
			// the 3 s line shows its first chunk at 0.5 and 1.5 s and its second at 2.5 s. At 3.5
			// s the channel plays a clip named "silence" while that chunk stays. The 2 s whale
			// line follows at 4.5 and 5.5 s, and the channel is idle by 6.5 s.
			for (int i = 0; i < 7; i++, PlayerLoop.Run(1f))
				heard.Add(Channel(5).isPlaying ? Channel(5).clip.name + ": " + Subtitle.Replace("\n", "") : "-");

			string line1 = "vo_test: This is a test line of voice over, long ", whale = "vo_whale: The whale sings. ";
			Assert.Equal(new[] { line1, line1, "vo_test: enough to show in two chunks. ", "silence: enough to show in two chunks. ", whale, whale, "-" }, heard);
			Assert.Empty(PlayerLoop.Exceptions);
		}

		/// <summary>
		/// Chapter 0's map: 10 units wide, two pixels (x below 0: R 1; above: G 0.5, B 0.25), three clips,
		/// their hero versions and the default; the chapter's music 74 s in, where the underwater loops begin.
		/// </summary>
		[Fact]
		public void TheAmbienceMapMixesItsClipsByWhereTheCameraIs()
		{
			StartGame();
			GameObject go = Map(new[] { new Color(1f, 0f, 0f, 0f), new Color(0f, 0.5f, 0.25f, 0f) }, new[] { "r", "g", "b" }, new[] { "hero r", "hero g", "hero b" }, "hero default");
			PlayerRig.Instance.transform.position = new Vector3(2f, 0f, 0f);
			PlayerLoop.Run(2.5f);
			Dictionary<string, AudioSource> sources = go.GetComponents<AudioSource>().ToDictionary(a => a.clip.name);
			// At x = 2 the pixel is (0, 0.5, 0.25). The default's expected 0.25 equals 1 minus 0.5
			// + 0.25, and at x = −3 the pixel's R of 1 leaves it 0.
			Assert.Equal(new[] { 0f, 0.5f, 0.25f, 0.25f }, new[] { "r", "g", "b", "default" }.Select(n => sources[n].volume), new Tolerance());
			Assert.Equal(2.35f, sources["g"].time, 0.05f);

			PlayerRig.Instance.transform.position = new Vector3(-3f, 0f, 0f);
			// A single frame is enough for the volumes to follow the new position.
			PlayerLoop.Step();
			Assert.Equal(new[] { 1f, 0f, 0f, 0f }, new[] { "r", "g", "b", "default" }.Select(n => sources[n].volume), new Tolerance());

			// A creature locked by the beam brings the hero clips in over two seconds.
			GameObject creature = Prefab("Creature", typeof(InteractiveObject));
			// The private type is set while the creature is still inactive, before its Awake.
			Scene.Set(creature.GetComponent<InteractiveObject>(), "_objectType", InteractiveObjectType.GenericCreature);
			creature.SetActive(true);
			creature.GetComponent<InteractiveObject>().AutoLock();
			PlayerLoop.Run(1f);
			// One second into the two-second crossfade, each plain clip and its hero clip stand at
			// half volume.
			Assert.Equal(new[] { 0.5f, 0.5f }, new[] { "r", "hero r" }.Select(n => sources[n].volume), new Tolerance());
			Assert.Empty(PlayerLoop.Exceptions);
		}

		/// <summary>Only the first clip has a hero version and there is no hero default: a locked creature swaps the
		/// first channel to its hero clip while the second and the default sound on.</summary>
		[Fact]
		public void AMapMissingSomeHeroClipsMixesAndSwapsWhatItHas()
		{
			StartGame();
			// One pixel of R 0.5 and G 0.25, two clips and a hero version only for the first.
			GameObject go = Map(new[] { new Color(0.5f, 0.25f, 0f, 0f) }, new[] { "r", "g" }, new[] { "hero r" }, null);
			GameObject creature = Prefab("Creature", typeof(InteractiveObject));
			Scene.Set(creature.GetComponent<InteractiveObject>(), "_objectType", InteractiveObjectType.GenericCreature);
			creature.SetActive(true);
			creature.GetComponent<InteractiveObject>().AutoLock();

			// Three seconds is past the two-second hero fade.
			PlayerLoop.Run(3f);
			// Volumes are summed per clip name, in case more than one source carries the same
			// clip.
			var level = go.GetComponents<AudioSource>().GroupBy(a => a.clip.name).ToDictionary(g => g.Key, g => g.Sum(a => a.volume));
			// Only r swaps fully to its hero clip. g has no hero version and keeps 0.25, and so
			// does the default.
			Assert.Equal(new[] { 0f, 0.5f, 0.25f, 0.25f }, new[] { "r", "hero r", "g", "default" }.Select(n => level[n]), new Tolerance());
			Assert.Empty(PlayerLoop.Exceptions);
		}

		[Fact]
		public void TheMenuPausesEveryChannelWhereItIsAndResumesFromThere()
		{
			AudioClip first = SceneMain.Clip("first", 3f), krill = SceneMain.Clip("krill", 20f);
			StartGame(first);
			Audio.PlayMusic(SceneMain.Clip("music", 60f));
			Audio.PlayVocal(first);
			Audio.PlayVocal(SceneMain.Clip("second", 2f));
			// The krill clip starts 5 s in and plays on the manager's krillBallAudio source.
			Audio.PlayOneShot(PlayerRig.Instance.transform, krill, startAt: 5f);
			PlayerLoop.Run(1f);
			// Positions are taken after one second, so the resume can be compared with where each
			// channel stood.
			AudioSource[] playing = { Channel(1), Channel(5), Audio.krillBallAudio };
			float[] at = playing.Select(a => a.time).ToArray();

			Program.Command(new[] { "app" });
			PlayerLoop.Run(3f);
			Assert.True(GameMenu.isShowing);
			Assert.All(playing, a => Assert.False(a.isPlaying));
			// The queued second line has not replaced the first while the menu was up.
			Assert.Same(first, Channel(5).clip);
			Assert.Same(krill, Audio.krillBallAudio.clip);

			// The host commands that aim at the Resume button and click it.
			foreach (string command in new[] { "point Resume", "press", "release" }) Program.Command(command.Split(' '));
			Assert.All(playing, a => Assert.True(a.isPlaying));
			// Each source resumes within 0.1 s of the time recorded before the menu opened.
			Assert.Equal(at, playing.Select(a => a.time), new Tolerance(0.1f));
			Assert.Empty(PlayerLoop.Exceptions);
		}

		[Fact]
		public void AChannelGivenANewClipWhilePausedPausesAgain()
		{
			StartGame();
			// The AudioLinker in _track1 is the one whose source is Channel(1), as the closing
			// assertion shows.
			var music = (AudioLinker)Get(Audio, "_track1");
			music.Play(SceneMain.Clip("intro", 10f));
			music.Pause();
			// The clip is swapped while paused, and the second Pause must still stop the channel.
			music.Play(SceneMain.Clip("theme", 10f));
			music.Pause();
			Assert.False(Channel(1).isPlaying);
		}

		/// <summary>With voice-over off a new line replaces the current one at once and no subtitle shows, but a line
		/// that a progress tracker follows (an audio icon's) is heard.</summary>
		[Fact]
		public void WithVoiceOverOffLinesReplaceEachOtherSilentlyUnlessTracked()
		{
			PlayerPrefs.SetInt(GameSave.SUBTITLEOFF, 1); // subtitles on, saved by an earlier run
			AudioClip first = SceneMain.Clip("first", 3f), second = SceneMain.Clip("second", 3f), tracked = SceneMain.Clip("tracked", 3f);
			StartGame(first, second);
			// Turns voice-over off; the frame that follows lets the manager apply it.
			GameSave.Instance.ToggleVoiceOver();
			PlayerLoop.Step();
			Assert.True(Audio.IsVocalMuted());

			Audio.PlayVocal(first);
			PlayerLoop.Run(1f);
			// The second line cuts in while the first is only 1 s into its 3 s.
			Audio.PlayVocal(second);
			PlayerLoop.Step();
			Assert.Same(second, Channel(5).clip);
			Assert.Equal("-", Subtitle);

			Audio.PlayVocal(tracked, Prefab("Tracker", typeof(AudioProgress)).AddComponent<AudioProgress>());
			PlayerLoop.Step();
			// A tracked line brings the vocal mixer back to 0 dB and unmutes it.
			Assert.Equal(0f, Mixer("VocalVolume"));
			Assert.False(Audio.IsVocalMuted());
			Assert.Empty(PlayerLoop.Exceptions);
		}

		[Fact]
		public void ThePoolDropsAThirteenthSpatialSoundAndReusesTheFirstSourceToFinish()
		{
			StartGame();
			Transform at = PlayerRig.Instance.transform;
			// The short clip is asserted below to end up with a 3 dB gain.
			Audio.PlayOneShot(at, SceneMain.Clip("short", 0.5f), true, 2f);
			// Twelve more calls; the pool keeps twelve sources, so the twelfth long clip finds
			// none free and is dropped.
			for (int i = 1; i <= 12; i++) Audio.PlayOneShot(at, SceneMain.Clip("long" + i, 5f));
			ResonanceAudioSource[] pool = at.GetComponentsInChildren<ResonanceAudioSource>(true);
			Assert.Equal(12, pool.Length);
			Assert.DoesNotContain(pool, r => r.audioSource.clip.name == "long12");
			ResonanceAudioSource first = pool.Single(r => r.audioSource.clip.name == "short");
			Assert.Equal(3f, first.gainDb);

			PlayerLoop.Run(1f);
			// After a second the 0.5 s clip has ended, and both its spatializer and its
			// AudioSource are disabled.
			Assert.False(first.enabled || first.audioSource.enabled);
			Audio.PlayOneShot(at, SceneMain.Clip("next", 1f));
			// The next one-shot takes the source that finished first.
			Assert.Equal("next", first.audioSource.clip.name);
			Assert.True(first.audioSource.isPlaying);
			Assert.Empty(PlayerLoop.Exceptions);
		}

		/// <summary>The splash's click sound follows the splash; its source goes back to the manager when the sound
		/// ends, so the splash fading away later leaves all twelve in the pool.</summary>
		[Fact]
		public void ThePoolKeepsASourceWhoseLastObjectIsDestroyed()
		{
			StartGame();
			Scene.Set(UnityEngine.Object.FindObjectOfType<SplashMenu>(), "_clickAudio", SceneMain.Clip("click", 0.5f));
			// The click holds the Begin button 1.2 s. Five more seconds let the splash fade out
			// and be destroyed.
			Program.Run("point Begin Button; press; wait 1.2; release; wait 5");
			Assert.Null(UnityEngine.Object.FindObjectOfType<SplashMenu>());
			// All twelve calls must find a pooled source still under the rig.
			for (int i = 1; i <= 12; i++) Audio.PlayOneShot(PlayerRig.Instance.transform, SceneMain.Clip("call" + i, 1f));
			Assert.Equal(12, PlayerRig.Instance.GetComponentsInChildren<ResonanceAudioSource>().Count(r => r.audioSource.isPlaying));
			Assert.Empty(PlayerLoop.Exceptions);
		}

		/// <summary>A test rig of two sources drives the two volumes it has.</summary>
		[Fact]
		public void TheMixerSweepDrivesOneVolumePerSource()
		{
			StartGame();
			// A standalone mixer with a Master group, separate from the game's Global mixer.
			var mixer = new AudioMixer("Sweep", "Master");
			GameObject go = Prefab("AudioTest", typeof(AudioSource), typeof(AudioSource));
			foreach (AudioSource source in go.GetComponents<AudioSource>()) source.outputAudioMixerGroup = mixer.FindMatchingGroups("Master")[0];
			go.AddComponent<AudioTest>();
			go.SetActive(true);
			PlayerLoop.Step(2);
			// With two sources only Volume1 is driven, and GetFloat finds no Volume2.
			Assert.True(mixer.GetFloat("Volume1", out _) && !mixer.GetFloat("Volume2", out _));
			Assert.Empty(PlayerLoop.Exceptions);
		}

		[Fact]
		public void QueuedMusicFollowsTheTrackABlendFadesItAndTheLassoLoopFollowsTheMusic()
		{
			StartGame();
			Audio.PlayMusic(SceneMain.Clip("intro", 3f));
			PlayerLoop.Run(1f);
			// Queued at 1 s into the 3 s intro, the theme should start when the intro ends at 3 s.
			// The checks at 2.9 and 3.1 s fall on either side of that.
			Audio.PlayMusic(SceneMain.Clip("theme", 30f), queue: true);
			PlayerLoop.Run(1.9f);
			Assert.Equal("intro", Channel(1).clip.name);
			PlayerLoop.Run(0.2f);
			Assert.Equal("theme", Channel(1).clip.name);
			Assert.True(Channel(1).isPlaying);

			// The blended track goes to channel 2 at full volume, while channel 1 fades over 2 s
			// and is at 0.5 after one.
			Audio.PlayMusic(SceneMain.Clip("chase", 30f), blendTime: 2f);
			PlayerLoop.Run(1f);
			Assert.Equal("chase", Channel(2).clip.name);
			Assert.Equal(0.5f, Channel(1).volume, 0.02f);
			Assert.Equal(1f, Channel(2).volume);

			// The creature's loop starts where the music is and rises from silence by half the mixer's 30 dB scale a second
			// while lassoed and falls silent once released.
			Audio.PlayLasso(SceneMain.Clip("lasso", 10f));
			// The lasso loop on channel 3 starts at the time of channel 2, the track now playing.
			Assert.Equal(Channel(2).time, Channel(3).time);
			PlayerLoop.Run(2f);
			Assert.True(Channel(3).isPlaying && Channel(3).loop);
			// Rising from −80 dB at 15 dB a second, two seconds give −50.
			Assert.Equal(-50f, Mixer("CreatureVolume"), 1f);
			Audio.ReleaseLasso();
			PlayerLoop.Step();
			// The creature volume returns to −80 dB within one frame of the release.
			Assert.Equal(-80f, Mixer("CreatureVolume"));
			Assert.Empty(PlayerLoop.Exceptions);
		}

		[Fact]
		public void AZonesClipPlaysWhileTheCameraIsInsideAndStopsWhenItLeaves()
		{
			StartGame();
			AudioZone zone = DiscoveryTests.Zone<AudioZone>("WavesZone");
			Scene.Set(zone, "_clip", SceneMain.Clip("waves", 60f));
			zone.gameObject.SetActive(true);

			// The walk to 9 puts the camera inside the zone, and the walk back to 0 takes it out.
			DiscoveryTests.WalkTo(9f);
			Assert.True(zone.GetComponent<AudioSource>().isPlaying);
			DiscoveryTests.WalkTo(0f);
			Assert.False(zone.GetComponent<AudioSource>().isPlaying);
			Assert.Empty(PlayerLoop.Exceptions);
		}

		/// <summary>The random player and its PlayMaker action keep the same rules.</summary>
		[Fact]
		public void RandomSoundsPlayOnlyAboveWaterWhereAskedAndNeverTheSameClipTwiceInARow()
		{
			StartGame();
			// The rig starts 5 m below the water line.
			PlayerRig.Instance.transform.position = new Vector3(0f, -5f, 0f);
			GameObject go = Prefab("Gulls", typeof(RandomAudioPlayer));
			RandomAudioPlayer gulls = go.GetComponent<RandomAudioPlayer>();
			gulls.audioTransform = go.transform;
			gulls.audioClips = new[] { SceneMain.Clip("a", 0.5f), SceneMain.Clip("b", 0.5f) };
			gulls.minTimeBetweenSounds = 0.5f;
			gulls.maxTimeBetweenSounds = 1f;
			gulls.OnlyAboveWater = true;
			GameObject terns = Prefab("Terns", typeof(PlayMakerFSM));
			terns.GetComponent<PlayMakerFSM>().AddState("Call", new HutongGames.PlayMaker.Actions.RandomAudioPlayer
			{
				transform = terns.transform, volume = 1f, audio = new FsmObject[] { SceneMain.Clip("c", 0.5f), SceneMain.Clip("d", 0.5f) },
				minTimeBetweenSounds = 0.5f, maxTimeBetweenSounds = 1f, onlyAboveWater = true,
			});
			go.SetActive(true);
			terns.SetActive(true);
			var heard = new[] { go, terns }.ToDictionary(g => g, g => new List<string>());
			var last = new Dictionary<GameObject, AudioSource>();
			// The loop counts 60 frames as a second: twelve seconds in all, the first two under
			// water.
			for (int frame = 0; frame < 60 * 12; frame++)
			{
				// At the two-second mark the rig moves 5 m above the water.
				if (frame == 60 * 2) PlayerRig.Instance.transform.position = new Vector3(0f, 5f, 0f);
				PlayerLoop.Step();
				foreach (GameObject emitter in heard.Keys)
				{
					AudioSource now = emitter.GetComponentsInChildren<AudioSource>().FirstOrDefault(a => a.isPlaying);
					// A clip is recorded only when an emitter goes from silent to playing, and
					// marked "under" if that happens in the first two seconds.
					if (now != null && last.GetValueOrDefault(emitter) == null) heard[emitter].Add((frame < 60 * 2 ? "under " : "") + now.clip.name);
					last[emitter] = now;
				}
			}

			foreach (List<string> clips in heard.Values)
			{
				Assert.InRange(clips.Count, 5, 7);
				Assert.All(clips, name => Assert.DoesNotContain("under", name));
				// Skip(1).Zip pairs each clip with the one before it, so no two sounds in a row
				// may match.
				Assert.All(clips.Skip(1).Zip(clips), pair => Assert.NotEqual(pair.First, pair.Second));
			}
			Assert.Empty(PlayerLoop.Exceptions);
		}

		/// <summary>
		/// The comparer lets Assert.Equal compare float sequences within a margin, 0.02 by default.
		/// </summary>
		class Tolerance : IEqualityComparer<float>
		{
			readonly float _within;
			public Tolerance(float within = 0.02f) { _within = within; }
			/// <summary>
			/// The difference must be strictly smaller than the margin.
			/// </summary>
			public bool Equals(float a, float b) { return Mathf.Abs(a - b) < _within; }
			/// <summary>
			/// Every value hashes alike, so comparisons always fall through to Equals.
			/// </summary>
			public int GetHashCode(float f) { return 0; }
		}
	}
}
