/*
 * Shows a stack of timed text lines at the bottom of the screen from OnGUI, each fading in,
 * holding, then fading out. Each enabled ticker registers under its GameObject name in a static
 * dictionary, so the static Write overloads can reach all tickers or one by name. AddMessage
 * appends lines and restarts a scroll offset that Update counts down, and OnGUI uses that offset
 * to slide the stack up. Update also ages every message and removes expired ones from the front.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu(@"DorreFen Toolkit/UI/MessageTicker")]
public class MessageTicker : MonoBehaviour {
	
	public bool					verbose;
	public bool					showInDebugOnly = true;
	public Color				messageColor = Color.white;
	public Color				backgroundColor = Color.black;
	public float				messageLife = 10;
	public float				messageFadeIn = 0.5f;
	public float				messageFadeOut = 2;
	public int					messageHeight = 15;
	public float				scrollTime = 0.5f;
	public GUISkin				skin;
	
	/// <summary>
	/// Messages are kept oldest first, and all of them age at the same rate.
	/// </summary>
	private List<Message>		messageList = new List<Message>();
	
	private float				scrollTimeLeft;

	#region Registry
	// Shortcut functions for sending messages without the need of a reference to the current console (note: console still required in Unity)
	// Write to all consoles
	public static void Write(string argText) {
		// This sends to each registered ticker, and does nothing when none are enabled.
		foreach (var pair in registry) {
			pair.Value.AddMessage(argText);
		}
	}

	public static void Write(object argObject) {
		foreach (var pair in registry) {
			if (argObject == null)
				pair.Value.AddMessage("null");
			else
				pair.Value.AddMessage(argObject.ToString());
		}
	}

	/// <summary>
	/// The text goes in as a single message, so line breaks are not split here as they are in the
	/// one-argument AddMessage.
	/// </summary>
	public static void Write(string argText, Color argColor) {
		foreach (var pair in registry) {
			pair.Value.AddMessage(argText, argColor);
		}
	}

	public static void Write(object argObject, Color argColor) {
		foreach (var pair in registry) {
			if (argObject == null)
				pair.Value.AddMessage("null", argColor);
			else
				pair.Value.AddMessage(argObject.ToString(), argColor);
		}
	}
	
	// Write to a consoles by name
	public static void Write(string argConsoleName, string argText) {
			MessageTicker		console	= null;
			// A name with no registered ticker is ignored without any message.
			if (registry.TryGetValue(argConsoleName, out console)) {
				console.AddMessage(argText);
			}
	}
	
	public static void Write(string argConsoleName, string argText, Color argColor) {
		MessageTicker		console	= null;
		if (registry.TryGetValue(argConsoleName, out console)) {
			console.AddMessage(argText, argColor);
		}
	}

	/// <summary>
	/// Keyed by GameObject name, filled in OnEnable and emptied in OnDisable.
	/// </summary>
	private static Dictionary<string, MessageTicker>	registry = new Dictionary<string, MessageTicker>();
	#endregion

	void Update() {
		float dt = Time.deltaTime;

		for (int i=0; i<messageList.Count; i++) {
			messageList[i].age			+= dt;
		}
	
		// Checking only the front is enough because the oldest messages are always first and
		// therefore expire first.
		while(messageList.Count > 0 && messageList[0].age > messageLife) {
			messageList.RemoveAt(0);
		}
	
		// scrollTimeLeft counts down the scroll offset set by each new message.
		scrollTimeLeft -= dt;
		if (scrollTimeLeft < 0) scrollTimeLeft = 0;
	}
	
	void OnDisable() {
		registry.Remove(name);
	}

	void OnEnable() {
		// Dictionary.Add throws if another enabled ticker already uses the same GameObject name.
		registry.Add(name, this);

		if (verbose) {
			AddMessage("Message ticker registered. (" + name + ")");
		}
	}
		
	void OnGUI() {
    
		// Does it require Unity Debug build?
		if (!UnityEngine.Debug.isDebugBuild && showInDebugOnly) {
			return;
		}

		// Set style
		if (skin != null) {
			// This replaces GUI.skin for the rest of the current GUI pass.
			GUI.skin		= skin;
		}
	
		// Loop Display Text
		int		i;
		int		length		= messageList.Count;
		Rect	scrollRect;
		float	age;

		// New lines start one line lower by scrollTimeLeft/scrollTime and slide up as it falls to zero.
		scrollRect = new Rect(2, Screen.height-2 - length * messageHeight + scrollTimeLeft/scrollTime * messageHeight, Screen.width, messageHeight+5);
		for(i = 0; i < length; i++) {
			age = messageList[i].age;
			// Alpha ramps up over messageFadeIn and down over messageFadeOut. With life 10 and
			// fade-out 2, age 9 gives alpha 0.5; with fade-in 0.5, age 0.25 also gives 0.5.
			if (age < messageFadeIn)
				messageList[i].color.a = age/messageFadeIn;
			else if (age > messageLife - messageFadeOut)
				messageList[i].color.a = (messageLife-age)/messageFadeOut;
			else
				messageList[i].color.a = 1;
			GUI.contentColor = messageList[i].color;
			GUI.backgroundColor = backgroundColor;
			GUI.Label(scrollRect, messageList[i].text);
			scrollRect.y += messageHeight;
		}
	}
		
	public void AddMessage(string argText) {
		// Carriage-return pairs are normalised to newlines and each line becomes its own message,
		// so an empty string still adds one empty line. A null string throws.
		string [] messageSplit = argText.Replace("\r\n","\n").Replace("\n\r","\n").Split(new char[]{'\n'});
		foreach(string text in messageSplit) {
			messageList.Add(new Message(text,messageColor));
		}
		scrollTimeLeft = scrollTime;
	}
	
	public void AddMessage(string argText, Color argColor) {
		messageList.Add(new Message(argText,argColor));
		scrollTimeLeft = scrollTime;
	}
	
	public void ClearMessages() {
		messageList.Clear();
		// Resetting the offset keeps a later message from starting mid-slide.
		scrollTimeLeft = 0;
	}

	/// <summary>
	/// age is measured in seconds and advanced by Update, while the alpha of color is rewritten on
	/// every OnGUI pass.
	/// </summary>
	private class Message {
		public float age;
		public string text;
		public Color color;
		public Message(string argText,Color argColor) { text = argText; color = argColor; }
	}
}
