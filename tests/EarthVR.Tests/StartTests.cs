/*
 * Drives the splash menu with scripted pointer input. Holding the Begin button for just over a
 * second should start chapter one and remove the splash. Letting go after half a second should
 * leave the splash in place.
 */
using System.Linq;
using EarthVR.Host;
using jalmebex;
using jalmebex.earth;
using UnityEngine;
using Xunit;

namespace EarthVR.Tests
{
	public class StartTests : EngineTest
	{
		/// <summary>
		/// The first PlayMakerFSM on the PlayMaker manager's object. The tests read its
		/// EventsReceived to see whether the chapter was told that Begin was clicked.
		/// </summary>
		static PlayMakerFSM ChapterFsm { get { return PlayMakerManager.Instance.GetComponents<PlayMakerFSM>()[0]; } }

		[Fact]
		public void HoldingBeginForASecondStartsTheGameAndTheSplashFadesAway()
		{
			Program.Start();
			// Resume is pressed and released first, and the beam is only pointed at Begin, so the
			// hold starts with the next press.
			Program.Run("point Resume; press; release; point Begin Button");
			Assert.True(Object.FindObjectOfType<SplashMenu>().IsBeamOver);

			// 1.1 seconds is just past the one-second hold.
			Program.Run("press; wait 1.1");
			Assert.Contains("EVLEDEX Clicked", ChapterFsm.EventsReceived);
			Assert.Contains(PreloadedTracking.Events, e => e.Action == "Click Button" && e.Label == "Begin");
			Program.Run("release; wait 1.1");

			Assert.Null(Object.FindObjectOfType<SplashMenu>());
			Assert.Equal("Chapter1Main", Program.TrackedArea);
			Assert.Empty(PlayerLoop.Exceptions);
		}

		[Fact]
		public void ReleasingBeginEarlyCancelsIt()
		{
			Program.Start();
			// A 0.5 s hold is released, then 2 s pass, to show that nothing fires late and the
			// beam lets go of the button.
			Program.Run("point Resume; press; release; point Begin Button; press; wait 0.5; release; wait 2");

			Assert.DoesNotContain("EVLEDEX Clicked", ChapterFsm.EventsReceived);
			Assert.NotNull(Object.FindObjectOfType<SplashMenu>());
			Assert.Null(PlayerRig.Instance.SelectorBeam.LockedObject);
		}
	}
}
