/*
 * Starts the game with a chosen number of unlocked chapters written to the save keys. It then
 * checks chapter switching directly and through scripted menu input: what a chapter turns on,
 * which chapters the beam may pick, when a pick reloads the scene, and how a reset clears the save
 * and hides the world. A new ChapterManager instance after a pick is the sign that the scene
 * reloaded.
 */
using System.Linq;
using EarthVR.Host;
using jalmebex;
using jalmebex.earth;
using UnityEngine;
using Xunit;

namespace EarthVR.Tests
{
	public class ChapterTests : EngineTest
	{
		static ChapterManager Chapters { get { return ChapterManager.Instance; } }

		static void Begin(int chaptersUnlocked = 0)
		{
			// The key is written before StartGame so the game reads it on start; zero leaves it
			// unset.
			if (chaptersUnlocked > 0) PlayerPrefs.SetInt(GameSave.CHAPTERS, chaptersUnlocked);
			StartGame();
		}

		static bool Active(int chapter) { return Chapters.chapterSettings[chapter].chapter.activeSelf; }

		[Fact]
		public void SettingAChapterSwitchesItsWorldCameraBeamFsmAndSavesTheUnlock()
		{
			Begin();
			Chapters.SetChapter(2);
			PlayerLoop.Step();

			Assert.Equal(2, Chapters.ChapterNumber);
			Assert.True(Active(2));
			Assert.False(Active(0) || Active(1) || Active(3));
			Assert.Equal(Chapters.chapterSettings[2].farClipPlane, Camera.main.farClipPlane);
			Assert.Equal(Chapters.chapterSettings[2].selectorBeamScanRange, PlayerRig.Instance.SelectorBeam.RayScanRange);
			Assert.Equal((Vector4)Chapters.chapterSettings[2].FallOff, Shader.GetGlobalVector("_FalloffDistance"));
			Assert.Equal(0.002f, PlayerRig.Instance.transform.localScale.x, 6);
			// Exactly one FSM on the PlayMaker manager may be enabled, since Single throws if none
			// or several are.
			Assert.Equal("Chapter 2", PlayMakerManager.Instance.GetComponents<PlayMakerFSM>().Single(f => f.enabled).FsmName);
			// Rereading the saved keys makes the next assert check the stored unlock.
			PlayerPrefs.Reload();
			Assert.Equal(2, PlayerPrefs.GetInt(GameSave.CHAPTERS));
			Assert.Empty(PlayerLoop.Exceptions);
		}

		[Fact]
		public void PickingAnUnlockedChapterInTheMenuReloadsTheSceneIntoIt()
		{
			Begin(3);
			ChapterManager before = Chapters;
			Program.Run("app; point Chapter2; press; release; wait 2.1; step 3");

			Assert.NotSame(before, Chapters);
			Assert.Equal(2, Chapters.ChapterNumber);
			Assert.Equal("Chapter2", Program.TrackedArea);

			Program.Run("point Chapter3; press; release; wait 2.1; step 3");
			Assert.Equal(3, Chapters.ChapterNumber);

			// The chapter being played asks for a confirmation before it reloads; a cancel lets another be picked.
			before = Chapters;
			Program.Run("point Chapter3; press; release; wait 2.1; step 3");
			Assert.Same(before, Chapters);
			Program.Run("point Cancel; press; release; point Chapter2; press; release; wait 2.1; step 3");
			Assert.Equal(2, Chapters.ChapterNumber);
			before = Chapters;
			// Here Confirm follows the pick. The NotSame below shows the reload then happens even
			// though the chapter number stays 2.
			Program.Run("point Chapter2; press; release; point Confirm; press; release; wait 2.1; step 3");
			Assert.NotSame(before, Chapters);
			Assert.Equal(2, Chapters.ChapterNumber);
			Assert.Empty(PlayerLoop.Exceptions);
		}

		[Fact]
		public void ALockedChapterCannotBePicked()
		{
			Begin(1);
			Program.Run("app; point Chapter3; press; release; wait 2.1; step 3");
			// With one chapter unlocked, chapter 3's button never reports the beam over it. The
			// press therefore does nothing and chapter 0 stays.
			Assert.False(GameObject.Find("Chapter3").GetComponent<ClickInteraction>().IsBeamOver);
			Assert.Equal(0, Chapters.ChapterNumber);
		}

		[Fact]
		public void CancellingAResetKeepsTheSaveAndConfirmingItClearsIt()
		{
			Begin(3);
			GameSave.Instance.FoundDiscovery(1);
			int progress = GameSave.Instance.GetProgress();
			Program.Run("app; point Btn-About; press; release; point Btn-Reset; press; release; point Btn-ResetCancel; press; release");
			Assert.Equal(progress, GameSave.Instance.GetProgress());

			Program.Run("point Btn-Reset; press; release; point Btn-ResetYes; press; release");
			Assert.Equal(0, GameSave.Instance.GetProgress());
			PlayerPrefs.Reload();
			// Confirming clears the chapter unlock in the stored keys as well as the progress
			// count.
			Assert.Equal(0, PlayerPrefs.GetInt(GameSave.CHAPTERS));
		}

		[Fact]
		public void AResetReloadsChapterZeroWithTheWorldHiddenBehindTheMenuUntilItCloses()
		{
			Begin(3);
			Program.Run("app; point Btn-About; press; release; point Btn-Reset; press; release; point Btn-ResetYes; press; release; wait 2.1; step 3");
			Assert.Equal(0, Chapters.ChapterNumber);
			Assert.True(GameMenu.isShowing);
			// A culling mask of 0 renders no layer while the menu covers the world; -1 sets every
			// bit, so all layers draw again after Resume.
			Assert.Equal(0, Camera.main.cullingMask);

			Program.Run("point Resume; press; release");
			Assert.Equal(-1, Camera.main.cullingMask);
			Assert.Empty(PlayerLoop.Exceptions);
		}
	}
}
