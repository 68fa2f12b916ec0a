using bbHsmFramework;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;


// History doesn't need a source ancestor because it only ever points to its parent state.
// Transition and history pseudo states don't need to maintain parent regions like states
// because state transitions always associate their pseudo states with states.

namespace bbHsmFrameworkInternals {
	/// <summary>
	/// A node of the hierarchy: owns its regions and a transition table kept sorted by signal, and
	/// tracks whether it is currently entered.
	/// </summary>
	public class State : PseudoState {

		Action _entryAction;
		Action _exitAction;

		StateDeepHistory _deepHistory;
		StateShallowHistory _shallowHistory;

		IStateTransition[] _transition;
		Region[] _region;

		public State() : this(null, string.Empty) {}

		public State(string name) : this(null, name) {}

		public State(Region parentRegion, string name, Action entryAction = null, Action exitAction = null) {
			Active = false;
			ParentRegion = parentRegion;
			Name = name;
			// The qualified name is fixed at construction, so a state built without a parent
			// region keeps its bare name.
			QualifiedName = name;
			if (Superstate != null)
				QualifiedName = Superstate.QualifiedName + '.' + QualifiedName;
			_entryAction = entryAction;
			_exitAction = exitAction;
			_region = new Region[0];
		}

		public override int Depth {
			[DebuggerStepThrough]
			get {
				if (ParentRegion == null)
					return 0;
				return ParentRegion.Depth + 1;
			}
		}

		public override IState DeepHistory {
			[DebuggerStepThrough]
			get {
				// History pseudo states are created on first request and then reused, so every
				// lookup returns the same object.
				if (_deepHistory == null)
					_deepHistory = new StateDeepHistory(this);
				return _deepHistory;
			}
		}

		public override IState ShallowHistory {
			[DebuggerStepThrough]
			get {
				if (_shallowHistory == null)
					_shallowHistory = new StateShallowHistory(this);
				return _shallowHistory;
			}
		}

		public override State ScopeTargetContext {
			[DebuggerStepThrough]
			get {
				return this;
			}
		}

		/// <summary>
		/// Parent region of this state.
		/// </summary>
		public Region ParentRegion {
			get;
			protected set;
		}

		/// <summary>
		/// Direct ancestor of this state (i.e. parent state of the parent region)
		/// </summary>
		public State Superstate {
			[DebuggerStepThrough]
			get {
				if (ParentRegion == null)
					return null;
				return ParentRegion.ParentState;
			}
		}

		public override IState CreateState(int region, string name, Action entryAction = null, Action exitAction = null) {
			// Only region 0 may be allocated on demand, and only one region is ever appended; any
			// other index past the end yields null and throws below.
			Region _region = GetRegion(region, region == 0);
			if (_region == null) {
				throw new IndexOutOfRangeException(string.Format("Region {0} is out of range. Allocate more regions with AddRegions", region));
			}
			return _region.Add(new State(_region, name, entryAction, exitAction));
		}

		public override void CreateTransition(int signal, Action transitionAction, Func<bool> guardCondition = null) {
			TransitionAdd(new StateTransition(signal, this, null, null, transitionAction, guardCondition));
		}

		public override void CreateTransition(int signal, IState target, Action transitionAction = null, IState transitionScope = null, Func<bool> guardCondition = null) {
			// Define transition scope if it is not given.
			if (transitionScope == null) {
				// Scope is resolved once here, when the transition is built, not when the event
				// arrives.
				transitionScope = TransitionFindScope(this, target as PseudoState);
			}

			// The scope is null only when neither state has an ancestor, and in that case the
			// transition is not registered.
			if (transitionScope != null) {
				TransitionAdd(new StateTransition(signal, this, target as PseudoState, transitionScope as State, transitionAction, guardCondition));
			}
		}

		public override void DeferEvent(int signal) {
			// A defer entry is stored under its signal like any transition, so a state can hold
			// both a defer and real transitions for one signal.
			TransitionAdd(new StateTransitionDeferEvent(signal));
		}

		public override void SetInitialTransition(int region, IState target, Action transitionAction) {
			Region _region = GetRegion(region);
			if (_region == null) {
				return;
			}
			_region.SetInitialTransition(target, transitionAction);
		}

		public override void ApplyActivation(EventRegister eventRegister) {
			// Entering a target climbs to the first active or rootless ancestor, so its ancestors
			// are entered outermost first.
			ActivateInParentRegions(eventRegister);
		}

		public bool ProcessEvent(EventRegister eventRegister) {
			if (!Active)
				return false;

			// Substates get the event first, so an inner transition overrides one on an enclosing
			// state.
			foreach (Region subRegion in _region) {
				if (subRegion.ActiveState != null && subRegion.ActiveState.ProcessEvent(eventRegister)) {
					return true;
				}
			}

			HsmEvent currentEvent = eventRegister.Event;
			int tIndex = TransitionFindFirstIndex(currentEvent.Signal);

			while (tIndex >= 0) {

				// Defer entries record their limit and return false, so the scan moves on to later
				// entries with the same signal.
				if (_transition[tIndex].Validate(eventRegister)) {

					// __Transition Execution__
					StateTransition transition = _transition[tIndex] as StateTransition;
					// A false guard lets the next entry with this signal be tried.
					if (transition.Evaluate()) {
						PseudoState transitionTarget = transition.Target;
						// Transition to target state
						if (transitionTarget != null) {
							// Save any deferred events until after transition
							if (transitionTarget != this)
								eventRegister.Recall();
							
							// __Transition Phase__
							// Exit
							eventRegister.NotifyStateTransition(this, transitionTarget);
							// A null scope means the source and target share no ancestor, so the
							// whole machine is exited from the root.
							if (transition.TransitionScope != null)
								transition.TransitionScope.DeactivateSubstates(eventRegister);
							else
								((State)(eventRegister.Caller.Root)).Deactivate(eventRegister);

							// Transition
							transition.Invoke();

							// Enter
							transitionTarget.ApplyActivation(eventRegister);
							
							// Event was consumed by transition
							return true;
						}
						// Transition without a target
						else {
							// Invoke configured behaviour
							transition.Invoke();
							
							// Event was consumed by transition
							return true;
						}
					}
				}

				// Once every entry for the signal has been tried without a transition firing, the
				// event is left for enclosing states unless this state deferred it.
				if (++tIndex >= _transition.Length || _transition[tIndex].Signal != currentEvent.Signal) {
					return eventRegister.DeferMax >= 0;
				}
			}

			// Event not consumed
			return false;
		}

		public void StartInactiveSubstates(EventRegister eventRegister) {
			if (!Active) {
				Active = true;
				eventRegister.NotifyStateEnter(this);
				if (_entryAction != null)
					_entryAction();
			}
			// Subregions are started even when this state was already active, which fills regions
			// that history left empty.
			foreach (Region subRegion in _region) {
				subRegion.StartInactiveSubstates(eventRegister);
			}
		}

		public void ActivateDeepHistory(EventRegister eventRegister) {
			foreach (Region subRegion in _region) {
				if (subRegion.ActiveState == null) {
					// A region with no previous state stays empty here, and a later
					// StartInactiveSubstates falls back to its initial transition.
					subRegion.ActiveState = subRegion.LastState;
					if (subRegion.ActiveState != null)
						subRegion.ActiveState.ActivateDeepHistory(eventRegister);
				}
			}
		}

		public void ActivateShallowHistory(EventRegister eventRegister) {
			foreach (Region subRegion in _region) {
				// Only the direct substates are restored; deeper regions start from their initial
				// transitions.
				if (subRegion.ActiveState == null)
					subRegion.ActiveState = subRegion.LastState;
			}
		}

		public void ActivateInParentRegions(EventRegister eventRegister) {
			if (Active) {
				StartInactiveSubstates(eventRegister);
				return;
			}

			State state = this;

			Region region = ParentRegion;

			while (region != null) {

				if (region.ActiveState == null) {

					// The region's ActiveState setter also records this state as its LastState.
					region.ActiveState = state;

					state = region.ParentState;

					// The root has no parent region, so the climb stops there and starts from that
					// region.
					if (state.ParentRegion != null) {
						region = state.ParentRegion;
						continue;
					}
				}

				// From this region down, inactive states are entered and empty regions are filled
				// by history or initial transitions.
				region.StartInactiveSubstates(eventRegister);
				
				break;
			}
		}

		public void Deactivate(EventRegister eventRegister) {
			// Substates are exited before this state, innermost first.
			DeactivateSubstates(eventRegister);
			eventRegister.NotifyStateExit(this);
			
			Active = false;

			if (ParentRegion != null) {
				// Only ActiveState is cleared; LastState keeps this state for history.
				ParentRegion.ActiveState = null;
			}
			
			// The exit action runs after Active is false and the region is cleared.
			if (_exitAction != null)
				_exitAction();
		}

		public void DeactivateSubstates(EventRegister eventRegister) {
			foreach (Region subRegion in _region) {
				if (subRegion.ActiveState != null)
					subRegion.ActiveState.Deactivate(eventRegister);
			}
		}

		private void TransitionAdd(IStateTransition transition) {
			IStateTransition[] transitionOld = _transition;
			int iter = 0;
			int index = 0;
			int count = transitionOld == null ? 0 : transitionOld.Length;

			// Alloc memory for the new array.
			_transition = new IStateTransition[count + 1];

			// Copy the transitions which preceed the insert.
			while (index < count) {
				// Strict greater-than places a new entry after existing ones with the same signal,
				// so entries are tried in the order they were added.
				if (transitionOld[index].Signal > transition.Signal) {
					break;
				}
				_transition[iter++] = transitionOld[index++];
			}
			_transition[iter++] = transition;
			while (index < count) {
				_transition[iter++] = transitionOld[index++];
			}
		}

		// Returns the first index of signal, or -1 if it is not present.
		// Precondition: _transition is sorted in ascending order by Signal
		// Postcondition: _transitions[i].Signal <= _transitions[i + 1].Signal
		private int TransitionFindFirstIndex(int signal) {
			if (_transition == null)
				return -1;
			
			int lo = 0;
			int hi = _transition.Length - 1;
			int mid = 0;

			// If lo == hi then we've found the first index of signal or signal does not exist.
			while(lo < hi) {
				// Halving the gap instead of summing lo and hi keeps the midpoint from
				// overflowing.
				mid = lo + ((hi - lo) >> 1);
				if (_transition[mid].Signal < signal) {
					lo = mid + 1;
				}
				else {
					// Keeping mid as the upper bound when it matches makes the search settle on
					// the leftmost equal signal.
					hi = mid;
				}
			}

			// Check if lo corresponds to signal (then return lo) or signal doesn't exist (then return -1).
			return ((lo != hi) || (_transition[lo].Signal != signal)) ? -1 : lo;
		}

		// The transition scope is the closest compound state that contains both the transition source and target
		//   and is also an ancestor of one of those two states.
		//   Two common cases are internal and self transitions. Self-transitions cause the source state to exit and reenter.
		//   External(Local) transitions do not cause the source state to exit and reenter.
		//   Source and target are self-transitions when they are the same state
		//   Source and target are local transitions when either source is an ancestor of target, or the reverse.
		//   Orthogonal local transitions are not allowed since the state would not be entirely entered or exited.
		//   See: http://www.uml-diagrams.org/transition.html
		//   See: http://en.wikipedia.org/wiki/UML_state_machine#UML_transitions
		//   See: http://www.itemis.com/en/yakindu/state-machine/documentation/user-guide/sct_transitions/
		// TransitionScope Examples below. Source is specified with (). Target is specified with [].
		// (A)[B]		= A
		// [B](A)		= A
		// [A](B)		= A (self-transition)
		// (A)(B)[B]	= A
		// (A(B))[B]	= A
		// (A[B](B))	= B
		// (A[B(B)])	= A (this example is invalid in the current implementation)
		State TransitionFindScope(State source, PseudoState target) {
			if (target == null) {
				throw new InvalidOperationException(string.Format(
					"Cannot Transition from {0} to a null state.", Safe.Name(source)));
			}

			// History pseudo states are transition points that resolve to their parents.
			State targetState = target.ScopeTargetContext;

			// If one is the parent of the other then this must be a local transitions, return the parent.
			State sourceAncestor = source.Superstate;
			State targetAncestor = targetState.Superstate;

			// (A)[B] = A
			if (sourceAncestor == targetAncestor) {
				// Siblings in different regions of the same parent cannot be connected by a
				// transition.
				AssertParentRegion(source, targetState);
				return sourceAncestor;
			}

			// (A)[A] = A (i.e. self-transition)
			if (sourceAncestor == targetState) {
				return sourceAncestor;
			}

			// [A](A) = A
			if (source == targetAncestor) {
				return targetAncestor;
			}

			// Intermediaries
			sourceAncestor = source;
			targetAncestor = targetState;

			// Current outward surface
			State sourceParent = sourceAncestor;
			State targetParent = targetAncestor;

			// Follow the chain of ancestors up to the root.
			while (sourceAncestor != null) {
				// Find the shared ancestor by traversing source_0 -> ancestor(source_0) -> ... -> root below
				// source_0 -> ... -> target_0 -> ancestor(target_0) -> ... -> root -> null, -> source_0 -> ... -> target_0 -> null.
				for (; targetAncestor != null; targetAncestor = targetAncestor.Superstate) {
					// Found shared ancestor
					if (sourceAncestor == targetAncestor) {
						// (A)[A(B)] or (A(B))[A] = A (local transition)
						// (A(B))[A(A(B))] = A[B]
						if (sourceParent != sourceAncestor && targetParent != targetAncestor)
							AssertParentRegion(sourceParent, targetParent);
						return sourceAncestor;
					}
					// Traverse outward surface of target path
					targetParent = targetAncestor;
				}
				// Traverse outward surface of source path
				sourceParent = sourceAncestor;
				// Next step up the path
				sourceAncestor = sourceAncestor.Superstate;
				// Reset the target path
				targetParent = targetAncestor = targetState;
			}

			// This shouldn't happen, but have to appease compiler
			return null;
		}

		void AssertParentRegion(State source, State target) {
			if (source.ParentRegion != target.ParentRegion) {
				throw new InvalidOperationException("Transitions cannot traverse the regions of an orthogonal state.");
			}
		}

		Region GetRegion(int index, bool allowResize = false) {
			if (index >= _region.Length) {
				if (!allowResize)
					return null;
				AddRegions(1);
				return _region[index];
			}
			if (index < 0)
				return null;
			return _region[index];
		}

		void AddRegions(int regionCount) {
			if (regionCount <= 0)
				return;

			Region[] regionsOld = _region;
			int allocCount = regionsOld.Length + regionCount;
			// Existing regions keep their indices; new ones are numbered from the old length.
			_region = new Region[allocCount];
			regionsOld.CopyTo(_region, 0);

			for (int iter = regionsOld.Length; iter < allocCount; ++iter) {
				_region[iter] = new Region(this, iter);
			}
		}
	}
}
