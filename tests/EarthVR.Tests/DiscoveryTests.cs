/*
 * Builds zones, achievements, discoveries, voice-overs, prompts and audio icons in a started game.
 * It drives them by moving the player rig, broadcasting game events, sending FSM events and
 * running the clock. It checks what shows, what plays on Channel(5), what is counted only once and
 * what is saved. Private serialized fields are written with Scene.Set before each object is
 * activated, so its startup sees them.
 */
using System.Linq;
using EarthVR.Host;
using jalmebex;
using jalmebex.earth;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using TMPro;
using UnityEngine;
using Xunit;
using static EarthVR.Tests.AudioTests;

namespace EarthVR.Tests
{
	public class DiscoveryTests : EngineTest
	{
		/// <summary>A zone of that kind: a trigger sphere of radius 2 on the Zones layer, 10 units ahead of the player.</summary>
		internal static T Zone<T>(string name) where T : Zone
		{
			GameObject go = Prefab(name, typeof(SphereCollider), typeof(T));
			go.layer = EarthVR.Host.Layers.Zones;
			// With the centre at z 10 and radius 2 the trigger spans z 8 to 12, so WalkTo(9) is
			// inside and WalkTo(0) outside.
			go.transform.position = new Vector3(0f, 0f, 10f);
			go.GetComponent<SphereCollider>().isTrigger = true;
			go.GetComponent<SphereCollider>().radius = 2f;
			return go.GetComponent<T>();
		}

		internal static void WalkTo(float z)
		{
			PlayerRig.Instance.transform.position = new Vector3(0f, 0f, z);
			// Three frames after the move give the engine time to report the trigger change and
			// let the zones react before the test checks.
			PlayerLoop.Step(3);
		}

		[Fact]
		public void TheCameraWalksIntoZonesAndOutAgain()
		{
			StartGame();
			GameObject reef = Scene.Object("Reef", null);
			GameObjectZone shown = Zone<GameObjectZone>("ReefZone");
			shown.gameObjects = new[] { reef };
			AudioZone heard = Zone<AudioZone>("WavesZone");
			Scene.Set(heard, "_clip", SceneMain.Clip("waves", 5f));
			Scene.Set(heard, "_bianurial", true);
			shown.gameObject.SetActive(true);
			heard.gameObject.SetActive(true);
			// Activating the zone hides its objects until entry, and the audio zone has no
			// AudioSource until entry.
			Assert.False(reef.activeSelf);
			Assert.Null(heard.GetComponent<AudioSource>());

			WalkTo(9f);
			Assert.True(reef.activeSelf && shown.zoneActive);
			Assert.True(heard.GetComponent<AudioSource>().isPlaying);
			WalkTo(0f);
			// Leaving turns the objects off, clears zoneActive and stops the sound while the
			// AudioSource stays on the object.
			Assert.False(reef.activeSelf || shown.zoneActive || heard.GetComponent<AudioSource>().isPlaying);
			Assert.Empty(PlayerLoop.Exceptions);
		}

		[Fact]
		public void AnAchievementEnteredRevealsOnceAfterItsDelayAndHidesTenSecondsLater()
		{
			StartGame();
			AchievementBlock block = Zone<AchievementBlock>("Achievement");
			GameObject name = Scene.Object("txtName", block.transform);
			Scene.Object("txtCount", block.transform);
			Animator animator = block.gameObject.AddComponent<Animator>();
			Scene.Set(block, "_delay", 1f);
			Scene.Set(block, "_vocal", SceneMain.Clip("found", 2f));
			block.gameObject.SetActive(true);
			Assert.False(name.activeSelf);

			WalkTo(9f);
			// With a 1 s delay the name is still hidden 0.8 s after entry. By 1.1 s it shows, in
			// the Reveal state, with the vocal on channel 5.
			PlayerLoop.Run(0.8f);
			Assert.False(name.activeSelf);
			PlayerLoop.Run(0.3f);
			Assert.True(name.activeSelf && animator.GetCurrentAnimatorStateInfo(0).IsName("Reveal"));
			Assert.Equal("found", Channel(5).clip.name);
			// At 10.6 s after entry the panel is still in Reveal; by 11.1 s it has moved to Hide.
			PlayerLoop.Run(9.5f);
			Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Reveal"));
			PlayerLoop.Run(0.5f);
			Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Hide"));
			// Leaving, entering again and waiting past the delay leaves it in Hide, so the reveal
			// happens only once.
			WalkTo(0f);
			WalkTo(9f);
			PlayerLoop.Run(1.5f);
			Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Hide"));
			Assert.Empty(PlayerLoop.Exceptions);
		}

		/// <summary>A discovery with its title panel, and the FSM that reveals it (TriggerDiscovery on its owner).</summary>
		static PlayMakerFSM Discovery(int id)
		{
			GameObject go = Prefab("Discovery", typeof(Discovery), typeof(PlayMakerFSM));
			go.GetComponent<Discovery>().id = id;
			Transform title = Scene.Object("Discovery Title", go.transform).transform;
			GameObject counter = Scene.Object("txt - counter", title, typeof(TextMeshPro), typeof(LanguageSelector));
			counter.GetComponent<LanguageSelector>().text = counter.GetComponent<TextMeshPro>();
			Scene.Object("txt - discovery Found", title, typeof(TextMeshPro));
			// This title text is the label the tracking event carries in the test below.
			Scene.Object("txt - title of discovery", title, typeof(TextMeshPro)).GetComponent<TextMeshPro>().text = "Kelp forest";
			PlayMakerFSM fsm = go.GetComponent<PlayMakerFSM>();
			fsm.AddState("Hidden");
			fsm.AddState("Found", new TriggerDiscovery { Achievement = new FsmObject() });
			// FOUND reaches Found from any state through the global transition, so a second FOUND
			// runs the action again; the next test relies on this to check that the count does not
			// double.
			fsm.AddGlobalTransition("FOUND", "Found");
			go.SetActive(true);
			// One frame lets the FSM and components start before events are sent.
			PlayerLoop.Step();
			return fsm;
		}

		static string Counter(PlayMakerFSM discovery) { return discovery.transform.Find("Discovery Title/txt - counter").GetComponent<TextMeshPro>().text; }

		[Fact]
		public void ADiscoveryFoundTwiceCountsOnceAndIsSaved()
		{
			StartGame();
			PlayMakerFSM kelp = Discovery(2);
			kelp.SendEvent("FOUND");
			PlayerLoop.Step();
			kelp.SendEvent("FOUND");
			PlayerLoop.Step();
			Assert.Equal("Discovery 1 of 6", Counter(kelp));
			Assert.Single(PreloadedTracking.Events, e => e.Action == "Accessed Discovery" && e.Label == "Kelp forest");

			// A second discovery object with the same id adds nothing to the count. The save is
			// keyed by id, shown as bit 2 (value 4) in the stored DISCOVERIES mask.
			PlayMakerFSM again = Discovery(2);
			again.SendEvent("FOUND");
			PlayerLoop.Step();
			Assert.Equal("Discovery 1 of 6", Counter(again));
			Assert.Equal(1, GameSave.Instance.TotalDiscoveriesFound());
			Assert.Equal(1 << 2, PlayerPrefs.GetInt(GameSave.DISCOVERIES));
			Assert.Empty(PlayerLoop.Exceptions);
		}

		[Fact]
		public void TheMenusDiscoveryCountHidesWithNoneFoundAndShowsOnceOneIs()
		{
			StartGame();
			TMP_Text total = Object.FindObjectOfType<GameMenu>().transform.Find("Content/Discoveries/TitleBlock/text-TotalDiscoveries").GetComponent<TMP_Text>();
			Program.Run("app; point Btn-Discoveries; press; release");
			// With nothing found the menu's total text is disabled. Resume closes the menu so the
			// next app command reopens it, now with the count shown after FoundDiscovery(1).
			Assert.False(total.enabled);

			Program.Run("point Resume; press; release");
			GameSave.Instance.FoundDiscovery(1);
			Program.Run("app; point Btn-Discoveries; press; release");
			Assert.True(total.enabled);
			Assert.Empty(PlayerLoop.Exceptions);
		}

		[Fact]
		public void AVoiceOverWaitsItsDelayAfterItsEventThenPlaysOnceAndCompletes()
		{
			StartGame();
			GameObject sign = Scene.Object("Sign", null);
			VoiceOver voiceOver = Prefab("VoiceOver", typeof(VoiceOver)).GetComponent<VoiceOver>();
			AudioClip line = SceneMain.Clip("otters", 2f);
			Scene.Set(voiceOver, "_voiceOver", line);
			Scene.Set(voiceOver, "_delay", 1f);
			Scene.Set(voiceOver, "_enableOnComplete", new[] { sign });
			voiceOver.type = ZoneTrigger.GameEvent;
			voiceOver.gameEvent = "OnOtterSeen";
			int completed = 0;
			voiceOver.completeEvent = new UnityEngine.Events.UnityEvent();
			voiceOver.completeEvent.AddListener(() => completed++);
			voiceOver.gameObject.SetActive(true);
			Assert.False(sign.activeSelf);

			GameEventManager.Instance.BroadcastEvent("OnOtterSeen");
			// The 1 s delay starts at the event: at 0.9 s channel 5 is silent, and by 1.1 s it
			// plays this clip.
			PlayerLoop.Run(0.9f);
			Assert.False(Channel(5).isPlaying);
			PlayerLoop.Run(0.2f);
			Assert.Same(line, Channel(5).clip);
			Assert.True(Channel(5).isPlaying);

			// It completes half a second after the line ends (3.5 s after the event), once; a second event is ignored.
			GameEventManager.Instance.BroadcastEvent("OnOtterSeen");
			// At 1.1 + 2.3 = 3.4 s the complete event has not fired. At 3.6 s it has fired once
			// and the sign is on, and five more seconds add no second call.
			PlayerLoop.Run(2.3f);
			Assert.Equal(0, completed);
			PlayerLoop.Run(0.2f);
			Assert.Equal(1, completed);
			Assert.True(sign.activeSelf);
			PlayerLoop.Run(5f);
			Assert.Equal(1, completed);
			Assert.False(Channel(5).isPlaying);
			Assert.Empty(PlayerLoop.Exceptions);
		}

		[Fact]
		public void ADisabledVoiceOverIgnoresItsEventUntilEnabled()
		{
			StartGame();
			VoiceOver voiceOver = Prefab("VoiceOver", typeof(VoiceOver)).GetComponent<VoiceOver>();
			Scene.Set(voiceOver, "_voiceOver", SceneMain.Clip("otters", 2f));
			Scene.Set(voiceOver, "_enableOnComplete", new GameObject[0]);
			voiceOver.type = ZoneTrigger.GameEvent;
			voiceOver.gameEvent = "OnOtterSeen";
			voiceOver.gameObject.SetActive(true);
			// Disabled after activation, the voice-over drops the first broadcast. After
			// EnableVoiceOver a new broadcast plays it within half a second, with no delay set
			// here.
			voiceOver.DisableVoiceOver();

			GameEventManager.Instance.BroadcastEvent("OnOtterSeen");
			PlayerLoop.Run(0.5f);
			Assert.False(Channel(5).isPlaying);
			voiceOver.EnableVoiceOver();
			GameEventManager.Instance.BroadcastEvent("OnOtterSeen");
			PlayerLoop.Run(0.5f);
			Assert.True(Channel(5).isPlaying);
			Assert.Empty(PlayerLoop.Exceptions);
		}

		[Fact]
		public void APromptHiddenByLockingOntoItsCreatureShowsAgainTenSecondsAfterTheLockEnds()
		{
			StartGame();
			GameObject otter = Prefab("Otter", typeof(InteractiveObject));
			Transform anchor = Scene.Object("PromptAnchor", otter.transform).transform;
			GameObject go = Prefab("Prompt", typeof(Animator), typeof(CreaturePrompt));
			Scene.Set(go.GetComponent<CreaturePrompt>(), "_creature", anchor);
			otter.SetActive(true);
			go.SetActive(true);
			Animator prompt = go.GetComponent<Animator>();
			PlayerLoop.Run(1.5f);
			Assert.True(prompt.GetBool("Show"));
			// After 1.5 s the prompt shows and has been reparented under the creature's anchor.
			Assert.Same(anchor, go.transform.parent);

			otter.GetComponent<InteractiveObject>().AutoLock();
			PlayerLoop.Run(3f);
			Assert.False(prompt.GetBool("Show"));
			otter.GetComponent<InteractiveObject>().ReleaseAutoLock();
			// AutoLock hides the prompt. After ReleaseAutoLock it stays hidden at 9.8 s and shows
			// again by 10.2 s.
			PlayerLoop.Run(9.8f);
			Assert.False(prompt.GetBool("Show"));
			PlayerLoop.Run(0.4f);
			Assert.True(prompt.GetBool("Show"));
			Assert.Empty(PlayerLoop.Exceptions);
		}

		/// <summary>The chapter's scan range is 8 here: an icon shows within about 4.8 units of the player, or while its
		/// voice-over plays.</summary>
		[Fact]
		public void AnAudioIconShowsNearThePlayerFollowsItsVoiceOverAndRecordsTheFind()
		{
			StartGame();
			GameObject go = Prefab("Icon Otters", typeof(SphereCollider), typeof(InteractiveObject), typeof(Animator), typeof(AudioIcon));
			go.transform.position = new Vector3(0f, 0f, 3f);
			AudioIcon icon = go.GetComponent<AudioIcon>();
			icon.id = 1;
			icon.progressGO = Scene.Object("Progress", go.transform, typeof(MeshRenderer));
			go.SetActive(true);
			Animator animator = go.GetComponent<Animator>();
			WalkTo(0f);
			Assert.True(animator.GetBool("Show"));
			// With the player at z 0 the icon at z 3 is 3 units away and shows. With the player at
			// z -8 it is 11 away, so it hides and its collider and interaction switch off.
			WalkTo(-8f);
			Assert.False(animator.GetBool("Show") || go.GetComponent<Collider>().enabled || go.GetComponent<InteractiveObject>().CanInteract);
			WalkTo(0f);

			// While the icon's vocal plays it stays shown even 11 units away. The find is saved as
			// bit 1 (value 2) of AUDIOICONS, and one tracking event carries the object's name.
			AudioManager.Instance.PlayVocal(SceneMain.Clip("icon story", 2f), icon);
			WalkTo(-8f);
			PlayerLoop.Run(0.5f);
			Assert.True(animator.GetBool("Show") && GameSave.Instance.IsAudioIconFound(1));
			Assert.Equal(1 << 1, PlayerPrefs.GetInt(GameSave.AUDIOICONS));
			Assert.Single(PreloadedTracking.Events, e => e.Action == "Accessed Audio Icon" && e.Label == "Icon Otters");
			Assert.False(animator.GetBool("Collected"));
			// Collected is set only after the 2 s vocal ends: it is false 0.5 s after the walk and
			// true 2 s later.
			PlayerLoop.Run(2f);
			Assert.True(animator.GetBool("Collected"));
			Assert.Empty(PlayerLoop.Exceptions);
		}
	}
}
