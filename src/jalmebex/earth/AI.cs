/*
 * Base component holding two independent state machines, one for AI decisions and one for
 * movement. It exposes each machine's current state, time in state and setter to subclasses.
 * Nothing here advances them automatically, so a subclass must call UpdateStateMachines, which
 * updates the AI machine and then the movement machine.
 */
using UnityEngine;
using jalmebex.fsm;

namespace jalmebex.earth
{
    public class AI : MonoBehaviour
    {
        protected StateMachine _aiStateMachine = new StateMachine();
        protected StateMachine _moveStateMachine = new StateMachine();

        protected State AIState
        {
            get { return _aiStateMachine.State; }
        }

        protected float AIStateTime
        {
            get { return _aiStateMachine.StateTime; }
        }

        protected State MoveState
        {
            get { return _moveStateMachine.State; }
        }

        protected float MoveStateTime
        {
            get { return _moveStateMachine.StateTime; }
        }

        protected void SetAIState(State newState, object data = null)
        {
            _aiStateMachine.SetState(newState, data);
        }

        protected void SetMoveState(State newState, object data = null)
        {
            _moveStateMachine.SetState(newState, data);
        }

        protected void UpdateStateMachines()
        {
            _aiStateMachine.Update();
            _moveStateMachine.Update();
        }
    }
}
