using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using jalmebex;
using jalmebex.earth;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace EarthVR.Host
{
	/// <summary>
	/// The start: the engine's part. Loads the loader scene, which preloads SceneMain until LoadLevel, then
	/// reads controller commands from standard input (the stand-in for the device) and prints what the game's
	/// objects hold after each.
	/// </summary>
	public static class Program
	{
		/// <summary>The controller's aim in the rig, kept across reloads as the tracked device keeps its pose.</summary>
		static Quaternion s_aim;

		public static void Main(string[] args)
		{
			Start();
			Print();
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
				if (words.Length == 0) continue;
				if (words[0] == "quit") break;
				try { Command(words); }
				catch (Exception e) when (e is FormatException || e is ArgumentException) { Console.WriteLine("? " + e.Message); continue; }
				Print();
			}
			PlayerLoop.ApplicationQuit();
		}

		/// <summary>Loads the loader scene; its script preloads SceneMain, and LoadLevel lets it in.</summary>
		public static void Start()
		{
			SceneMain.Register();
			SceneManager.LoadNow("SceneLoader");
			s_aim = Quaternion.identity;
			SceneManager.sceneLoaded += (scene, mode) => PlayerRig.Instance.Arm.transform.localRotation = s_aim;
			PlayerLoop.Step(2);
			UnityEngine.Object.FindObjectOfType<EarthVRLoadScene>().LoadLevel();
			PlayerLoop.Step(2);
		}

		/// <summary>Runs commands separated by ';', as if typed one a line.</summary>
		public static void Run(string commands)
		{
			foreach (string line in commands.Split(';')) Command(line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries));
		}

		public static void Command(string[] words)
		{
			switch (words[0])
			{
				case "point":
					Vector3 target = words.Length == 4 ? new Vector3(Number(words[1]), Number(words[2]), Number(words[3])) : Find(string.Join(" ", words.Skip(1)));
					Point(target);
					break;
				case "press": Input.Press(KeyCode.Mouse0); PlayerLoop.Step(); break;
				case "release": Input.Release(KeyCode.Mouse0); PlayerLoop.Step(); break;
				case "app": Input.Press(KeyCode.Escape); PlayerLoop.Step(); Input.Release(KeyCode.Escape); break;
				case "step": PlayerLoop.Step(int.Parse(words[1], CultureInfo.InvariantCulture)); break;
				case "wait": PlayerLoop.Run(Number(words[1])); break;
				default: throw new ArgumentException("commands: point NAME | point X Y Z | press | release | app | step N | wait S | quit");
			}
		}

		/// <summary>
		/// Turns the controller so that the beam's dot (3 units ahead of the hand) lies on the line from the eye to
		/// the point, where the selector beam casts its ray, and steps until the beam's smoothing settles.
		/// </summary>
		public static void Point(Vector3 target)
		{
			Transform arm = PlayerRig.Instance.Arm.transform;
			Vector3 eye = PlayerRig.Instance.CameraTransform.position, sight = (target - eye).normalized, toEye = eye - arm.position;
			float b = Vector3.Dot(sight, toEye), c = toEye.sqrMagnitude - 9f;
			Vector3 dot = eye + sight * (-b + Mathf.Sqrt(Mathf.Max(0f, b * b - c)));
			arm.rotation = Quaternion.LookRotation(dot - arm.position);
			s_aim = arm.localRotation;
			PlayerLoop.Step(20);
		}

		static Vector3 Find(string name)
		{
			GameObject go = GameObject.Find(name);
			if (go == null) throw new ArgumentException("no active object named " + name);
			Collider collider = go.GetComponent<Collider>();
			return collider is BoxCollider box ? go.transform.TransformPoint(box.center) : go.transform.position;
		}

		static float Number(string word) { return float.Parse(word, CultureInfo.InvariantCulture); }

		/// <summary>The area the game's tracking is in.</summary>
		public static string TrackedArea { get { return typeof(Tracking).GetField("_currentArea", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null).ToString(); } }

		/// <summary>Prints what the game's objects now hold.</summary>
		public static void Print()
		{
			SelectorBeam beam = PlayerRig.Instance.SelectorBeam;
			InteractiveObject over = UnityEngine.Object.FindObjectsOfType<InteractiveObject>().FirstOrDefault(o => o.IsBeamOver);
			PlayMakerFSM fsm = PlayMakerManager.Instance != null ? PlayMakerManager.Instance.GetComponents<PlayMakerFSM>().FirstOrDefault(f => f.enabled) : null;
			Console.WriteLine(string.Format(CultureInfo.InvariantCulture,
				"t={0:F2}s beam over: {1} | locked: {2} | chapter {3} | menu {4} | time scale {5} | area {6} | splash {7} | fsm {8} received: {9} | {10}, subtitles {11}, progress {12}%",
				Time.time, over != null ? over.name : "-", beam.LockedObject != null ? beam.LockedObject.name : "-",
				ChapterManager.Instance.ChapterNumber, GameMenu.isShowing ? "showing" : "hidden", Time.timeScale,
				TrackedArea, UnityEngine.Object.FindObjectOfType<SplashMenu>() != null ? "shown" : "gone",
				fsm != null ? fsm.FsmName : "-", fsm != null ? string.Join(", ", fsm.EventsReceived) : "-",
				LanguageManager.LanguageNames[LanguageManager.language], GameSave.Instance.subtitleOff == 1 ? "on" : "off", GameSave.Instance.GetProgress()));
		}
	}
}
