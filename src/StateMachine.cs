using System.Collections.Generic;

/// <summary>
/// A finite state machine over the values of T. Each state has optional enter, update and exit
/// callbacks; setting CurrentState runs the exit callback of the old state, then the enter
/// callback of the new one.
///
/// The machine rests in default(T), or the state given to InitializeState, without entering it,
/// and setting that same state before any other change only starts the machine.
///
/// A state set from inside an enter or exit callback does not interrupt the change that is
/// running: the state being entered stays current and gets one more Update, after which the
/// requested change is made. A state set in any other way in the meantime replaces the request.
/// </summary>
public class StateMachine<T>
{
	public delegate void EnterStateCallback(T previousState);
	public delegate void UpdateStateCallback();
	public delegate void ExitStateCallback(T nextState);

	public class State
	{
		public T id;
		public EnterStateCallback onEnter;
		public UpdateStateCallback onUpdate;
		public ExitStateCallback onExit;
	}

	private readonly Dictionary<T, State> _states = new Dictionary<T, State>();
	private T _currentState;
	private bool _started;
	private bool _changing;
	private bool _hasPending;
	private T _pendingState;
	private int _pendingRequest;

	/// <summary>
	/// Registers a state under its id; a later state with the same id replaces it.
	/// </summary>
	public void AddState(State state)
	{
		_states[state.id] = state;
	}

	/// <summary>
	/// Puts the machine in the given state without running any callback.
	/// </summary>
	public void InitializeState(T state)
	{
		_currentState = state;
		_started = true;
		_hasPending = false;
	}

	public T CurrentState
	{
		get { return _currentState; }
		set
		{
			if (_changing)
			{
				_pendingState = value;
				_hasPending = true;
				_pendingRequest++;
				return;
			}

			_hasPending = false;
			if (!_started)
			{
				_started = true;
				if (EqualityComparer<T>.Default.Equals(value, _currentState))
				{
					return;
				}
			}
			ChangeState(value);
		}
	}

	/// <summary>
	/// Runs the current state's update callback, then a change requested from inside the last
	/// enter or exit callback.
	/// </summary>
	public void Update()
	{
		int request = _hasPending ? _pendingRequest : -1;

		State state;
		if (_states.TryGetValue(_currentState, out state) && state.onUpdate != null)
		{
			state.onUpdate();
		}

		if (_hasPending && _pendingRequest == request)
		{
			_hasPending = false;
			ChangeState(_pendingState);
		}
	}

	private void ChangeState(T nextState)
	{
		T previousState = _currentState;
		_changing = true;
		try
		{
			State state;
			if (_states.TryGetValue(previousState, out state) && state.onExit != null)
			{
				state.onExit(nextState);
			}

			_currentState = nextState;

			if (_states.TryGetValue(nextState, out state) && state.onEnter != null)
			{
				state.onEnter(previousState);
			}
		}
		finally
		{
			_changing = false;
		}
	}
}
