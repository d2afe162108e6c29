/*
 * Runs a fresh app, built by NewRun, through two checks. The first is progress set by
 * GameComplete, which lasts into the next run until ResetData clears it. The second is an FSM
 * PlayAudio action playing a zoom clip both on a pooled source under a given transform and on the
 * app's own audio source. NewRun reloads PlayerPrefs, registers the mixer and steps one frame once
 * the scene is loaded.
 */
using System;
using EarthVR.Host;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using jalmebex;
using jalmebex.earth;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;

namespace EarthVR.Tests
{
	public class MendedCallTests : EngineTest
	{
		/// <summary>A new run: the app object with its save (on a bare chapter manager) and audio manager, and what else is given.</summary>
		static GameObject NewRun(Action more = null)
		{
			// Reloading PlayerPrefs at the start of each run is what lets the second run read what
			// the first one stored.
			PlayerPrefs.Reload();
			var mixer = new AudioMixer("Global", "Master", "Resonance");
			Resources.Register("Global", mixer);
			GameObject app = null;
			Scene.Load("Main", () =>
			{
				app = Scene.Object("App", null, typeof(GameEventManager), typeof(ChapterManager), typeof(GameSave), typeof(AudioManager));
				for (int i = 0; i < 6; i++) app.AddComponent<AudioSource>().outputAudioMixerGroup = mixer.FindMatchingGroups("Master")[0];
				var chapters = app.GetComponent<ChapterManager>();
				// The disabled chapter manager still gets a Bubbles object: the app itself.
				chapters.Bubbles = app;
				chapters.enabled = false;
				more?.Invoke();
			});
			PlayerLoop.Step();
			return app;
		}

		[Fact]
		public void ACompletedGameShowsFullProgressNowAndInTheNextRun()
		{
			try
			{
				NewRun();
				Assert.Equal(0, GameSave.Instance.GetProgress());
				GameEventManager.Instance.BroadcastEvent("GameComplete");
				Assert.Equal(100, GameSave.Instance.GetProgress());

				NewRun();
				Assert.Equal(100, GameSave.Instance.GetProgress());
				GameSave.Instance.ResetData();
				Assert.Equal(0, GameSave.Instance.GetProgress());
				Assert.Empty(PlayerLoop.Exceptions);
			}
			finally { LanguageManager.language = 0; }
		}

		[Fact]
		public void TheFsmsZoomSoundPlaysWithItsSpatialBlendInBothForms()
		{
			try
			{
				// A one-second mono clip (44100 samples at 44100 Hz), so by 1.1 s both plays have
				// finished.
				AudioClip clip = AudioClip.Create("Zoom", 44100, 1, 44100, false);
				GameObject krill = null;
				GameObject app = NewRun(() =>
				{
					krill = Scene.Object("KrillBall");
					Scene.Object("Chapter", null, typeof(PlayMakerFSM)).GetComponent<PlayMakerFSM>().AddState("Zoom",
						new PlayAudio { transform = krill.transform, ZoomOrKrillBallAudio = true, audio = clip, volume = 1f },
						new PlayAudio { transform = new FsmObject(), ZoomOrKrillBallAudio = true, audio = clip, volume = 1f });
				});

				ResonanceAudioSource pooled = krill.GetComponentInChildren<ResonanceAudioSource>();
				// The action with an empty transform plays on the app's fifth source, index 4.
				AudioSource sfx = app.GetComponents<AudioSource>()[4];
				Assert.True(pooled.audioSource.isPlaying);
				Assert.Equal(0.01f, pooled.audioSource.spatialBlend);
				Assert.True(sfx.isPlaying);
				Assert.Equal(0.01f, sfx.spatialBlend);
				PlayerLoop.Run(1.1f);
				Assert.False(pooled.audioSource.enabled);
				Assert.False(sfx.isPlaying);
				Assert.Empty(PlayerLoop.Exceptions);
			}
			finally { LanguageManager.language = 0; }
		}
	}
}
