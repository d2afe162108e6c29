// Stand-in for the visual-scripting plug-in's FSM component. The host or a test builds the machine in code
// (AddState, AddTransition, AddGlobalTransition, StartState); it enters the start state on Start, updates
// each frame, and starts again from the start state when re-enabled.
using System.Collections.Generic;
using HutongGames.PlayMaker;
using UnityEngine;

public class PlayMakerFSM : MonoBehaviour
{
	readonly Fsm _fsm;
	bool _started;

	public PlayMakerFSM() { _fsm = new Fsm(this); }

	public string FsmName { get { return _fsm.Name; } set { _fsm.Name = value; } }
	public string ActiveStateName { get { return _fsm.ActiveStateName; } }
	public string StartState { get { return _fsm.StartState; } set { _fsm.StartState = value; } }
	/// <summary>Every event sent to this FSM, by name, in order (also those it ignored).</summary>
	public List<string> EventsReceived { get { return _fsm.EventsReceived; } }

	public FsmState AddState(string name, params FsmStateAction[] actions) { return _fsm.AddState(name, actions); }
	public void AddTransition(string fromState, string eventName, string toState) { _fsm.AddTransition(fromState, eventName, toState); }
	public void AddGlobalTransition(string eventName, string toState) { _fsm.AddGlobalTransition(eventName, toState); }

	public void SendEvent(string eventName) { _fsm.Event(eventName); }

	void Start()
	{
		_started = true;
		_fsm.Start();
	}

	void OnEnable()
	{
		if (_started) _fsm.Start();
	}

	void OnDisable() { _fsm.Stop(); }

	void Update() { _fsm.Update(); }
}
