/*
 * Carries one event through a state machine pass, together with its outcome flags and the
 * observers for state entry, exit and transition. Set starts each event fresh by resetting the
 * defer limit to -1 and clearing the recall flag. States then mark the event as deferred or ask
 * for recall.
 */
using System;
using UnityEngine;
using bbHsmFramework;

namespace bbHsmFrameworkInternals {
	public class EventRegister {

		public EventRegister(Hsm caller) {
			Caller = caller;
			Set(null);
		}

		public Hsm Caller {
			get;
			private set;
		}

		public HsmEvent Event {
			get;
			private set;
		}

		// -1 = no valid assignment
		public int DeferMax {
			get;
			private set;
		}

		public bool RecallEvents {
			get;
			private set;
		}

		public Action<IState> stateEnterDelegate;
		public Action<IState> stateExitDelegate;
		public Action<IState, IState> stateTransitionDelegate;

		public void NotifyStateEnter(IState state) {
			if (stateEnterDelegate != null)
				stateEnterDelegate(state);
		}

		public void NotifyStateExit(IState state) {
			if (stateExitDelegate != null)
				stateExitDelegate(state);
		}

		public void NotifyStateTransition(IState source, IState target) {
			if (stateTransitionDelegate != null)
				stateTransitionDelegate(source, target);
		}

		public void Set(HsmEvent hsmEvent) {
			Event = hsmEvent;
			DeferMax = -1;
			RecallEvents = false;
		}

		/// <summary>
		/// Only the first defer for the current event counts; later calls are ignored until Set
		/// runs again. A negative limit is stored as 0, which State.ProcessEvent still treats as
		/// deferred because it tests DeferMax &gt;= 0.
		/// </summary>
		public void Defer(int deferMax) {
			if (DeferMax < 0)
				DeferMax = Mathf.Max(deferMax, 0);
		}

		public void Recall() {
			RecallEvents = true;
		}
	}
}
