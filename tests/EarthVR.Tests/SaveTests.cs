/*
 * Tests for what GameSave keeps across restarts, for language switching, for subtitle timing and
 * for the progress percentage. Settings change only through broadcast game events such as
 * "VoiceOver", "Subtitles" and "SetFrench", as they would from the menu. Restart imitates a new
 * process, so a test can check that values were written to the prefs file and read back. Label
 * adds a text selector to the running game. Subtitles links the two test clips to subtitle ids,
 * and VoiceOverLabel opens the about page to read the voice-over setting as displayed.
 */
using System.Globalization;
using EarthVR.Host;
using jalmebex;
using jalmebex.earth;
using TMPro;
using UnityEngine;
using Xunit;

namespace EarthVR.Tests
{
	public class SaveTests : EngineTest
	{
		static GameSave Save { get { return GameSave.Instance; } }

		/// <summary>The voice-over setting's label on the about page, opened from the menu.</summary>
		static TMP_Text VoiceOverLabel()
		{
			// "app" is run only while the menu is hidden, so a second call reuses the menu already
			// open.
			if (!GameMenu.isShowing) Program.Run("app");
			GameEventManager.Instance.BroadcastEvent("OpenCredits");
			// One step lets the credits page build its labels before the lookup by name.
			PlayerLoop.Step();
			return GameObject.Find("VoiceOver").GetComponent<TMP_Text>();
		}

		/// <summary>Quits and starts again as a new process: objects, statics and keys in memory gone, the file kept.</summary>
		static void Restart()
		{
			// Quitting comes before the reset so anything done on quit still runs with the objects
			// alive. Prefs are reloaded afterwards so the next start sees only what reached the
			// file.
			PlayerLoop.ApplicationQuit();
			PlayerLoop.Reset();
			ResetGameStatics();
			PlayerPrefs.Reload();
			StartGame();
		}

		[Fact]
		public void ProgressAndSettingsSavedInOneRunAreReadBackByTheNext()
		{
			StartGame();
			ChapterManager.Instance.SetChapter(3);
			Save.FoundDiscovery(2);
			Save.FoundAudioIcon(1);
			// These events turn voice-over off, switch subtitles so subtitleOff becomes 1, and
			// select German, which is language 3.
			foreach (string e in new[] { "VoiceOver", "Subtitles", "SetGerman" }) GameEventManager.Instance.BroadcastEvent(e);
			PlayerLoop.Step();

			Restart();
			Assert.Equal(3, ChapterManager.Instance.MaxChapterUnlock);
			Assert.True(Save.IsDiscoveryFound(2) && Save.IsAudioIconFound(1));
			Assert.False(Save.IsDiscoveryFound(0) || Save.IsAudioIconFound(0));
			Assert.True(Save.voiceOverOff);
			Assert.Equal(1, Save.subtitleOff);
			Assert.Equal(3, LanguageManager.language);
			// Chapter 3 is worth 30, the one discovery 5 and the one audio icon 2, making 37.
			Assert.Equal(30 + 5 + 2, Save.GetProgress());
			Assert.Equal("[de] On", VoiceOverLabel().text);
			Assert.Empty(PlayerLoop.Exceptions);
		}

		/// <summary>A text shown by a selector of that kind, added to the running game.</summary>
		static T Label<T>(int stringId) where T : LanguageSelector
		{
			// The name carries the type and id so several labels can coexist; the step below runs
			// the selector so its text is filled in.
			GameObject go = Scene.Object(typeof(T).Name + stringId, null, typeof(TextMeshPro), typeof(T));
			T selector = go.GetComponent<T>();
			selector.text = go.GetComponent<TMP_Text>();
			selector.stringId = stringId;
			PlayerLoop.Step();
			return selector;
		}

		static readonly AudioClip Line = SceneMain.Clip("vo_test", 4f), Song = SceneMain.Clip("whale", 2f);

		/// <summary>Links the voice clip to subtitle 0 and the whale's clip to subtitle 1, and turns subtitles on.</summary>
		static TMP_Text Subtitles()
		{
			SubtitleManager subtitles = SubtitleManager.Instance;
			// Sets the private link table by reflection, so each clip's stringID picks the
			// subtitle text that the clip shows.
			Scene.Set(subtitles, "clipSubLinks", new[] { new ClipSubLink { clip = Line, stringID = 0 }, new ClipSubLink { clip = Song, stringID = 1 } });
			subtitles.whaleAudioClips = new[] { Song };
			// A value of 2 is toggled by one "Subtitles" event, leaving 1, the value the other
			// tests treat as subtitles shown.
			if (Save.subtitleOff == 2) GameEventManager.Instance.BroadcastEvent("Subtitles");
			return subtitles.GetComponent<TMP_Text>();
		}

		[Fact]
		public void SwitchingLanguageRelabelsTheMenuAndThePlayingSubtitleAndIsSaved()
		{
			StartGame();
			TMP_Text subtitle = Subtitles();
			AudioManager.Instance.PlayVocal(Line);
			TMP_Text label = VoiceOverLabel();
			Assert.Equal("Off", label.text);

			// The relabel happens within the broadcast, with no step. The font checked is
			// Fonts[4], French being language 4 in the locale table below.
			GameEventManager.Instance.BroadcastEvent("SetFrench");
			Assert.Equal("[fr] Off", label.text);
			Assert.Same(LanguageManager.Instance.Fonts[4].StandardBOK, label.font);
			// The subtitle already playing is re-fetched in the new language, and each language
			// splits it into its own chunks.
			Assert.Equal("[fr] This is a \ntest line of voice over, ", subtitle.text);
			GameEventManager.Instance.BroadcastEvent("SetJapanese");
			Assert.Equal("[ja]\nThis", subtitle.text);
			// Reloading from the file proves the language was written out and not only held in
			// memory.
			PlayerPrefs.Reload();
			// The stored value is the language index plus one. Japanese, language 1, is stored as
			// 2; the locale test below stores 9 and gets Italian, language 8.
			Assert.Equal(2, PlayerPrefs.GetInt(GameSave.LANGUAGE));
			Assert.Empty(PlayerLoop.Exceptions);
		}

		[Fact]
		public void AVoiceClipsSubtitleShowsInTimedChunksThenHides()
		{
			StartGame();
			TMP_Text subtitle = Subtitles();
			AudioManager.Instance.PlayVocal(Line);
			PlayerLoop.Step();
			Assert.True(subtitle.enabled);
			// At 2.5 s the first chunk shows. At 3.0 s the second does. At 5.5 s the 4 s clip is
			// over and the text is cleared.
			PlayerLoop.Run(2.5f);
			Assert.Equal("This is a test \nline of voice over, long ", subtitle.text);
			PlayerLoop.Run(0.5f);
			Assert.Equal("enough to show in two \nchunks. ", subtitle.text);
			PlayerLoop.Run(2.5f);
			Assert.False(subtitle.enabled);
			Assert.Equal("", subtitle.text);

			// The whale's subtitle is started by its event rather than by PlayVocal, using the
			// clip listed in whaleAudioClips.
			GameEventManager.Instance.BroadcastEvent("WhaleSubtitle");
			PlayerLoop.Step();
			Assert.True(subtitle.enabled);
			Assert.Equal("The whale sings. ", subtitle.text);
			Assert.Empty(PlayerLoop.Exceptions);
		}

		[Fact]
		public void ASubtitleHidesWhilePausedSwitchedOffOrMutedAndComesBack()
		{
			StartGame();
			TMP_Text subtitle = Subtitles();
			AudioManager.Instance.PlayVocal(Line);
			// The game runs a second, then opens the menu and waits 5 s. That is longer than the 4
			// s clip, yet the first chunk comes back after closing, so paused time did not advance
			// it.
			Program.Run("step 60; app; wait 5");
			Assert.False(subtitle.enabled);
			GameEventManager.Instance.BroadcastEvent("CloseMenu");
			PlayerLoop.Step();
			Assert.True(subtitle.enabled);
			Assert.StartsWith("This is a test", subtitle.text);

			// Each event toggles its setting, so the pairs hide and then show the subtitle twice.
			foreach (var (e, shown) in new[] { ("Subtitles", false), ("Subtitles", true), ("VoiceOver", false), ("VoiceOver", true) })
			{
				GameEventManager.Instance.BroadcastEvent(e);
				PlayerLoop.Step();
				Assert.Equal(shown, subtitle.enabled);
			}
			Assert.Empty(PlayerLoop.Exceptions);
		}

		[Fact]
		public void ProgressSumsChaptersDiscoveriesAndIconsAndLatchesAtAHundredUntilReset()
		{
			StartGame();
			CompletetionText completion = Label<CompletetionText>(6);
			Assert.Equal("0% complete", completion.text.text);

			Save.SetMaxChapter(3);
			Assert.True(Save.FoundDiscovery(0) && Save.FoundDiscovery(2) && Save.FoundAudioIcon(3));
			// A repeat find (discovery 2) and indexes past the end (discovery 6, icon 4) all
			// return false.
			Assert.False(Save.FoundDiscovery(2) || Save.FoundDiscovery(6) || Save.FoundAudioIcon(4));
			PlayerLoop.Step();
			// The asserted 42 is chapter 3's 30, plus two discoveries at 5 each, plus one icon at
			// 2.
			Assert.Equal("42% complete", completion.text.text);
			// The keys hold bit masks: discoveries 0 and 2 give 1 + 4 = 5, and icon 3 gives 8.
			Assert.Equal(5, PlayerPrefs.GetInt(GameSave.DISCOVERIES));
			Assert.Equal(8, PlayerPrefs.GetInt(GameSave.AUDIOICONS));

			Save.SetMaxChapter(7);
			Assert.Equal(60 + 10 + 2, Save.GetProgress());
			for (int i = 0; i < 6; i++) Save.FoundDiscovery(i);
			for (int i = 0; i < 4; i++) Save.FoundAudioIcon(i);
			Assert.Equal(100, Save.GetProgress());
			// Lowering the max chapter after reaching 100 does not lower the progress.
			Save.SetMaxChapter(2);
			Assert.Equal(100, Save.GetProgress());

			foreach (string e in new[] { "VoiceOver", "Subtitles", "SetKorean" }) GameEventManager.Instance.BroadcastEvent(e);
			Save.ResetData();
			PlayerLoop.Step();
			Assert.Equal("[ko] 0% complete", completion.text.text);
			Assert.Equal(0, ChapterManager.Instance.MaxChapterUnlock);
			// ResetData clears progress but keeps the settings: voice-over off, subtitles shown,
			// and Korean, language 2, stored as 3.
			Assert.Equal((true, 1, 3), (Save.voiceOverOff, Save.subtitleOff, Save.languageID));
			Assert.Empty(PlayerLoop.Exceptions);
		}

		[Fact]
		public void TheFirstRunTakesItsLanguageAndSubtitlesFromTheDeviceLocaleUnlessOneIsSaved()
		{
			CultureInfo culture = CultureInfo.CurrentCulture;
			try
			{
				// Each row pairs a locale with the expected language index and subtitle setting.
				// English locales and unlisted ones (de-DK, pt-BR and the invariant "") give
				// language 0 with subtitles at 2; every other listed locale gives 1.
				var table = new (string locale, int language, int subtitleOff)[] { ("en-GB", 0, 2), ("ja-JP", 1, 1), ("ko-KR", 2, 1),
					("de-CH", 3, 1), ("fr-BE", 4, 1), ("es-ES", 5, 1), ("en-US", 6, 2), ("fr-CA", 7, 1), ("it-IT", 8, 1), ("es-MX", 9, 1),
					("de-DK", 0, 2), ("pt-BR", 0, 2), ("", 0, 2) };
				foreach (var (locale, language, subtitleOff) in table)
				{
					// The culture is set before Restart so the fresh start reads it; the finally
					// block restores it so later tests do not inherit it.
					CultureInfo.CurrentCulture = new CultureInfo(locale);
					Restart();
					Assert.Equal((locale, language, subtitleOff), (locale, LanguageManager.language, Save.subtitleOff));
				}
				// A saved language beats the locale. The last culture in the loop, "", would
				// otherwise give language 0.
				PlayerPrefs.SetInt(GameSave.LANGUAGE, 9);
				Restart();
				Assert.Equal(8, LanguageManager.language);
				Assert.Equal("[it] Off", VoiceOverLabel().text);
			}
			finally
			{
				CultureInfo.CurrentCulture = culture;
			}
		}

		[Fact]
		public void AMissingStringIdShowsNothingAndAnIdPastTheTableFailsInItsSelectorOnly()
		{
			StartGame();
			// Id -1 gives empty text without raising, since only one exception is counted below.
			Assert.Equal("", Label<LanguageSelector>(-1).text.text);
			Assert.Equal("", LanguageManager.EditorText(ContentType.Credit, -1));

			// TotalText(UI) is one past the last valid id. The exception stays inside this
			// selector's frame, its text stays empty, and the game runs on.
			LanguageSelector pastTheEnd = Label<LanguageSelector>(LanguageManager.TotalText(ContentType.UI));
			Assert.IsType<System.IndexOutOfRangeException>(Assert.Single(PlayerLoop.Exceptions));
			Assert.Equal("", pastTheEnd.text.text);
			// Cleared so the final check covers only the subtitle part.
			PlayerLoop.Exceptions.Clear();

			TMP_Text subtitle = Subtitles();
			AudioManager.Instance.PlayVocal(Line);
			PlayerLoop.Run(4.5f);
			// At 4.5 s the second chunk shows. A clip with no link leaves that text in place and
			// raises nothing.
			AudioManager.Instance.PlayVocal(SceneMain.Clip("unlinked", 1f));
			PlayerLoop.Step();
			Assert.Equal("enough to show in two \nchunks. ", subtitle.text);
			Assert.Empty(PlayerLoop.Exceptions);
		}
	}
}
