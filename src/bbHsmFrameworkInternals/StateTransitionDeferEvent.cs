/*
 * Marks a signal as deferred in a state. Its limit comes from EventSignal.DeferMax, and Validate
 * records that limit and returns false so no transition fires.
 */
using System.Diagnostics;

namespace bbHsmFrameworkInternals {
	public class StateTransitionDeferEvent : IStateTransition {

		int _deferMax;

		public StateTransitionDeferEvent(int signal) {
			Signal = signal;
			_deferMax = EventSignal.DeferMax(signal);
		}

		public int Signal {
			[DebuggerStepThrough]
			get;
			protected set;
		}

		public bool Validate(EventRegister eventRegister) {
			eventRegister.Defer(_deferMax);
			return false;
		}
	}
}
