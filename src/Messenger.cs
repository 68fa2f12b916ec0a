using UnityEngine;
using System;
using System.Collections.Generic;

public class Message
{
	public bool used { get; private set; }
	public void SendMessage()
	{
		// Clearing the flag before dispatch lets the same message object be sent again and reach
		// every listener.
		used = false;
		Messenger.Send(this);
	}
	public void Use()
	{
		// Marking the message used stops dispatch after the current listener. Later listeners in
		// order are skipped.
		used = true;
	}
}
public class MessageSignal : Message
{
	public int signal;
	public MessageSignal(int signal)
	{
		this.signal = signal;
	}
}

public class Messenger : MonoBehaviour
{
	static bool appClosing=false;

	public class MessengerSignal
	{
		public static Dictionary<int, MessengerSignal> signals;

		public string name;
		public int hash;

		private MessengerSignal(string name)
		{
			this.name = name;
			// The id is Animator.StringToHash of the name. Two names that hash alike would throw
			// on Add.
			hash = Animator.StringToHash(name);
			if(signals == null)
			{
				signals = new Dictionary<int, MessengerSignal>();
			}
			// Dictionary.Add throws on a duplicate hash. NewSignal checks for one before
			// constructing.
			signals.Add(hash, this);
		}

		private static int Hash(string name)
		{
			return Animator.StringToHash(name);
		}

		public static bool HasSignal(int hash)
		{
			return signals != null && signals.ContainsKey(hash) ? true : false;
		}
		public static string GetSignal(int hash)
		{
			return HasSignal(hash) ? signals[hash].name : string.Format("InvalidHash {0}", hash);
		}

		/// <summary>
		/// Appends a new signal or find an existing otherwise
		/// </summary>
		/// <param name='signalName'>
		/// Signal name.
		/// </param>
		public static int NewSignal(string signalName)
		{
			int stringHash = Hash (signalName);
			// If there's no signals or signals doesn't have the string hash
			if(signals == null || signals.ContainsKey(stringHash) == false)
			{
				MessengerSignal newSignal = new MessengerSignal(signalName);
				return newSignal.hash;
			}
			return signals [stringHash].hash;
		}
	}
	// A MessengerSignal hash
	public static int SignalHash(string signalName)
	{
		return MessengerSignal.NewSignal (signalName);
	}
	// Singelton instance.
	static Messenger instance;

	// Log debug
	public bool debug = false;
	
	static Messenger Instance
	{
		get
		{
			// Returns null in edit mode so no GameObject is created in the scene outside play.
			if (Application.isEditor && !Application.isPlaying)
			{
				Debug.LogError("Messenger should not be called from the editor.");
				return null;
			}
			// No new instance is created once the application is quitting, so shutdown code cannot
			// spawn one. In that case callers get null.
			if(instance==null && !appClosing)
			{
	            var go=new GameObject("Messenger");
	            instance=go.AddComponent<Messenger>();
	            go.transform.position=Vector3.one*5f;
			}
			return instance;
		}
	}

	/// <summary>
	/// Custom sort, sorts the Listeners based on the order int... Not a comparer as I'm trying to avoid the required 
	/// garbage allocations
	/// </summary>
	/// <returns>
	/// The order difference of the two listeners.
	/// </returns>
	public static int SortHandledListeners(HandledListener a, HandledListener b)
	{
		// Subtraction orders listeners ascending, so lower order runs first. Very large
		// opposite-signed orders could overflow int and reverse the result.
		return a.order - b.order;
	}

	/// <summary>
	/// Send the specified message.
	/// Wrapper for compatibility with earlier versions of this Messenger.
	/// Includes a check for play mode.
	/// </summary>
	public static void Send(Message message)
	{
		// Check for playmode and Instance
		if(Application.isPlaying == false || Instance == null) return;

		Instance.DispatchMessage(message);
	}
	
	public static void Post(int signal)
	{
		if(Application.isPlaying == false || Instance == null) return;
		
		Instance.PostSignal(signal);
	}

	
	// Dictionary used for handling the On object based messages
	public Dictionary<Type, List<HandledListener>> HandledListeners
	{
		get { return handledListeners; }
	}
	private Dictionary<Type, List<HandledListener>> handledListeners;

	// Returns a type from the Listener handler aka Listen<T>
	static Type GetListenerType<T>()
	{
		return typeof(T);
	}

	/// <summary>
	/// Deprecated. Use AddListener.
	/// </summary>
	[System.Obsolete("Use AddListener ()")]
	public static void Listen<T>(Action<T> handler, int order=0)
	{
		AddListener<T>(handler, order);
	}
	public static void AddListener<T>(Action<T> handler, int order=0)
	{
		// Check for playmode and Instance
		if(Application.isPlaying == false || Instance == null) return;

		if (handler != null) {
			// Pass the listener off to the Messenger
			Instance.ListenerAdd<T>(handler, order);
		} else {
			Debug.LogError("Messenger.Listen does not accept null handlers");
		}
	}
	
	public void ListenerAdd<T>(Action<T> handler, int order=0)
	{
		// Cache our message type for data lookup
		Type listenerType = typeof(T);
		
		// Initial message type discovery all dictionary must be created by default here
		if (handledListeners == null) 
		{
			handledListeners = new Dictionary<Type, List<HandledListener>>();
		}
		
		
		// Does our collection have the key?
		if (!handledListeners.ContainsKey(listenerType)) 
		{
			handledListeners.Add(listenerType, new List<Messenger.HandledListener>());
		}
		
		
		// If the handler hasn't already been added, add it 
		if (handledListeners [listenerType].FindIndex(s => s.handler == handler) < 0) 
		{
			// -1 marks a typed listener that has no signal filter.
			handledListeners [listenerType].Add(new HandledListener(handler, order, listenerType, -1));
		}
		
		// Sort the handled listeners based on our custom sort. This may be inefficient but I don't
		// have a need for very many handlers. High Order is last executed.
		handledListeners [listenerType].Sort(SortHandledListeners);
	}

	/// <summary>
	/// Deprecated. Use AddListener.
	/// </summary>
	[System.Obsolete("Use AddListener ()")]
	public static void Listen(int signal, Action<MessageSignal> handler, int order=0)
	{
		AddListener(signal, handler, order);
	}
	public static void AddListener(int signal, Action<MessageSignal> handler, int order=0)
	{
		// Check for playmode and Instance
		if(Application.isPlaying == false || Instance == null) return;

		if (handler != null) {
			// Pass the listener off to the Messenger
			Instance.ListenerAdd(signal, handler, order);
		} else {
			Debug.LogError("Messenger.Listen does not accept null handlers");
		}
	}
	public void ListenerAdd(int signal, Action<MessageSignal> handler, int order=0)
	{
		// Cache our message type for data lookup
		Type listenerType = typeof(MessageSignal);
		
		// Initial message type discovery all dictionary must be created by default here
		if (handledListeners == null) 
		{
			handledListeners = new Dictionary<Type, List<HandledListener>>();
		}
		
		
		// Does our collection have the key?
		if (!handledListeners.ContainsKey(listenerType)) 
		{
			handledListeners.Add(listenerType, new List<Messenger.HandledListener>());
		}
		
		
		// If the handler hasn't already been added, add it 
		if (handledListeners [listenerType].FindIndex(s => s.handler == handler && s.signal == signal) < 0) 
		{
			handledListeners [listenerType].Add(new HandledListener(handler, order, listenerType, signal));
		}
		
		// Sort the handled listeners based on our custom sort. This may be inefficient but I don't
		// have a need for very many handlers. High Order is last executed.
		handledListeners [listenerType].Sort(SortHandledListeners);
	}
	public static void ClearListeners<T>()
	{
		// Check for playmode and Instance
		if(Application.isPlaying == false || Instance == null) return;
		
		Instance.ListenerClear<T>();
	}
	public static void RemoveListener<T>(Action<T> handler)
	{
		// Check for playmode and Instance
		if(Application.isPlaying == false || Instance == null) return;
		
		Instance.ListenerRemove<T>(handler);
	}
	public static void RemoveListener(int signal, Action<MessageSignal> handler)
	{
		// Check for playmode and Instance
		if(Application.isPlaying == false || Instance == null) return;
		
		Instance.ListenerRemove(signal, handler);
	}
	public static void RemoveListeners(UnityEngine.Object listenerTarget)
	{
		// Check for playmode and Instance
		if(Application.isPlaying == false || Instance == null) return;
		
		Instance.ListenerRemoveAll(listenerTarget);
	}
	
	// Remove the handled listener
	public void ListenerRemove<T>(Action<T> handler)
	{
		// Get our message key for faster lookups
		Type messageType = GetListenerType<T>();
		
		// Make sure we have something to work with
		if (handledListeners == null || !handledListeners.ContainsKey(messageType)) 
		{
			return;
		}
		
		// Remove the handled listener handler based on the listener
		handledListeners[messageType].RemoveAll(s=>s.handler == handler);
	}

	public void ListenerRemove(int signal, Action<MessageSignal> handler)
	{
		// Get our message key for faster lookups
		Type messageType = GetListenerType<MessageSignal>();
		
		// Make sure we have something to work with
		if (handledListeners == null || !handledListeners.ContainsKey(messageType)) 
		{
			return;
		}
		
		// Remove the handled listener handler based on the listener
		handledListeners[messageType].RemoveAll(s=>s.handler == handler && s.signal == signal);
	}
	
	public void ListenerClear<T>()
	{
		Type messageType = GetListenerType<T>();
		if (handledListeners == null || !handledListeners.ContainsKey(messageType))
		{
			return;
		}
		handledListeners[messageType].Clear();
	}
	
	
	// Remove the handled listeners for a specific object target
	public void ListenerRemoveAll(object listenerTarget)
	{
		// No listeners
		if(handledListeners == null)
			return;
		
		// Find and remove listeners based on the target
		foreach (var kvp in handledListeners) 
		{
			// Matches on the delegate's target object. Static handlers have a null target and are
			// never removed here.
			kvp.Value.RemoveAll(s=>s.handler.Target==listenerTarget);
		}
	}
	
	// True for a null listener or one whose instance target is gone or destroyed. Static handlers are kept.
	private static bool IsDeadListener(HandledListener s)
	{
		if (s == null) return true;
		if (s.handler.Method.IsStatic) return false;
		object target = s.handler.Target;
		return target == null || (target is UnityEngine.Object && (UnityEngine.Object)target == null);
	}

	public void DispatchMessage(Message message)
	{
		Type messageType = message.GetType();
		
		if ((handledListeners != null) && handledListeners.ContainsKey(messageType)) 
		{
			// Listeners whose target is missing or destroyed are purged before each dispatch.
			// Static-method handlers are kept.
			handledListeners [messageType].RemoveAll(IsDeadListener);
			
			if (debug)    Debug.Log(messageType + " (receivers "+handledListeners [messageType].Count+")");

			// This is needed for a foreach otherwise an attempt to add a handler during the loop will crash but i know its more expensive
			HandledListener[] handlers = handledListeners[messageType].ToArray();
			for (int i = 0; i < handlers.Length; ++i)
			{
				// Dispatch is on the exact runtime type. Listeners of a base type do not receive
				// subclasses.
				handlers[i].handler.DynamicInvoke(message);
				// This exit the loop for handled messages
				if(message.used)
					break;
			}
		} else if (debug) {
			if (handledListeners == null) {
				Debug.LogWarning("There are no handled listeners ["+messageType+"]");
			} else if (!handledListeners.ContainsKey(messageType)) {
				Debug.LogWarning(messageType + " is not handled by any listeners");
			}
		}
	}

	public void PostSignal(int signal)
	{
		// MessageSignal is the base common data type to check
		MessageSignal message = new MessageSignal (signal);
		Type messageType = message.GetType();
		
		if ((handledListeners != null) && handledListeners.ContainsKey(messageType)) 
		{
			handledListeners [messageType].RemoveAll(IsDeadListener);
			
			if (debug)    
				Debug.Log(messageType + " (receivers "+handledListeners [messageType].FindAll(l => l.signal == signal).Count+")");
			
			// This is needed for a foreach otherwise an attempt to add a handler during the loop will crash but i know its more expensive
			HandledListener[] handlers = handledListeners[messageType].ToArray();
			for (int i = 0; i < handlers.Length; ++i)
			{
				if(handlers[i].signal == signal) // Signal filter
				{
					handlers[i].handler.DynamicInvoke(message);
				}
				// This exit the loop for handled messages
				if(message.used)
					break;
			}
		} else if (debug) {
			if (handledListeners == null) {
				Debug.LogWarning("There are no handled listeners ["+messageType+"]");
			} else if (!handledListeners.ContainsKey(messageType)) {
				Debug.LogWarning(messageType + " is not handelled by any listeners");
			}
		}
	}
	
	void Awake()
	{
		// The first instance to wake claims the singleton. Later ones stay alive but are never
		// returned.
		if (instance == null) {
			instance = this;
		}
	}

	void OnDisable()
	{
		if (instance == this) {
			// Releasing on disable lets Instance create or pick another messenger while this one
			// is inactive.
			instance = null;
		}
	}

	void OnEnable()
	{
		if (instance == null) {
			instance = this;
		}
	}

	void OnApplicationQuit()
	{
		// This flag is static and never reset, so Instance returns null for the rest of the
		// process once quitting begins.
		appClosing = true;
	}

	/// <summary>
	/// Just a container for MulticastDelegate and int order
	/// </summary>
	public class HandledListener
	{
		public HandledListener(Delegate handler, int order, Type listenerType, int signal)
		{
			this.handler = handler;
			this.order = order;
			// listenerType is not stored. The dictionary key already holds the type.
			this.signal = signal;
		}

		public Delegate handler;
		public int order;
		public int signal;
	} 
}
