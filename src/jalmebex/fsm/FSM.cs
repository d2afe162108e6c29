/*
 * Small delegate-driven state machine: StateMachine holds the current State and the seconds spent
 * in it, and runs that state's update delegate on each Update. SetState calls the old state's exit
 * with the new state, then the new state's enter with the old state and the caller's data. Only
 * after that does it swap the states and reset the timer.
 */
namespace jalmebex.fsm
{
	public sealed class StateMachine
	{
		private State _state;

		private float _stateTime;

		public void Update()
		{
			// The timer keeps counting even when no state is set.
			_stateTime += UnityEngine.Time.deltaTime;

			if (_state != null)
			{
				_state.Update();
			}
		}

		public State State
		{
			get
			{
				return _state;
			}
		}

		public float StateTime
		{
			get
			{
				return _stateTime;
			}
		}

		/// <summary>
		/// Passing null exits the current state and leaves the machine idle. Setting the same state
		/// again still runs its exit and enter and resets the timer.
		/// </summary>
		public void SetState(State newState, object data = null)
		{
			if (_state != null)
			{
				_state.Exit(newState);
			}

			if (newState != null)
			{
				newState.Enter(_state, data);
			}

			_state = newState;

			_stateTime = 0;
		}
	}

	public sealed class State
	{
		private readonly EnterMethod _enter;
		private readonly UpdateMethod _update;
		private readonly ExitMethod _exit;

		/// <summary>
		/// Any of the delegates may be null, and the matching call then does nothing.
		/// </summary>
		public State(EnterMethod initEnter, UpdateMethod initUpdate, ExitMethod initExit, string initName = null)
		{
			_enter = initEnter;
			_update = initUpdate;
			_exit = initExit;
		}

		public void Enter(State oldState, object data)
		{
			if (_enter != null)
			{
				_enter(oldState, data);
			}
		}

		public void Update()
		{
			if (_update != null)
			{
				_update();
			}
		}

		public void Exit(State newState)
		{
			if (_exit != null)
			{
				_exit(newState);
			}
		}

		public delegate void EnterMethod(State oldState, object data);
		public delegate void UpdateMethod();
		public delegate void ExitMethod(State newState);
	}
}
