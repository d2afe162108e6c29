/*
 * Checks the per-area events that PreloadedTracking records. Entering an area reports the previous
 * area's play time, pause time, distance and frame rate, and underwater dips are counted. Value
 * reads the latest value reported for an action and label. Walk moves the rig a fixed step before
 * each simulated frame, so tracking sees motion frame by frame.
 */
using System.Linq;
using EarthVR.Host;
using jalmebex;
using jalmebex.earth;
using UnityEngine;
using Xunit;

namespace EarthVR.Tests
{
	public class TrackingTests : EngineTest
	{
		static int? Value(string action, string label)
		{
			// LastOrDefault picks the most recent matching event. With no match it gives null, and
			// the ?. then makes the whole result null.
			return PreloadedTracking.Events.LastOrDefault(e => e.Action == action && e.Label == label)?.Value;
		}

		/// <summary>
		/// The rig moves before each PlayerLoop.Step, so every frame sees a new position.
		/// </summary>
		static void Walk(Vector3 step, int frames)
		{
			for (int i = 0; i < frames; i++)
			{
				PlayerRig.Instance.transform.position += step;
				PlayerLoop.Step();
			}
		}

		[Fact]
		public void EnteringTheNextAreaReportsTheTimeAndDistanceOfTheLastOne()
		{
			StartGame();
			Assert.Equal("Chapter1Start", Program.TrackedArea);
			Assert.NotNull(Value("Area Play Time Milliseconds", "SplashScreen"));
			// 120 frames of 0.01 m give 1.2 m, which is the 120 centimetres asserted below.
			Walk(new Vector3(0f, 0f, 0.01f), 120);
			// If this single 3 m jump were counted as travel, the distance would read 420 instead
			// of 120.
			Walk(new Vector3(0f, 0f, -3f), 1); // a teleport, not travel
			Program.Run("point Begin Button; press; wait 1.1");

			Assert.Equal("Chapter1Main", Program.TrackedArea);
			int played = Value("Area Play Time Milliseconds", "Chapter1Start").Value;
			Assert.InRange(played, 3000, 3400);
			Assert.Equal(120, Value("Area Distance Travelled Centimetres", "Chapter1Start"));
			Assert.Equal(60, Value("Area Average Frame Rate", "Chapter1Start"));
			Assert.Empty(PlayerLoop.Exceptions);
		}

		[Fact]
		public void TimeInTheMenuIsCountedAsPauseNotPlay()
		{
			StartGame();
			// The script plays 1 s, opens the app menu for 2 s, resumes, then plays 1 s more. That
			// gives about 2 s of play and 2 s of pause, and the 2000 to 2400 ranges allow for
			// frame steps.
			Program.Run("wait 1; app; wait 2; point Resume; press; release; wait 1");
			// Entering Chapter2 directly is what makes Chapter1Start report its totals.
			Tracking.TrackEnterArea(Tracking.Area.Chapter2);

			Assert.InRange(Value("Area Pause Time Milliseconds", "Chapter1Start").Value, 2000, 2400);
			Assert.InRange(Value("Area Play Time Milliseconds", "Chapter1Start").Value, 2000, 2400);
		}

		[Fact]
		public void DipsUnderTheWaterCountOnceEachTwoSeconds()
		{
			StartGame();
			Transform head = PlayerRig.Instance.CameraTransform.parent;
			// The rig stands at y 0.1. The loop below lowers the head by 0.3 m from there, to dip
			// it and lift it back.
			PlayerRig.Instance.transform.position = new Vector3(0f, 0.1f, 0f);
			PlayerLoop.Step(2);
			// Each dip lasts 0.5 s, then the head resurfaces for 0.5, 1 and 0.5 s. Dips start at
			// about 0, 1.0 and 2.5 s. The second falls within two seconds of the first and is not
			// counted, while the third is, so two are expected.
			foreach (float surfaceFor in new[] { 0.5f, 1f, 0.5f })
			{
				head.localPosition = new Vector3(0f, -0.3f, 0f);
				PlayerLoop.Run(0.5f);
				head.localPosition = Vector3.zero;
				PlayerLoop.Run(surfaceFor);
			}
			Assert.Equal(2, PreloadedTracking.Events.Count(e => e.Action == "Dipped Underwater"));
		}
	}
}
