// Stand-in for Unity's Animator and AnimatorStateInfo: parameters kept by name hash, Play sets the state of a
// layer and its normalized time advances each frame. There are no controllers or clips, so no state machine
// runs (transitions never start, triggers stay set) and there is no root motion.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum AnimatorCullingMode { AlwaysAnimate = 0 }

	public struct AnimatorStateInfo
	{
		internal string m_Name;
		internal float m_NormalizedTime, m_Length;

		// Only the first layer is named; the full path of a state is "<layer>.<state>".
		string fullPath { get { return "Base Layer." + m_Name; } }

		public bool IsName(string name) { return m_Name != null && (name == m_Name || name == fullPath); }
		public int fullPathHash { get { return m_Name != null ? Animator.StringToHash(fullPath) : 0; } }
		public float normalizedTime { get { return m_NormalizedTime; } }
	}

	public class Animator : Behaviour
	{
		static readonly List<Animator> s_animators = new List<Animator>();
		// Every string hashed so far, so that a state played by hash can be named.
		static readonly Dictionary<int, string> s_names = new Dictionary<int, string>();

		Dictionary<int, float> _parameters = new Dictionary<int, float>();
		List<AnimatorStateInfo> _states = new List<AnimatorStateInfo>();
		Dictionary<string, float> _stateLengths = new Dictionary<string, float>();

		static Animator()
		{
			PlayerLoop.FrameSteps.Add(StepAll);
			PlayerLoop.ResetHooks.Add(s_animators.Clear);
		}

		Animator() { s_animators.Add(this); }

		public float speed { get; set; } = 1f;
		public AnimatorCullingMode cullingMode { get; set; }

		// Without clips the animation moves nothing: the root stays where the transform is.
		public Vector3 deltaPosition { get { return Vector3.zero; } }
		public Vector3 velocity { get { return Vector3.zero; } }
		public Vector3 angularVelocity { get { return Vector3.zero; } }
		public Vector3 rootPosition { get { return transform.position; } }
		public Quaternion rootRotation { get { return transform.rotation; } }

		/// <summary>A stable hash of the name (FNV-1a).</summary>
		public static int StringToHash(string name)
		{
			uint h = 2166136261;
			foreach (char c in name) h = (h ^ c) * 16777619;
			s_names[(int)h] = name;
			return (int)h;
		}

		public void SetFloat(string name, float value) { SetFloat(StringToHash(name), value); }
		public void SetFloat(int id, float value) { _parameters[id] = value; }
		public float GetFloat(int id) { return _parameters.TryGetValue(id, out float v) ? v : 0f; }
		public void SetInteger(string name, int value) { SetFloat(StringToHash(name), value); }
		public void SetInteger(int id, int value) { SetFloat(id, value); }
		public int GetInteger(int id) { return (int)GetFloat(id); }
		public void SetBool(string name, bool value) { SetFloat(StringToHash(name), value ? 1f : 0f); }
		public void SetBool(int id, bool value) { SetFloat(id, value ? 1f : 0f); }
		public bool GetBool(string name) { return GetFloat(StringToHash(name)) != 0f; }
		public bool GetBool(int id) { return GetFloat(id) != 0f; }
		public void SetTrigger(string name) { SetBool(name, true); }
		public void SetTrigger(int id) { SetBool(id, true); }
		public void ResetTrigger(string name) { SetBool(name, false); }

		/// <summary>Host: the length in seconds of a state (1 s if not set), over which its normalized time runs.</summary>
		public void SetStateLength(string stateName, float seconds) { _stateLengths[stateName] = seconds; }

		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			Play(StringToHash(stateName), layer, normalizedTime);
		}

		/// <summary>Goes to the state (by its short name or full path hash); with no normalized time given, a state
		/// that is already playing goes on and another one starts at 0.</summary>
		public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			if (!s_names.TryGetValue(stateNameHash, out string name)) return;
			if (name.StartsWith("Base Layer.")) name = name.Substring("Base Layer.".Length);
			if (layer < 0) layer = 0;
			while (_states.Count <= layer) _states.Add(default);
			AnimatorStateInfo current = _states[layer];
			if (float.IsNegativeInfinity(normalizedTime)) normalizedTime = current.m_Name == name ? current.m_NormalizedTime : 0f;
			_states[layer] = new AnimatorStateInfo
			{
				m_Name = name,
				m_NormalizedTime = normalizedTime,
				m_Length = _stateLengths.TryGetValue(name, out float length) ? length : 1f
			};
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return layerIndex < _states.Count ? _states[layerIndex] : default; }
		public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) { return default; }
		public bool IsInTransition(int layerIndex) { return false; }

		static void StepAll(float dt)
		{
			if (dt <= 0f) return;
			foreach (Animator a in s_animators.ToArray())
				if (!a.m_Destroyed && a.isActiveAndEnabled) a.Advance(dt);
		}

		void Advance(float dt)
		{
			for (int i = 0; i < _states.Count; i++)
			{
				AnimatorStateInfo s = _states[i];
				if (s.m_Name == null) continue;
				s.m_NormalizedTime += dt * speed / s.m_Length;
				_states[i] = s;
			}
			// Scripts on the animator's object take the root motion themselves.
			foreach (MonoBehaviour mb in gameObject.GetComponents<MonoBehaviour>())
				if (mb.isActiveAndEnabled && mb.HasMessage("OnAnimatorMove")) mb.CallMessage("OnAnimatorMove");
		}

		internal override void OnComponentDestroy() { s_animators.Remove(this); }

		internal override void OnCloned()
		{
			_parameters = new Dictionary<int, float>();
			_states = new List<AnimatorStateInfo>();
			_stateLengths = new Dictionary<string, float>(_stateLengths);
			s_animators.Add(this);
		}
	}
}

namespace UnityEngine.Animations
{
	// The game only names this namespace in a using.
	public enum Axis { None = 0 }
}
