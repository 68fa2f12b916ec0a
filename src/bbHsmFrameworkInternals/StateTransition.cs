/*
 * Describes one signal-triggered transition from a source state, with an optional target, scope,
 * action and guard. State.ProcessEvent calls Validate, then Evaluate to check the guard, which
 * passes when no guard is set, then Invoke to run the action. A null target makes it an internal
 * transition that only runs the action.
 */
using System;
using System.Diagnostics;
using UnityEngine;

namespace bbHsmFrameworkInternals {

	public class StateTransition : IStateTransition {

		public StateTransition() : this(0, null, null, null, null, null) {}

		public StateTransition(int signal, State source, PseudoState target, State transitionScope, Action action, Func<bool> guardCondition) {
			Signal = signal;
			Action = action;
			Source = source;
			Target = target;
			TransitionScope = transitionScope;
			GuardCondition = guardCondition;
		}

		public int Signal {
			[DebuggerStepThrough]
			get;
			protected set;
		}

		public Action Action {
			[DebuggerStepThrough]
			get;
			protected set;
		}

		public State Source {
			[DebuggerStepThrough]
			get;
			protected set;
		}

		public PseudoState Target {
			[DebuggerStepThrough]
			get;
			protected set;
		}

		public State TransitionScope {
			[DebuggerStepThrough]
			get;
			protected set;
		}

		public Func<bool> GuardCondition {
			[DebuggerStepThrough]
			get;
			protected set;
		}

		public bool Evaluate() {
			if (GuardCondition != null)
				return GuardCondition();
			return true;
		}

		public void Invoke() {
			if (Action != null)
				Action();
		}

		/// <summary>
		/// Always accepts here. The IStateTransition contract lets the deferral entry use Validate
		/// to record a defer and reject instead.
		/// </summary>
		public bool Validate(EventRegister eventRegister) {
			return true;
		}
	}
}
