/*
 * Runs hierarchical state machines with a queued, run-to-completion event loop. Each Hsm owns a
 * root State and an EventRegister holding the event being handled and its outcome. Posting adds an
 * HsmEvent to a list queue and processes it at once, unless another event is in progress, in which
 * case the running loop picks it up. Deferred events wait in a second list until a handler recalls
 * them. Start puts the machine in a static list that Broadcast sends to, and Stop removes it.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using ZalmeLioInternals;
using UnityEngine;

namespace ZalmeLio
{
	public class Hsm
	{
		/// <summary>
		/// Signal ids come from EventSignal.Define; these three pass deferMax 0.
		/// </summary>
		public abstract class Signal : EventSignal
		{
			protected Signal() {}

			// Use the 'None' value when this HSM is to contain no signals.
			public static readonly int None = 0;

			// Defining data for the update signals.  The first (required) parameter is the signal name.  The second optional parameter is the 'deferMax'.  This is
			// the number of events of this type that may be held in the 'deferred' queue.
			public static readonly int FixedUpdate = EventSignal.Define("FixedUpdate", 0);
			public static readonly int LateUpdate = EventSignal.Define("LateUpdate", 0);
			public static readonly int Update = EventSignal.Define("Update", 0);
		}

		#region Constructors
		public Hsm() : this("_root")
		{
			
		}
		#endregion Constructors

		#region Fields
		protected State _root;

		protected EventRegister _eventRegister;

		protected List<HsmEvent>
			_eventQueue = new List<HsmEvent>(),
			_eventQueueDeferred = new List<HsmEvent>();
		#endregion Fields

		public Hsm(string name)
		{
			_root = new State(name);
			_eventRegister = new EventRegister(this);
		}

		#region Statics
		/// <summary>
		/// Machines between Start and Stop; Broadcast targets these.
		/// </summary>
		protected static List<Hsm> _all = new List<Hsm>();
		
		public static void Broadcast(int signal)
		{
			// Iterates a copy, so handlers that start or stop machines during a broadcast do not
			// disturb the loop.
			foreach(Hsm hsm in _all.ToList())
			{
				hsm.PostFiFo(new HsmEvent(signal));
			}
		}

		public static void Broadcast <TEventArg> (int signal, TEventArg eventArg)
		{
			foreach(Hsm hsm in _all.ToList())
			{
				hsm.PostFiFo(new HsmEvent<TEventArg>(signal, eventArg));
			}
		}
		#endregion Statics

		#region Properties
		public bool Active
		{
			get
			{
				return _root.Active;
			}
		}

		public IState Root
		{
			get
			{
				return _root;
			}
		}

		public HsmEvent CurrentEvent
		{
			get
			{
				return _eventRegister.Event;
			}
		}
		#endregion Properties

		#region Methods
		public void Post(int signal)
		{
			PostFiFo(new HsmEvent(signal));
		}

		public void Post <TEventArg> (int signal, TEventArg eventArg)
		{
			PostFiFo(new HsmEvent<TEventArg>(signal, eventArg));
		}

		public void PostFiFo(int signal)
		{
			PostFiFo(new HsmEvent(signal));
		}

		public void PostFiFo <TEventArg> (int signal, TEventArg eventArg)
		{
			PostFiFo(new HsmEvent<TEventArg>(signal, eventArg));
		}

		public void PostLiFo(int signal)
		{
			PostLiFo(new HsmEvent(signal));
		}

		public void PostLiFo <TEventArg> (int signal, TEventArg eventArg)
		{
			PostLiFo(new HsmEvent<TEventArg>(signal, eventArg));
		}

		/// <summary>
		/// Logs every enter, exit and transition through Debug.Log.
		/// </summary>
		public void SetVerbose()
		{
			SubscribeStateEnter(LogEnter);
			SubscribeStateExit(LogExit);
			SubscribeStateTransition(LogTransition);
		}

		/// <summary>
		/// Registers only once, so repeated Start calls don't duplicate broadcasts.
		/// </summary>
		public void Start()
		{
			if(!_all.Contains(this))
				_all.Add(this);
			
			_root.StartInactiveSubstates(_eventRegister);
		}

		public void Stop()
		{
			_root.Deactivate(_eventRegister);
			_all.Remove(this);
		}

		public void SubscribeStateEnter(Action<IState> listener)
		{
			_eventRegister.stateEnterDelegate += listener;
		}

		public void SubscribeStateExit(Action<IState> listener)
		{
			_eventRegister.stateExitDelegate += listener;
		}

		public void SubscribeStateTransition(Action<IState,IState> listener)
		{
			_eventRegister.stateTransitionDelegate += listener;
		}

		public void UnsubscribeStateEnter(Action<IState> listener)
		{
			_eventRegister.stateEnterDelegate -= listener;
		}

		public void UnsubscribeStateExit(Action<IState> listener)
		{
			_eventRegister.stateExitDelegate -= listener;
		}

		public void UnsubscribeStateTransition(Action<IState,IState> listener)
		{
			_eventRegister.stateTransitionDelegate -= listener;
		}
		#endregion Methods

		#region Privates

		void LogEnter(IState state)
		{
			Debug.Log("Entering " + state.QualifiedName);
		}

		void LogExit(IState state)
		{
			Debug.Log("Exiting " + state.QualifiedName);
		}

		void LogTransition(IState fromState, IState toState)
		{
			Debug.Log(string.Format("Transitioning from {0} to {1}", fromState.QualifiedName, toState.QualifiedName));
		}

		/// <summary>
		/// An inactive machine drops posted events instead of queueing them.
		/// </summary>
		void PostFiFo(HsmEvent hsmEvent)
		{
			if(Active)
			{
				_eventQueue.Add(hsmEvent);
				ProcessEventQueue();
			}
		}
		
		void PostLiFo(HsmEvent hsmEvent)
		{
			if(Active)
			{
				// While an event is in progress it sits at index 0, so a LiFo post goes right
				// after it; with nothing in progress it goes to the front.
				_eventQueue.Insert(_eventRegister.Event == null ? 0 : 1, hsmEvent);
				ProcessEventQueue();
			}
		}

		/// <summary>
		/// A non-null current event marks processing in progress, so nested posts only enqueue and
		/// this outer loop drains them. The head stays queued while handled, so inserts at index 1
		/// land just after it.
		/// </summary>
		void ProcessEventQueue()
		{
			if(_eventRegister.Event == null)
			{
				while(_eventQueue.Count > 0)
				{
					_eventRegister.Set(_eventQueue[0]);
					_root.ProcessEvent(_eventRegister);
					ProcessResult();
					_eventQueue.RemoveAt(0);
				}
				
				_eventRegister.Set(null);
			}
		}

		void ProcessResult()
		{
			// If any event handlers called Return.RecallDeferred, move the deferred events to the front of the event queue in the same order that they were added.
			if(_eventRegister.RecallEvents)
			{
				// Index 1 places recalled events right after the current one, which is removed
				// afterward.
				_eventQueue.InsertRange(1, _eventQueueDeferred);
				_eventQueueDeferred.Clear();
			}
			
			// If any event handlers returned Return.Deferred, add the event to the end of the deferred queue.
			if(_eventRegister.DeferMax > 0)
			{
				// Counts already deferred events with this signal and drops the new one once the
				// count reaches DeferMax. Example: DeferMax 1 with one matching deferred event
				// returns without adding.
				int deferMax = _eventRegister.DeferMax;
				int signal = _eventRegister.Event.Signal;
				foreach(HsmEvent e in _eventQueueDeferred)
				{
					if(e.Signal == signal)
						if(--deferMax <= 0)
							return;
				}
				
				_eventQueueDeferred.Add(_eventRegister.Event);
			}
		}
		#endregion Privates
	}
}
