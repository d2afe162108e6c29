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
		static void Run(string commands)
		{
			foreach (string line in commands.Split(';')) Program.Command(line.Trim().Split(' '));
		}

		static PlayMakerFSM ChapterFsm { get { return PlayMakerManager.Instance.GetComponents<PlayMakerFSM>()[0]; } }

		[Fact]
		public void HoldingBeginForASecondStartsTheGameAndTheSplashFadesAway()
		{
			Program.Start();
			Run("point Resume; press; release; point Begin Button");
			Assert.True(Object.FindObjectOfType<SplashMenu>().IsBeamOver);

			Run("press; wait 1.1");
			Assert.Contains("EVLEDEX Clicked", ChapterFsm.EventsReceived);
			Assert.Contains(PreloadedTracking.Events, e => e.Action == "Click Button" && e.Label == "Begin");
			Run("release; wait 1.1");

			Assert.Null(Object.FindObjectOfType<SplashMenu>());
			Assert.Equal("Chapter1Main", Program.TrackedArea);
			Assert.Empty(PlayerLoop.Exceptions);
		}

		[Fact]
		public void ReleasingBeginEarlyCancelsIt()
		{
			Program.Start();
			Run("point Resume; press; release; point Begin Button; press; wait 0.5; release; wait 2");

			Assert.DoesNotContain("EVLEDEX Clicked", ChapterFsm.EventsReceived);
			Assert.NotNull(Object.FindObjectOfType<SplashMenu>());
			Assert.Null(PlayerRig.Instance.SelectorBeam.LockedObject);
		}
	}
}
