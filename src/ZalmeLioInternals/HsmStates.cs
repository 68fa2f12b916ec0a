/*
 * Implements the internals of a hierarchical state machine. A State owns orthogonal Regions, and
 * each Region holds substates plus at most one active state, remembering the last one for history
 * pseudostates. Each State keeps its transitions sorted by signal. ProcessEvent hands an event to
 * the innermost active states first and passes it outward only when none of them consume it. A
 * firing transition exits states up to its scope, runs its action, then activates the target and
 * fills empty regions from initial transitions. EventRegister carries the current event, the defer
 * and recall flags, and the enter, exit and transition callbacks through this whole pass. States
 * must be created before transitions that name them, because the transition scope is resolved when
 * the transition is created.
 */
using System;

namespace ZalmeLioInternals
{
    /// <summary>
    /// Base for all states and pseudostates: every construction method throws, and only State
    /// overrides them.
    /// </summary>
    public class PseudoState : ZalmeLio.IState
    {
        protected PseudoState () { }

        public bool
            Active { get; protected set; }

        /// <summary>
        /// -1 marks an object that has no place in the state tree; State and the history
        /// pseudostates override it.
        /// </summary>
        public virtual int Depth { get { return -1; } }

        public string
            Name { get; protected set; }
        public string
            QualifiedName { get; protected set; }

        public virtual ZalmeLio.IState DeepHistory { get { return null; } }
        public virtual ZalmeLio.IState ShallowHistory { get { return null; } }
        public virtual State ScopeTargetContext { get { return null; } }

        /// <summary>
        /// Shorthand for region 0.
        /// </summary>
        public ZalmeLio.IState CreateState (string name, Action entryAction = null, Action exitAction = null)
        {
            return CreateState(0, name, entryAction, exitAction);
        }

        public virtual ZalmeLio.IState CreateState (int region, string name, Action entryAction = null, Action exitAction = null)
        {
            throw new InvalidOperationException("Cannot create a substate in " + Safe.Name(this));
        }

        public virtual void CreateTransition (int signal, Action transitionAction, Func<bool> guardCondition = null)
        {
            throw new InvalidOperationException("Cannot create a local transision in " + Safe.Name(this));
        }

        public virtual void CreateTransition (int signal, ZalmeLio.IState target, Action transitionAction = null, ZalmeLio.IState transitionScope = null, Func<bool> guardCondition = null)
        {
            throw new InvalidOperationException("Cannot create a state transition in " + Safe.Name(this));
        }

        public virtual void DeferEvent (int signal)
        {
            throw new InvalidOperationException("Cannot defer events in " + Safe.Name(this));
        }

        public virtual void SetInitialTransition (int region, ZalmeLio.IState target, Action transitionAction = null)
        {
            throw new InvalidOperationException("Cannot set initial transition for " + Safe.Name(this));
        }

        public virtual void ApplyActivation (EventRegister eventRegister)
        {
            throw new InvalidOperationException("Cannot apply activation for " + Safe.Name(this));
        }
    }

    /// <summary>
    /// Deep-history pseudostate of one State. Entering it restores the remembered active substate
    /// at every nested level.
    /// </summary>
    public class StateDeepHistory : PseudoState
    {
        private State
            _targetState = null;

        public StateDeepHistory (State targetState)
        {
            Active = false;
            Name = "H*";
            QualifiedName = Name;

            _targetState = targetState;
            if (_targetState != null) {
                // For example, a target named "Root.A" gives "Root.A.H*".
                QualifiedName = _targetState.QualifiedName + '.' + QualifiedName;
            }
        }

        // PseudoState System

        public override int Depth { get { return _targetState.Depth; } }
        /// <summary>
        /// The scope search treats the history pseudostate as its owning state.
        /// </summary>
        public override State ScopeTargetContext { get { return _targetState; } }

        public override void ApplyActivation (EventRegister eventRegister)
        {
            // Remembered states are placed into empty regions before activation. That way
            // StartInactiveSubstates finds them already set and does not use the initial
            // transitions for those regions.
            _targetState.ActivateDeepHistory(eventRegister);
            _targetState.ActivateInParentRegions(eventRegister);
        }
    }

    /// <summary>
    /// Shallow-history pseudostate: only the owning state's direct regions are restored, and deeper
    /// regions start from their initial transitions.
    /// </summary>
    public class StateShallowHistory : PseudoState
    {
        private State
            _targetState = null;

        public StateShallowHistory (State targetState)
        {
            Active = false;
            Name = "H";
            QualifiedName = Name;

            _targetState = targetState;
            if (_targetState != null) {
                QualifiedName = _targetState.QualifiedName + '.' + QualifiedName;
            }
        }

        // PseudoState System

        public override int Depth { get { return _targetState.Depth; } }
        public override State ScopeTargetContext { get { return _targetState; } }

        public override void ApplyActivation (EventRegister eventRegister)
        {
            // Restores only the first level, then enters the parent chain exactly as deep history
            // does.
            _targetState.ActivateShallowHistory(eventRegister);
            _targetState.ActivateInParentRegions(eventRegister);
        }
    }

    public class State : PseudoState
    {
        private Action
            _entryAction = null,
            _exitAction = null;

        private StateDeepHistory
            _deepHistory = null;

        private StateShallowHistory
            _shallowHistory = null;

        /// <summary>
        /// Sorted by ascending Signal, with equal signals kept in insertion order; stays null until
        /// the first transition is added.
        /// </summary>
        private IStateTransition[]
            _transition = null;

        /// <summary>
        /// Starts empty and grows by one region at a time through CreateState.
        /// </summary>
        private Region[]
            _region = null;

        public State () : this(null, string.Empty) { }
        public State (string name) : this(null, name) { }
        public State (Region parentRegion, string name, Action entryAction = null, Action exitAction = null)
        {
            Active = false;
            ParentRegion = parentRegion;
            Name = name;

            // ParentRegion is already assigned, so Superstate resolves here. A state "B" under "A"
            // gets the name "A.B".
            QualifiedName = name;
            if (Superstate != null) {
                QualifiedName = Superstate.QualifiedName + '.' + QualifiedName;
            }

            _entryAction = entryAction;
            _exitAction = exitAction;
            _region = new Region[0];
        }

        /// <summary>
        /// Region.Depth copies its parent state's depth, so the root is 0, its substates 1, and so
        /// on.
        /// </summary>
        public override int Depth { get { return (ParentRegion == null) ? 0 : ParentRegion.Depth + 1; } }

        /// <summary>
        /// Created on first access; later calls return the same object.
        /// </summary>
        public override ZalmeLio.IState DeepHistory
        {
            get {
                if (_deepHistory == null) {
                    _deepHistory = new StateDeepHistory(this);
                }
                return _deepHistory;
            }
        }

        public override ZalmeLio.IState ShallowHistory
        {
            get {
                if (_shallowHistory == null) {
                    _shallowHistory = new StateShallowHistory(this);
                }
                return _shallowHistory;
            }
        }

        public override State ScopeTargetContext { get { return this; } }

        public Region ParentRegion { get; protected set; }
        public State Superstate
        {
            get { return (ParentRegion == null) ? null : ParentRegion.ParentState; }
        }

        // PseudoState System

        public override ZalmeLio.IState CreateState (int region, string name, Action entryAction = null, Action exitAction = null)
        {
            // Resizing is allowed only when the index equals the current region count, so regions
            // are created in order. With one region, CreateState(1, ...) adds a second region,
            // while CreateState(2, ...) throws.
            Region parent = GetRegion(region, region == _region.Length);
            if (parent == null) {
                throw new IndexOutOfRangeException(string.Format("Region {0} is out of range. Region " +
                    "{1} should have at least one state in it.", region, _region.Length));
            }

            // The first state added to a region becomes that region's initial state unless one is
            // already set.
            return parent.Add(new State(parent, name, entryAction, exitAction));
        }

        public override void CreateTransition (int signal, Action transitionAction, Func<bool> guardCondition = null)
        {
            // A local transition has no target and no scope, so ProcessEvent only runs its action
            // and exits or enters nothing.
            TransitionAdd(new StateTransition(signal, this, null, null, transitionAction, guardCondition));
        }

        public override void CreateTransition (int signal, ZalmeLio.IState target, Action transitionAction = null,
            ZalmeLio.IState transitionScope = null, Func<bool> guardCondition = null)
        {
            if (transitionScope == null) {
                // The scope is resolved now, so source and target must already sit in the tree. A
                // null target throws.
                transitionScope = TransitionFindScope(this, target as PseudoState);
            }

            // When no common ancestor is found, no transition is added.
            if (transitionScope != null) {
                TransitionAdd(new StateTransition(signal, this, target as PseudoState,
                    transitionScope as State, transitionAction, guardCondition));
            }
        }

        public override void DeferEvent (int signal)
        {
            TransitionAdd(new StateTransitionDeferEvent(signal));
        }

        /// <summary>
        /// An index outside the existing regions is ignored; unlike CreateState, this never adds a
        /// region.
        /// </summary>
        public override void SetInitialTransition (int region, ZalmeLio.IState target, Action transitionAction)
        {
            Region parent = GetRegion(region);
            if (parent == null) {
                return;
            }

            parent.SetInitialTransition(target, transitionAction);
        }

        public override void ApplyActivation (EventRegister eventRegister)
        {
            ActivateInParentRegions(eventRegister);
        }

        /// <summary>
        /// Climbs from this state until it reaches a state whose superstate is superState, and
        /// returns that state's region, which is the region of superState holding this state. It
        /// returns null when superState is null or is not an ancestor.
        /// </summary>
        public Region FindParentRegionAt (State superState)
        {
            if (superState != null) {
                for (State state = this; state != null; state = state.Superstate) {
                    if (state.Superstate == superState) {
                        return state.ParentRegion;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns true when this state or an active descendant consumed the event.
        /// </summary>
        public bool ProcessEvent (EventRegister eventRegister)
        {
            StateTransition stateTransition = null;
            PseudoState target = null;
            bool processed = false;

            if (!Active) {
                return false;
            }

            // Every region's active state gets the event, even after another region has handled
            // it. If any of them does, this state's own transitions are skipped.
            foreach (Region region in _region) {
                if (region.ActiveState != null && region.ActiveState.ProcessEvent(eventRegister)) {
                    processed = true;
                }
            }
            if (processed) {
                return true;
            }

            ZalmeLio.HsmEvent executedEvent = eventRegister.Event;
            // Index of the first transition for this signal, or -1 when there is none.
            int findIndex = TransitionFindFirstIndex(executedEvent.Signal);

            while (findIndex >= 0) {
                // Defer entries record their limit and return false here, so the loop moves on to
                // the next entry.
                if (_transition[findIndex].Validate(eventRegister)) {
                    stateTransition = _transition[findIndex] as StateTransition;
                    // A guard that returns false lets the next transition with the same signal be
                    // tried.
                    if (stateTransition.Evaluate()) {
                        // Handle Deep-Shallow History
                        if ((target = stateTransition.Target) != null) {
                            // A self-transition does not request recall of queued events; any
                            // other target does.
                            if (target != this) {
                                eventRegister.Recall();
                            }
                            eventRegister.NotifyStateTransition(this, target);

                            // Determine transition scope and exit states
                            if (stateTransition.TransitionScopeState != null) {
                                // Exits are chosen in this order. If the scope region is known,
                                // only that region of the scope is exited, and orthogonal sibling
                                // regions stay active. Otherwise every substate of the scope is
                                // exited. With no scope state, the whole machine is exited from
                                // its root. After the exits come the action and then entry, in
                                // that order.
                                if (stateTransition.TransitionScopeRegion != null) {
                                    stateTransition.TransitionScopeRegion.Deactivate(eventRegister);
                                }
                                else {
                                    stateTransition.TransitionScopeState.DeactivateSubstates(eventRegister);
                                }
                            }
                            else {
                                (eventRegister.Caller.Root as State).Deactivate(eventRegister);
                            }

                            // Execute the state transition
                            stateTransition.Invoke();

                            // Iterate recursively down orthogonal regions
                            target.ApplyActivation(eventRegister);
                            // The activation above enters the target's ancestors and runs initial
                            // transitions in its regions.
                            return true;
                        }

                        // Local transitions
                        stateTransition.Invoke();
                        return true;
                    }
                }
                // Once a signal's candidates are used up, the event counts as handled only when it
                // was deferred; otherwise enclosing states get it.
                if (++findIndex >= _transition.Length || _transition[findIndex].Signal != executedEvent.Signal) {
                    return eventRegister.DeferMax >= 0;
                }
            }
            return false;
        }

        // PseudoState Networking

        public void StartInactiveSubstates (EventRegister eventRegister)
        {
            // Enters this state if it is inactive (notification first, then the entry action),
            // then recurses into every region. Empty regions take their initial transition, and
            // active ones pass the call down so inactive descendants get entered.
            if (!Active) {
                Active = true;
                eventRegister.NotifyStateEnter(this);
                if (_entryAction != null) {
                    _entryAction();
                }
            }

            foreach (Region region in _region) {
                region.StartInactiveSubstates(eventRegister);
            }
        }

        /// <summary>
        /// Fills only empty regions, using their LastState, and recurses into what it restores.
        /// Regions never active stay empty and later start from their initial transition. Nothing
        /// is entered here; entry happens in StartInactiveSubstates.
        /// </summary>
        public void ActivateDeepHistory (EventRegister eventRegister)
        {
            foreach (Region region in _region) {
                if (region.ActiveState == null) {
                    region.ActiveState = region.LastState;
                    if (region.ActiveState != null) {
                        region.ActiveState.ActivateDeepHistory(eventRegister);
                    }
                }
            }
        }

        public void ActivateShallowHistory (EventRegister eventRegister)
        {
            foreach (Region region in _region) {
                if (region.ActiveState == null) {
                    region.ActiveState = region.LastState;
                }
            }
        }

        /// <summary>
        /// When this state is inactive, it climbs the parent regions and places the state being
        /// climbed from as the active state of each empty one. It stops at the first region that
        /// already has an active state, or at the root's region, and then starts that region.
        /// Starting there enters the chain top-down. For example, with C in B in active root A,
        /// where B was exited, C and then B are placed, and A's region then enters B and C.
        /// </summary>
        public void ActivateInParentRegions (EventRegister eventRegister)
        {
            if (Active) {
                StartInactiveSubstates(eventRegister);
            }
            else {
                State substate = this;
                Region parentRegion = ParentRegion;

                while (parentRegion != null) {
                    if (parentRegion.ActiveState == null) {
                        parentRegion.ActiveState = substate;
                        substate = parentRegion.ParentState;
                        if (substate.ParentRegion != null) {
                            parentRegion = substate.ParentRegion;
                            continue;
                        }
                    }
                    parentRegion.StartInactiveSubstates(eventRegister);
                    break;
                }
            }
        }

        /// <summary>
        /// Exit order runs innermost substates first, then the notification for this state, then
        /// its exit action. Clearing the parent region's ActiveState leaves LastState in place for
        /// history.
        /// </summary>
        public void Deactivate (EventRegister eventRegister)
        {
            DeactivateSubstates(eventRegister);
            eventRegister.NotifyStateExit(this);

            Active = false;
            if (ParentRegion != null) {
                ParentRegion.ActiveState = null;
            }

            if (_exitAction != null) {
                _exitAction();
            }
        }

        public void DeactivateSubstates (EventRegister eventRegister)
        {
            foreach (Region region in _region) {
                if (region.ActiveState != null) {
                    region.Deactivate(eventRegister);
                }
            }
        }

        /// <summary>
        /// The array is rebuilt with one extra slot. The new entry goes after all entries with an
        /// equal or lower signal, so earlier-registered transitions for a signal are tried first.
        /// For example, signals [1, 3, 3, 5] plus a new 3 give [1, 3, 3, 3(new), 5].
        /// </summary>
        private void TransitionAdd (IStateTransition transition)
        {
            IStateTransition[] copyFrom = _transition;
            int writeIndex = 0,
                readIndex = 0,
                length = copyFrom == null ? 0 : copyFrom.Length;

            _transition = new IStateTransition[length + 1];

            while (readIndex < length) {
                if (copyFrom[readIndex].Signal > transition.Signal) {
                    break;
                }
                _transition[writeIndex++] = copyFrom[readIndex++];
            }

            _transition[writeIndex++] = transition;

            while (readIndex < length) {
                _transition[writeIndex++] = copyFrom[readIndex++];
            }
        }

        /// <summary>
        /// This is a lower-bound binary search for the first index whose Signal is at least the
        /// given signal, returned only if it matches exactly. For example, for [1, 3, 3, 5] and 3:
        /// mid 1 has 3 so high becomes 1, then mid 0 has 1 so low becomes 1, and the result is 1.
        /// </summary>
        private int TransitionFindFirstIndex (int signal)
        {
            if (_transition != null) {
                int low = 0,
                    high = _transition.Length - 1,
                    midpoint = 0;

                while (low < high) {
                    midpoint = low + ((high - low) >> 1);
                    if (_transition[midpoint].Signal < signal) {
                        low = midpoint + 1;
                    }
                    else {
                        high = midpoint;
                    }
                }

                if (high == low && _transition[low].Signal == signal) {
                    return low;
                }
            }
            return -1;
        }

        private State TransitionFindScope (State source, PseudoState target)
        {
            if (target == null) {
                throw new InvalidOperationException(string.Format(
                    "Cannot Transition from {0} to a null state.", Safe.Name(source)));
            }

            State targetScope = target.ScopeTargetContext,
                  sourceScope = source.Superstate,
                  targetParent = targetScope.Superstate,
                  scopeTarget, scopeSource;

            // Fast paths. If source and target are siblings, the shared superstate is the scope,
            // and they must share its region. If the target is the source's superstate, that state
            // is the scope. If the source is the target's parent, the source is the scope.
            if (sourceScope == targetParent) {
                AssertParentRegion(source, targetScope);
                return sourceScope;
            }
            else if (sourceScope == targetScope) {
                return sourceScope;
            }
            else if (source == targetParent) {
                return targetParent;
            }

            sourceScope = source;
            targetParent = targetScope;
            scopeSource = sourceScope;
            scopeTarget = targetParent;

            // Search for a lowest common ancestor between the source and target states.
            // First search is across superstates, second is within superstates. Superstates
            // that share a deeper ancestor before their lowest common will return null.
            // For example, given states A1 to A3 that are nested in parent A, that have one
            // substate each B1 to B3, which are nested in parent B, the pairings below will
            // result in the following scopes:
            // 
            // [A1-B2] => _null_    :: A1 and B2 do not share a superstate
            // [A1-B1] => A         :: A is the lowest common ancestor
            // [B2-A1] => _null_    :: Deeper ancestors between pairings cause lowest common
            //                         ancestor to be null (by design)
            // [A1-B3] => B         :: B is the lowest common ancestor
            // [A2-B1] => A         :: A is the lowest common ancestor

            while (sourceScope != null) {
                for (; targetParent != null; targetParent = targetParent.Superstate) {
                    if (sourceScope == targetParent) {
                        // The branches below the common ancestor on each path must lie in the same
                        // region of it. The check is skipped when the ancestor is the source
                        // itself or the target's own scope state.
                        if (scopeSource != sourceScope && scopeTarget != targetParent)
                            AssertParentRegion(scopeSource, scopeTarget);
                        return sourceScope;
                    }
                    scopeTarget = targetParent;
                }
                scopeSource = sourceScope;
                sourceScope = sourceScope.Superstate;
                scopeTarget = targetParent = targetScope;
            }
            return null;
        }

        private void AssertParentRegion (State source, State target)
        {
            if (source.ParentRegion != target.ParentRegion) {
                // Reached when the two paths lie in different orthogonal regions of the same
                // state.
                throw new InvalidOperationException("Transitions cannot traverse the regions of an orthogonal state.");
            }
        }

        /// <summary>
        /// With resizing allowed, exactly one region is added, so the lookup only works when the
        /// index equals the current count.
        /// </summary>
        private Region GetRegion (int index, bool allowResize = false)
        {
            // If greater than the clusuive index range, requiring resize.
            if (index >= _region.Length) {
                if (!allowResize) {
                    return null;
                }
                AddRegions(1);
                return _region[index];
            }

            // Can't be less than 0
            if (index < 0) {
                return null;
            }

            // Otherwise, we're within range.
            return _region[index];
        }

        private void AddRegions (int regionCount)
        {
            // Add new regions to the end of the list.
            if (regionCount > 0) {
                Region[] copyFrom = _region;
                int length = copyFrom.Length + regionCount;
                _region = new Region[length];
                copyFrom.CopyTo(_region, 0);

                for (int i = copyFrom.Length; i < length; ++i) {
                    // Each new region records this state and its own index.
                    _region[i] = new Region(this, i);
                }
            }
        }
    }

    /// <summary>
    /// The per-machine context threaded through event processing. Set resets the per-event fields
    /// before each event.
    /// </summary>
    public class EventRegister
    {
        public Action<ZalmeLio.IState>
            stateEnterDelegate = null;
        public Action<ZalmeLio.IState>
            stateExitDelegate = null;
        public Action<ZalmeLio.IState, ZalmeLio.IState>
            stateTransitionDelegate = null;

        public EventRegister (ZalmeLio.Hsm caller)
        {
            Caller = caller;
            Set(null);
        }

        // State Data

        public ZalmeLio.Hsm Caller { get; private set; }
        public ZalmeLio.HsmEvent Event { get; private set; }
        public int DeferMax { get; private set; }
        public bool RecallEvents { get; private set; }

        // Event Methods

        public void NotifyStateEnter (ZalmeLio.IState state)
        {
            if (stateEnterDelegate != null) {
                stateEnterDelegate(state);
            }
        }

        public void NotifyStateExit (ZalmeLio.IState state)
        {
            if (stateExitDelegate != null) {
                stateExitDelegate(state);
            }
        }

        public void NotifyStateTransition (ZalmeLio.IState source, ZalmeLio.IState target)
        {
            if (stateTransitionDelegate != null) {
                stateTransitionDelegate(source, target);
            }
        }

        /// <summary>
        /// A DeferMax of -1 means nothing has deferred the current event.
        /// </summary>
        public void Set (ZalmeLio.HsmEvent hsmEvent)
        {
            Event = hsmEvent;
            DeferMax = -1;
            RecallEvents = false;
        }

        public void Defer (int deferMax)
        {
            // For deferred events, record the lowest deferMax value that we query
            // for events in the event queue. We do this such that if a deeper state
            // defers events, we aren't unintentionally popping events further in the 
            // queue than we meant to.

            if (DeferMax < 0) {
                // Only the first call after Set takes effect, and negative limits become 0. For
                // example, Defer(3) followed by Defer(1) keeps 3.
                DeferMax = UnityEngine.Mathf.Max(deferMax, 0);
            }
        }

        public void Recall ()
        {
            // ProcessEvent sets this flag on every transition whose target is a different state.
            RecallEvents = true;
        }
    }

    /// <summary>
    /// One orthogonal region of a state. It holds the substates, the initial transition and the
    /// active state, and it remembers the last active state for history.
    /// </summary>
    public class Region
    {
        public State[]
            substates = null;

        public Action
            initialTransitionAction = null;
        public State
            initialTransitionState = null;

        private State
            _activeState = null,
            _lastState = null;

        public Region () : this(null, -1) { }
        public Region (State parentState, int regionIndex)
        {
            ParentState = parentState;
            RegionIndex = regionIndex;
            Depth = parentState.Depth;
            substates = new State[0];
        }

        public State ParentState { get; private set; }
        public int RegionIndex { get; private set; }
        public int Depth { get; private set; }

        public State ActiveState
        {
            get { return _activeState; }
            set
            {
                // Assigning null keeps _lastState, which is what the history pseudostates restore
                // from.
                _activeState = value;
                if (_activeState != null) {
                    _lastState = _activeState;
                }
            }
        }
        public State LastState { get { return _lastState; } }

        public void Deactivate (EventRegister eventRegister)
        {
            if (ActiveState != null) {
                ActiveState.Deactivate(eventRegister);
                ActiveState = null;
            }
        }

        /// <summary>
        /// An empty region runs its initial action before the initial state is entered. A region
        /// with no initial state throws.
        /// </summary>
        public void StartInactiveSubstates (EventRegister eventRegister)
        {
            if (ActiveState == null) {
                if (initialTransitionState == null) {
                    throw new InvalidOperationException("No initial transition state defined for " + Safe.Name(this));
                }

                if (initialTransitionAction != null) {
                    initialTransitionAction();
                }

                ActiveState = initialTransitionState;
            }
            ActiveState.StartInactiveSubstates(eventRegister);
        }

        public void SetInitialTransition (ZalmeLio.IState target, Action transitionAction)
        {
            // A target that is not a State is stored as null.
            initialTransitionState = target as State;
            initialTransitionAction = transitionAction;
        }

        /// <summary>
        /// Appends by rebuilding the array, one state longer each time.
        /// </summary>
        public State Add (State state)
        {
            int length = 1;
            ZalmeLio.IState[] copyFrom = substates;

            if (initialTransitionState == null) {
                initialTransitionState = state;
            }

            length += substates.Length;
            substates = new State[length];
            copyFrom.CopyTo(substates, 0);
            substates[length - 1] = state;

            return state;
        }
    }

    /// <summary>
    /// Builds readable names for exception messages, tolerating null and parentless objects.
    /// </summary>
    public class Safe
    {
        public static string Name (ZalmeLio.IState state)
        {
            return (state == null) ? "null state" : state.QualifiedName;
        }
        public static string Name (Region region)
        {
            if (region == null) {
                return "null region";
            }
            else if (region.ParentState == null) {
                return "orphan region";
            }

            // For example, region 1 of "Root.A" prints as "Root.A[1]".
            return string.Format("{0}[{1}]", region.ParentState.QualifiedName, region.RegionIndex);
        }
    }

    /// <summary>
    /// A transition-list entry that never fires. Validate records the signal's defer limit on the
    /// register and returns false, so ProcessEvent reports the event handled once that signal's
    /// entries run out.
    /// </summary>
    public class StateTransitionDeferEvent : IStateTransition
    {
        private int _deferMax;

        public StateTransitionDeferEvent (int signal)
        {
            Signal = signal;
            _deferMax = EventSignal.DeferMax(signal);
        }

        // IStateTransition System

        public int Signal { get; protected set; }

        public bool Validate (EventRegister eventRegister)
        {
            eventRegister.Defer(_deferMax);
            return false;
        }
    }

    public class StateTransition : IStateTransition
    {
        public StateTransition ()
            : this(0, null, null, null, null, null) { }

        public StateTransition (int signal, State source, PseudoState target, State transitionScope, Action action, Func<bool> guardCondition)
        {
            Signal = signal;
            Action = action;

            Source = source;
            Target = target;
            TransitionScopeState = transitionScope;
            // This is null for local transitions and whenever the scope is not a strict ancestor
            // of the source, for example when the scope is the source itself. In that case
            // ProcessEvent exits all of the scope's substates.
            TransitionScopeRegion = source.FindParentRegionAt(transitionScope);

            GuardCondition = guardCondition;
        }

        // IStateTransition System

        public int Signal { get; protected set; }
        public Action Action { get; protected set; }

        public State Source { get; protected set; }
        public PseudoState Target { get; protected set; }

        public State TransitionScopeState { get; protected set; }
        public Region TransitionScopeRegion { get; protected set; }

        public Func<bool> GuardCondition { get; protected set; }

        /// <summary>
        /// A transition with no guard always passes.
        /// </summary>
        public bool Evaluate ()
        {
            if (GuardCondition != null) {
                return GuardCondition();
            }
            return true;
        }

        public void Invoke ()
        {
            if (Action != null) {
                Action();
            }
        }

        /// <summary>
        /// Ordinary transitions always pass this step; only their guard in Evaluate can reject
        /// them.
        /// </summary>
        public bool Validate (EventRegister eventRegister)
        {
            return true;
        }
    }
}
