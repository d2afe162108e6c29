/*
 * Builds Chapter2 scenes by hand and tests the squid behaviours in them: the krill-ball attack and
 * dispersal, attackers keeping out of the ball, the ball's spawn-in, waypoint look-ahead, attack
 * order with a greeter, and swimmers looping past the camera. Common supplies the managers, the
 * player rig and a disabled selector beam. Squid assembles one squid with its control components.
 * KrillScene places the ball, four hunters, the hero, their group controller and an FSM that turns
 * events into game events, all under a fixed random seed. RunUntil steps frames while standing in
 * for the squid animator's transitions. In reads each squid's private state machine, so tests
 * assert on AI states directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EarthVR.Host;
using HutongGames.PlayMaker.Actions;
using jalmebex;
using jalmebex.earth;
using jalmebex.fsm;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using Xunit;

namespace EarthVR.Tests
{
	public class SquidTests : EngineTest
	{
		AISquid[] _squids;
		AISquid _hero;
		InstanceBall _ball;
		PlayMakerFSM _fsm;

		/// <summary>
		/// Returns the object so placement can be chained inside expressions.
		/// </summary>
		static GameObject At(GameObject go, Vector3 pos) { go.transform.position = pos; return go; }

		static bool In(AISquid squid, string state)
		{
			// States are compared by reference: the machine's current state against the private
			// field named "_aiState" plus the given name.
			return ((StateMachine)Get(squid, "_aiStateMachine")).State == Get(squid, "_aiState" + state);
		}

		/// <summary>The chapter's FSM: each event enters a state that broadcasts it as a game event.</summary>
		static PlayMakerFSM Fsm(params string[] events)
		{
			var fsm = Scene.Object("Chapter2", null, typeof(PlayMakerFSM)).GetComponent<PlayMakerFSM>();
			// Added first so the FSM idles here until an event's global transition leaves it.
			fsm.AddState("Wait");
			foreach (var e in events)
			{
				fsm.AddState(e, new GameEventAction { gameEvent = e });
				// A global transition named after the event lets SendEvent enter that event's
				// state from anywhere.
				fsm.AddGlobalTransition(e, e);
			}
			return fsm;
		}

		/// <summary>Game events, path manager, the audio manager's pool (its Update is the music's and the voice's),
		/// and the player rig with its camera, arm and selector beam (switched off: its LateUpdate is the lasso's).</summary>
		static void Common()
		{
			Layers.Name();
			Scene.Object("Events", null, typeof(GameEventManager), typeof(PathManager));
			var mixer = new AudioMixer("Global", "Resonance");
			Resources.Register("Global", mixer);
			// Six AudioSources and the manager, with every source routed to the mixer's
			// "Resonance" group.
			var audio = Scene.Object("Audio", null, Enumerable.Repeat(typeof(AudioSource), 6).Append(typeof(AudioManager)).ToArray());
			foreach (var s in audio.GetComponents<AudioSource>()) s.outputAudioMixerGroup = mixer.FindMatchingGroups("Resonance")[0];
			audio.GetComponent<AudioManager>().enabled = false;
			// The rig stands at y = -5, the height of the krill ball root and of most squids.
			var rig = At(Scene.Object("PlayerRig", null, typeof(Rigidbody), typeof(PlayerRig)), new Vector3(0f, -5f, 0f));
			var cam = Scene.Object("Camera", rig.transform, typeof(Camera));
			cam.tag = "MainCamera";
			var arm = Scene.Object("Arm", rig.transform, typeof(ControllerDevice));
			Scene.Set(arm.GetComponent<ControllerDevice>(), "_laserObject", Scene.Object("Laser", arm.transform, typeof(LineRenderer)));
			Scene.Set(arm.GetComponent<ControllerDevice>(), "_selectorBeamAttachTransform", arm.transform);
			var prefabs = Scene.Object("Prefabs");
			// An inactive parent keeps the cursor and dot templates out of the running scene.
			prefabs.SetActive(false);
			var cursor = Scene.Object("Cursor", prefabs.transform, typeof(Animator));
			Scene.Object("UI-Ring", Scene.Object("Canvas", cursor.transform).transform, typeof(Image));
			var beam = Scene.Object("Beam", null, typeof(SelectorBeam)).GetComponent<SelectorBeam>();
			beam.enabled = false;
			Scene.Set(beam, "_dotPrefab", Scene.Object("Dot", prefabs.transform, typeof(MeshRenderer)));
			Scene.Set(beam, "_cursorPrefab", cursor);
			var pr = rig.GetComponent<PlayerRig>();
			Scene.Set(pr, "_camera", cam);
			Scene.Set(pr, "_selectorBeam", beam);
			Scene.Set(pr, "_armDaydream", arm);
			// The rig's remaining references each get a bare child object so none is left empty.
			foreach (var f in new[] { "_subtitles", "_armOculus", "_armVirtualDaydream" }) Scene.Set(pr, f, Scene.Object(f, rig.transform));
		}

		static WaypointPath Path(params Vector3[] points)
		{
			// Each point becomes a new waypoint object, and Scene.Set hands the path back so it
			// can be returned directly.
			return Scene.Set(new WaypointPath(), "_points", points.Select(p => At(Scene.Object("Waypoint"), p).transform).ToArray());
		}

		static AISquid Squid(string name, Vector3 pos, AISquid.BehaviourType type, Transform parent = null)
		{
			var types = new List<Type> { typeof(Animator), typeof(SquidMovementControl), typeof(SquidAnimControl), typeof(SquidAudioControl), typeof(AISquid) };
			// Only the hero carries the lasso interaction that the attack test waits on.
			if (type == AISquid.BehaviourType.Hero) types.Add(typeof(SquidLassoInteraction));
			var go = At(Scene.Object(name, parent, types.ToArray()), pos);
			// The mesh child's material is the one whose "_Strength" the attack test reads.
			Scene.Object("Mesh", go.transform, typeof(SkinnedMeshRenderer)).GetComponent<SkinnedMeshRenderer>().sharedMaterial = new Material((Shader)null);
			// A one-second mono clip named "Greet"; the order test finds it on the greeter's audio
			// sources.
			Scene.Set(go.GetComponent<SquidAudioControl>(), "_greetSFX", AudioClip.Create("Greet", 44100, 1, 44100, false));
			// Makes "AttackGreet" 4 s long, which RunUntil's halfway sound event depends on.
			go.GetComponent<Animator>().SetStateLength("AttackGreet", 4f);
			var squid = go.GetComponent<AISquid>();
			Scene.Set(squid, "_path", Path()); // the serializer gives a [Serializable] field an empty instance
			return Scene.Set(squid, "_behaviourType", type);
		}

		/// <summary>The krill ball, four hunters around it, the hero above and its intro path, their group controller
		/// and the chapter's FSM.</summary>
		void KrillScene(int pieces)
		{
			// A fixed seed makes the squids' random choices repeat from run to run.
			UnityEngine.Random.InitState(15);
			Scene.Load("Chapter2", () =>
			{
				Common();
				var root = At(Scene.Object("KrillBallRoot"), new Vector3(0f, -5f, 10f));
				_ball = Scene.Object("KrillBall", root.transform, typeof(MeshFilter), typeof(InstanceBall)).GetComponent<InstanceBall>();
				Scene.Set(_ball, "_material", new Material((Shader)null));
				Scene.Set(_ball, "AnimCurve", new AnimationCurve(new Keyframe(0f, 0.5f), new Keyframe(1f, 1f)));
				Scene.Set(_ball, "_numInstances", pieces);
				Scene.Set(_ball, "_ballMoveSpeed", 0.2f);
				var group = Scene.Object("Squids", null, typeof(SquidAttackerGroupController));
				_squids = new[] { new Vector3(-5f, -5f, 8f), new Vector3(5f, -5f, 9f), new Vector3(-4f, -4f, 14f), new Vector3(4f, -6f, 15f) }
					.Select((p, i) => Scene.Set(Squid("Squid" + i, p, AISquid.BehaviourType.KrillHunter, group.transform), "_wanderSpeedFast", 2f)).ToArray();
				// LookRotation of (squid minus root) points from the ball toward the squid, so
				// each hunter faces away from the ball.
				foreach (var s in _squids) s.transform.rotation = Quaternion.LookRotation(s.transform.position - root.transform.position);
				_hero = Squid("Hero", new Vector3(0f, -3f, 14f), AISquid.BehaviourType.Hero);
				var c = group.GetComponent<SquidAttackerGroupController>();
				Scene.Set(c, "_squids", _squids);
				Scene.Set(c, "_heroSquid", _hero);
				Scene.Set(c, "_krillBall", _ball);
				// The intro path ends at (1, -4.5, 10.5), where the attack test expects the hero
				// to wait for the lasso.
				Scene.Set(c, "_squidIntroPath", Path(new Vector3(1f, -4f, 12f), new Vector3(1f, -4.5f, 10.5f)));
				Scene.Set(c, "_eventStartAttackSequence", "OnSquidAttack");
				_fsm = Fsm("OnSquidAttack", "OnActivateSquidGroup", "OnDisperseSquid");
			});
		}

		/// <summary>Steps until the condition holds (at most the given time), doing the squid animator controller's
		/// part: the attack trigger plays "Attack", which goes on to "AttackGreet" (a 4 s clip whose animation event
		/// calls AnimEventSFX("Greet") halfway) when the greet flag is set, held until the flag is cleared, then
		/// back to "Swim".</summary>
		static bool RunUntil(Func<bool> done, float seconds, Action each = null)
		{
			// Sixty steps per simulated second, so 20 s allows at most 1200 steps; the loop stops
			// early once the condition holds.
			for (int i = 0; i < Mathf.RoundToInt(seconds * 60f) && !done(); i++)
			{
				PlayerLoop.Step();
				foreach (var s in UnityEngine.Object.FindObjectsOfType<AISquid>())
				{
					var a = s.GetComponent<Animator>();
					var st = a.GetCurrentAnimatorStateInfo(0);
					bool greet = a.GetBool("AttackGreet");
					// A set trigger restarts "Attack"; when "Attack" finishes it goes on to
					// "AttackGreet" if the greet flag is set, and to "Swim" if not.
					if (a.GetBool("TriggerAttack")) { a.ResetTrigger("TriggerAttack"); a.Play("Attack", 0, 0f); }
					else if (st.IsName("Attack") && st.normalizedTime >= 1f) a.Play(greet ? "AttackGreet" : "Swim", 0, 0f);
					else if (st.IsName("AttackGreet") && !greet) a.Play("Swim", 0, 0f);
					else if (st.IsName("AttackGreet") && st.normalizedTime >= 0.5f && st.normalizedTime < 0.5f + 1f / 240f) s.SendMessage("AnimEventSFX", "Greet");
				}
				each?.Invoke();
			}
			// Checked again so a condition met on the last step still counts.
			return done();
		}

		[Fact]
		public void KrillAttackRunsFromItsStartEventToTheBallExplodingAndTheSquidDispersing()
		{
			KrillScene(1000);
			// One second lets the ball and squids start up before the attack event.
			PlayerLoop.Run(1f);
			_fsm.SendEvent("OnSquidAttack");
			// Only the first hunter attacks; the others stay idle, and the ball moves its pieces
			// away from the attacker.
			Assert.True(In(_squids[0], "AttackKrill") && _squids.Skip(1).All(s => In(s, "Idle")));
			Assert.Equal(_squids[0].transform, _ball.AvoidObject);
			Assert.True(RunUntil(() => In(_squids[0], "OrbitKrill"), 20f));
			Assert.Null(_ball.AvoidObject);

			_fsm.SendEvent("OnActivateSquidGroup");
			Assert.True(_squids.Skip(1).All(s => In(s, "OrbitKrill")));
			Assert.True(RunUntil(() => _squids.Skip(1).Any(s => In(s, "AttackKrill")), 2f));

			_fsm.SendEvent("OnDisperseSquid");
			Assert.True(In(_hero, "WaitToBeLassoed"));
			var material = (Material)Get(_ball, "_material");
			Assert.NotEqual(_ball.EndSeparation, material.GetFloat("_ScaleOut"));
			// The condition never holds, so all 243 steps of 4.05 s run, just past the 4 s greet
			// state.
			RunUntil(() => false, 4.05f);
			var dispersedFrom = _squids.Select(s => s.transform.position.z).ToArray();
			Assert.Equal(_ball.EndSeparation, material.GetFloat("_ScaleOut"));
			Assert.True(_squids.All(s => In(s, "DisperseAttacker")));

			Assert.True(RunUntil(() => _squids.All(s => !s.gameObject.activeSelf), 20f));
			// Each hunter ends 19 to 21 units further back in z than where dispersal found it.
			Assert.All(_squids.Select((s, i) => dispersedFrom[i] - s.transform.position.z), back => Assert.InRange(back, 19f, 21f));
			// Every krill piece has been flung more than 15 units from the ball's centre.
			Assert.All((InstanceBall.Piece[])Get(_ball, "_pieces"), p => Assert.True((p._pos - _ball.CentrePos).magnitude > 15f));
			var lasso = _hero.GetComponent<SquidLassoInteraction>();
			Assert.True(RunUntil(() => lasso.CanInteract, 10f));
			Assert.True((_hero.transform.position - new Vector3(1f, -4.5f, 10.5f)).magnitude < 0.6f);
			PlayerLoop.Run(1f);
			// Compared to four decimal places.
			Assert.Equal(6f, _hero.GetComponentInChildren<SkinnedMeshRenderer>().material.GetFloat("_Strength"), 4);
			Assert.Empty(PlayerLoop.Exceptions);
		}

		[Fact]
		public void AnAttackerBacksAwayFromTheBallAfterItsTentaclesDeployInsteadOfSwimmingThroughIt()
		{
			KrillScene(30);
			PlayerLoop.Run(1f);
			_fsm.SendEvent("OnSquidAttack");
			float nearest = float.MaxValue;
			Assert.True(RunUntil(() => In(_squids[0], "OrbitKrill"), 20f, () =>
			{
				// Distance is sampled only during sequence step 3, the part after the tentacles
				// deploy.
				if ((int)Get(_squids[0], "_sequenceStep") == 3) nearest = Math.Min(nearest, (_squids[0].transform.position - _ball.CentrePos).magnitude);
			}));
			Assert.InRange(nearest, _ball.BallRadius, float.MaxValue);
		}

		[Fact]
		public void TheKrillBallSpawnsItsPiecesOverItsStartUpTimeAndThenHasAssembled()
		{
			KrillScene(100);
			// Eased in: half the 3 s, a quarter of the pieces.
			PlayerLoop.Run(1.5f);
			// The range allows for rounding of the eased count.
			Assert.InRange((int)Get(_ball, "_numSpawn"), 24, 25);
			PlayerLoop.Run(1.6f);
			// By 3.1 s, past the 3 s start-up, all 100 pieces have spawned.
			Assert.Equal(100, Get(_ball, "_numSpawn"));
			// Drawn together: the last spawn step (of 100) short of the end separation.
			Assert.InRange(((Material)Get(_ball, "_material")).GetFloat("_ScaleOut"), _ball.EndSeparation, 0.2f);
		}

		[Fact]
		public void APointAheadPastTheLastWaypointGoesOnAlongTheLastSegment()
		{
			WaypointPath path = Path(new Vector3(0f, 0f, 2f), new Vector3(0f, 0f, 5f), new Vector3(3f, 0f, 5f));
			// The legs measure 2, 3 and 3, for 8 in all. Four ahead of the origin lands at (0, 0,
			// 4); ten ahead runs 2 past the end along +x, giving (5, 0, 5).
			Assert.True((path.GetPathPointAtDistanceAhead(Vector3.zero, 0, 4f) - new Vector3(0f, 0f, 4f)).magnitude < 0.001f);
			Assert.True((path.GetPathPointAtDistanceAhead(Vector3.zero, 0, 10f) - new Vector3(5f, 0f, 5f)).magnitude < 0.001f);
		}

		[Fact]
		public void SquidAttackOneAtATimeNeverTheSameTwiceRunningAndTheThirdGreetsTheCamera()
		{
			KrillScene(30);
			PlayerLoop.Run(1f);
			_fsm.SendEvent("OnSquidAttack");
			_fsm.SendEvent("OnActivateSquidGroup");
			var attacks = new List<(AISquid squid, bool greeter, bool picked)>();
			// Starts with the first hunter, which the start event has already sent to attack.
			var was = new HashSet<AISquid> { _squids[0] };
			int most = 0;
			Transform cam = PlayerRig.Instance.CameraTransform;
			float nearest = float.MaxValue;
			attacks.Add((_squids[0], false, true));
			RunUntil(() => attacks.Count == 4, 90f, () =>
			{
				// Frame 200 falls during an attack.
				if (Time.frameCount == 200) _fsm.SendEvent("OnSquidAttack"); // a second start, mid-attack, is ignored
				var now = _squids.Where(s => In(s, "AttackKrill")).ToArray();
				most = Math.Max(most, now.Length);
				foreach (var s in now.Where(s => !was.Contains(s)))
				{
					bool greeter = (bool)Get(s, "_isGreeter");
					float z = s.transform.position.z;
					// A hunter is picked correctly if no other squid, the previous attacker aside,
					// is nearer in z. A greeter is picked correctly if it is the farthest of all.
					var others = _squids.Where(o => greeter || o != attacks[^1].squid);
					attacks.Add((s, greeter, others.All(o => greeter ? o.transform.position.z <= z : o.transform.position.z >= z)));
				}
				was = new HashSet<AISquid>(now);
				// Tracks how close the third attacker, the greeter, comes to the camera.
				if (attacks.Count == 3) nearest = Math.Min(nearest, (attacks[2].squid.transform.position - cam.position).magnitude);
			});
			Assert.Equal(1, most);
			Assert.Equal(4, attacks.Count);
			Assert.Equal(_squids[0], attacks[0].squid);
			Assert.Equal(new[] { false, false, true, false }, attacks.Select(a => a.greeter));
			Assert.True(attacks.All(a => a.picked)); // the nearest to the camera, or for the greeter the farthest
			// Only attacks 1 and 3 must differ from their predecessor; the greeter may repeat one.
			Assert.True(new[] { 1, 3 }.All(i => attacks[i].squid != attacks[i - 1].squid));
			Assert.InRange(nearest, 0f, 1.5f);
			Assert.Contains(attacks[2].squid.GetComponentsInChildren<AudioSource>(), a => a.clip.name == "Greet");
			Assert.Empty(PlayerLoop.Exceptions);
		}

		[Fact]
		public void SwimmersLoopThroughTheTubePastTheCameraUntilDispersed()
		{
			UnityEngine.Random.InitState(15);
			Transform group = null;
			Scene.Load("Chapter2", () =>
			{
				Common();
				var prefabs = Scene.Object("Prefabs");
				prefabs.SetActive(false);
				var c = At(Scene.Object("Swimmers", null, typeof(SquidSwimmerGroupController)), new Vector3(0f, -5f, 5f)).GetComponent<SquidSwimmerGroupController>();
				// The swimmer template lies under an inactive parent; the controller makes four
				// copies at z = -3, still inactive, as checked below.
				Scene.Set(c, "_squidPrefab", Squid("Swimmer", Vector3.zero, AISquid.BehaviourType.Swimmer, prefabs.transform).gameObject);
				Scene.Set(c, "_repeatDistanceFromCamera", 8f);
				Scene.Set(c, "_eventStartSwimSequence", "OnSwim");
				Scene.Set(c, "_eventDisperse", "OnSwimDisperse");
				group = c.transform;
				_fsm = Fsm("OnSwim", "OnSwimDisperse");
			});
			var swimmers = group.GetComponentsInChildren<AISquid>(true);
			Assert.Equal(4, swimmers.Length);
			Assert.All(swimmers, s => Assert.False(s.gameObject.activeSelf || s.transform.position.z != -3f));
			PlayerLoop.Run(1f);
			_fsm.SendEvent("OnSwim");
			var lastZ = swimmers.ToDictionary(s => s, s => s.transform.position.z);
			var loops = swimmers.ToDictionary(s => s, s => 0);
			var respawns = new List<(float from, float to, float scale, float speed)>();
			RunUntil(() => loops.Values.All(n => n >= 2), 40f, () =>
			{
				foreach (var s in swimmers)
				{
					float z = s.transform.position.z;
					// A drop of more than 10 in z within one step can only be a respawn, because
					// swimming moves far less per step.
					if (z < lastZ[s] - 10f)
					{
						loops[s]++;
						respawns.Add((lastZ[s], z, s.transform.localScale.x, (float)Get(s, "_repeatSwimSpeed")));
					}
					lastZ[s] = z;
				}
			});
			Assert.True(loops.Values.All(n => n >= 2));
			Assert.All(respawns, r =>
			{
				Assert.InRange(r.from, 7.75f, 8f); // reached the repeat distance past the camera ...
				Assert.Equal(-8f, r.to, 3); // ... and starts again as far behind it
				Assert.InRange(r.scale, 0.8f, 1.2f);
				// Scale 0.8 gives speed 2 and scale 1.2 gives 4; for example, scale 1.0 gives 2 +
				// 2 × 0.2 / 0.4 = 3.
				Assert.Equal(2f + 2f * (r.scale - 0.8f) / 0.4f, r.speed, 3); // the larger, the faster
			});

			_fsm.SendEvent("OnSwimDisperse");
			Assert.All(swimmers, s => Assert.True(In(s, "DisperseSwimmer")));
			var from = swimmers.Select(s => s.transform.position.z).ToArray();
			Assert.True(RunUntil(() => swimmers.All(s => !s.gameObject.activeSelf), 20f));
			// Swimmers disperse forward, each ending 19 to 21 units further along z, while the
			// hunters move back.
			Assert.All(swimmers.Select((s, i) => s.transform.position.z - from[i]), ahead => Assert.InRange(ahead, 19f, 21f));
			Assert.Empty(PlayerLoop.Exceptions);
		}
	}
}
