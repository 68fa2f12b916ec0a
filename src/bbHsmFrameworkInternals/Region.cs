/*
 * Holds one region of a hierarchical state machine: its substates, the initial transition used to
 * enter it, and which substate is active. Entering goes down through StartInactiveSubstates.
 * LastState keeps the most recent active substate, so history activation can restore it after
 * deactivation sets ActiveState to null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using bbHsmFramework;

namespace bbHsmFrameworkInternals {
	public class Region {
		public State[] substates;
	
		public Action initialTransitionAction;
		public State initialTransitionState;

		State _activeState;
		State _lastState;

		public Region() : this(null, -1) {}

		public Region(State parentState, int regionIndex) {
			ParentState = parentState;
			RegionIndex = regionIndex;
			Depth = parentState != null ? parentState.Depth : 0;
			substates = new State[0];
		}

		public State ParentState {
			[DebuggerStepThrough]
			get;
			private set;
		}

		public int RegionIndex {
			[DebuggerStepThrough]
			get;
			private set;
		}

		public int Depth {
			[DebuggerStepThrough]
			get;
			private set;
		}

		public State ActiveState {
			[DebuggerStepThrough]
			get {
				return _activeState;
			}
			// Assigning null clears only the active state; LastState keeps the previous non-null
			// value for history activation.
			set {
				_activeState = value;
				if (_activeState != null) {
					_lastState = _activeState;
				}
			}
		}

		public State LastState {
			[DebuggerStepThrough]
			get {
				return _lastState;
			}
		}

		/// <summary>
		/// With no active substate, the initial transition runs first: its action is called, then
		/// its target becomes active. If no initial target is set, this throws
		/// InvalidOperationException.
		/// </summary>
		public void StartInactiveSubstates(EventRegister eventRegister) {
			if (ActiveState == null) {
				if (initialTransitionState == null)
					throw new InvalidOperationException("No initial transition state defined for " + Safe.Name(this));
				if (initialTransitionAction != null)
					initialTransitionAction();
				ActiveState = initialTransitionState;
			}
			ActiveState.StartInactiveSubstates(eventRegister);
		}

		public void SetInitialTransition(IState target, Action transitionAction) {
			initialTransitionState = target as State;
			initialTransitionAction = transitionAction;
		}

		/// <summary>
		/// The first state added becomes the default initial target unless one is already set. The
		/// array is copied and grows by one on each call.
		/// </summary>
		public State Add(State state) {
			int Count = 1 + substates.Length;

			if (initialTransitionState == null)
				initialTransitionState = state;

			IState[] oldsubstates = substates;
			substates = new State[Count];
			oldsubstates.CopyTo(substates, 0);
			substates[Count - 1] = state;
			return state;
		}
	}
}
