/*
 * Tests that drive pointing and clicking through short input scripts passed to Program.Run, with
 * commands such as "point", "press", "release", "step", "wait" and "app". Each test then checks
 * three things: the clicked object's beam and click flags, the selector beam's locks, and which
 * events reached the FSM and the game event manager. Shell starts the game on its first call only.
 * Every shell it makes reports its clicks by appending its name to the shared list.
 */
using System.Collections.Generic;
using EarthVR.Host;
using jalmebex;
using jalmebex.earth;
using UnityEngine;
using Xunit;

namespace EarthVR.Tests
{
	public class PointingTests : EngineTest
	{
		/// <summary>
		/// Names in the order their click events were heard; a fresh list for every test, since
		/// xUnit builds a new instance per test.
		/// </summary>
		readonly List<string> _heard = new List<string>();
		PlayMakerFSM _fsm;

		/// <summary>The start with the onboarding page closed, and a clickable shell in front of the player.</summary>
		ClickInteraction Shell(string name = "Shell", float x = -2f)
		{
			// Starting only on the first call lets a test add a second shell to the game already
			// running, with the same FSM.
			if (_fsm == null)
			{
				StartGame();
				_fsm = PlayMakerManager.Instance.GetComponents<PlayMakerFSM>()[0];
			}
			GameObject shell = Scene.Object(name, null, typeof(BoxCollider), typeof(ClickInteraction));
			shell.layer = Layers.Interactive;
			shell.transform.position = new Vector3(x, 0.5f, 4f);
			ClickInteraction click = shell.GetComponent<ClickInteraction>();
			// The FSM is sent "<name> Clicked" while the game event is "<name>Event" with no
			// space; the listener below is keyed on the latter.
			Scene.Set(click, "_fsm", _fsm);
			Scene.Set(click, "_fsmEvent", name + " Clicked");
			Scene.Set(click, "_clickEvent", name + "Event");
			GameEventManager.Instance.RegisterListener(name + "Event", () => _heard.Add(name));
			return click;
		}

		static SelectorBeam Beam { get { return PlayerRig.Instance.SelectorBeam; } }

		[Fact]
		public void ClickingAShellLocksTheCursorAndSendsItsEventsUntilReleased()
		{
			ClickInteraction shell = Shell();
			Program.Run("point Shell");
			Assert.True(shell.IsBeamOver);

			Program.Run("press; step 10");
			Assert.True(shell.IsClickHeld);
			Assert.Same(shell, Beam.CursorLockedObject);
			Assert.Contains("Shell Clicked", _fsm.EventsReceived);
			Assert.Equal(new[] { "Shell" }, _heard);

			Program.Run("release");
			Assert.False(shell.IsClickHeld);
			// While the button is held the lock shows as CursorLockedObject; after release no lock
			// of any kind remains.
			Assert.Null(Beam.LockedObject);
			Assert.Empty(PlayerLoop.Exceptions);
		}

		[Fact]
		public void ASecondClickWithinTwoSecondsIsIgnored()
		{
			Shell();
			// The second press comes about one second after the first, inside the two-second
			// window, so only one event is heard.
			Program.Run("point Shell; press; release; wait 1; press; release");
			Assert.Single(_heard);
			// About 2.1 s after the first press, so this click counts and the list holds two
			// names.
			Program.Run("wait 1.1; press; release");
			Assert.Equal(2, _heard.Count);
		}

		[Fact]
		public void WhileTheMenuShowsOnlyTheMenuLayerIsHit()
		{
			ClickInteraction shell = Shell();
			// Opening the menu stops the shell on the interactive layer being hit; pressing Resume
			// closes it again.
			Program.Run("app; point Shell");
			Assert.False(shell.IsBeamOver);
			Program.Run("point Resume");
			Assert.True(GameObject.Find("Resume").GetComponent<ClickInteraction>().IsBeamOver);
			Program.Run("press; release; point Shell");
			Assert.True(shell.IsBeamOver);
		}

		[Fact]
		public void ACursorLockTakesPrecedenceOverAnAutoLockThatThenHoldsTheBeam()
		{
			ClickInteraction shell = Shell();
			ClickInteraction kelp = Shell("Kelp", 1.5f);
			Program.Run("point Shell; press");
			// The auto-lock is asked for while the shell's cursor lock is held, and two frames
			// later the beam still holds the shell.
			kelp.AutoLock();
			Program.Run("step 2");
			Assert.Same(shell, Beam.LockedObject);

			// Once released, the pending auto-lock takes the beam, so pointing at the shell no
			// longer registers.
			Program.Run("release; point Shell");
			Assert.Same(kelp, Beam.LockedObject);
			Assert.False(shell.IsBeamOver);
		}

		[Fact]
		public void AnAutoLockedObjectDisabledAndEnabledAgainIsNoLongerLocked()
		{
			ClickInteraction kelp = Shell("Kelp", 1.5f);
			Program.Run("step 2");
			kelp.AutoLock();
			Program.Run("step 2");
			Assert.Same(kelp, Beam.LockedObject);
			// A disable and enable cycle is enough to clear the auto-lock.
			kelp.gameObject.SetActive(false);
			kelp.gameObject.SetActive(true);
			Program.Run("step 2");
			Assert.Null(Beam.LockedObject);
			Assert.False(kelp.IsAutoLocked);
		}
	}
}
