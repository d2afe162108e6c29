// Stand-in for the visual-scripting plug-in's state machine: named states holding actions, event transitions
// (per state and global), the FINISHED event once every action of the state has finished.
using System;
using System.Collections.Generic;

namespace HutongGames.PlayMaker
{
	public sealed class FsmState
	{
		internal readonly Dictionary<string, string> m_Transitions = new Dictionary<string, string>();

		public string Name { get; }
		public FsmStateAction[] Actions { get; }

		internal FsmState(string name, FsmStateAction[] actions) { Name = name; Actions = actions; }
	}

	/// <summary>The running machine of one PlayMakerFSM component.</summary>
	public sealed class Fsm
	{
		readonly List<FsmState> _states = new List<FsmState>();
		readonly Dictionary<string, string> _globalTransitions = new Dictionary<string, string>();
		string _startState;
		int _entries;
		bool _finishedSent;

		internal Fsm(PlayMakerFSM owner) { Owner = owner; }

		public PlayMakerFSM Owner { get; }
		public string Name { get; set; } = "FSM";
		public FsmState ActiveState { get; private set; }
		public string ActiveStateName { get { return ActiveState != null ? ActiveState.Name : ""; } }
		/// <summary>The state entered on start; the first one added unless set.</summary>
		public string StartState { get { return _startState ?? (_states.Count > 0 ? _states[0].Name : null); } set { _startState = value; } }
		/// <summary>Every event sent to the machine, by name, in order (also those it ignored).</summary>
		public List<string> EventsReceived { get; } = new List<string>();

		public FsmState AddState(string name, FsmStateAction[] actions)
		{
			var state = new FsmState(name, actions);
			foreach (FsmStateAction action in actions) action.Fsm = this;
			_states.Add(state);
			return state;
		}

		public void AddTransition(string fromState, string eventName, string toState) { GetState(fromState).m_Transitions[eventName] = toState; }
		public void AddGlobalTransition(string eventName, string toState) { _globalTransitions[eventName] = toState; }

		public FsmState GetState(string name)
		{
			FsmState state = _states.Find(s => s.Name == name);
			if (state == null) throw new ArgumentException("No state '" + name + "' in " + Owner.FsmName);
			return state;
		}

		public void Event(FsmEvent fsmEvent)
		{
			if (fsmEvent != null) Event(fsmEvent.Name);
		}

		/// <summary>Takes the active state's transition for the event, or else a global one; a stopped machine ignores it.</summary>
		public void Event(string eventName)
		{
			EventsReceived.Add(eventName);
			if (ActiveState == null) return;
			if (ActiveState.m_Transitions.TryGetValue(eventName, out string target) || _globalTransitions.TryGetValue(eventName, out target))
			{
				FsmState next = GetState(target);
				Stop();
				Enter(next);
			}
		}

		internal void Start()
		{
			if (StartState != null) Enter(GetState(StartState));
		}

		/// <summary>Leaves the active state (its actions get OnExit); the machine then ignores events until started.</summary>
		internal void Stop()
		{
			FsmState state = ActiveState;
			if (state == null) return;
			ActiveState = null;
			_entries++;
			foreach (FsmStateAction action in state.Actions) action.OnExit();
		}

		void Enter(FsmState state)
		{
			ActiveState = state;
			int entry = ++_entries;
			_finishedSent = false;
			foreach (FsmStateAction action in state.Actions) action.Finished = false;
			foreach (FsmStateAction action in state.Actions)
			{
				action.OnEnter();
				if (entry != _entries) return;
			}
			SendFinishedIfDone();
		}

		/// <summary>Updates the unfinished actions of the active state, unless one of them moves the machine on.</summary>
		internal void Update()
		{
			if (ActiveState == null) return;
			int entry = _entries;
			foreach (FsmStateAction action in ActiveState.Actions)
			{
				if (action.Finished) continue;
				action.OnUpdate();
				if (entry != _entries) return;
			}
			SendFinishedIfDone();
		}

		void SendFinishedIfDone()
		{
			if (_finishedSent || Array.Exists(ActiveState.Actions, a => !a.Finished)) return;
			_finishedSent = true;
			Event(FsmEvent.Finished);
		}
	}
}
