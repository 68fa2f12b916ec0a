/*
 * Posts a message to its own GameObject at a chosen lifecycle event: Awake, Start or OnEnable.
 * Then it removes itself.
 */
using UnityEngine;

[AddComponentMenu("DorreFen Toolkit/GameObject/InitializationMessage")]
public class InitializationMessage : MonoBehaviour {

	public bbInitializationEvent initialization = bbInitializationEvent.Start;
	public bbMessageDelivery delivery;
	public string message;
	public string messageParameter;

	/// <summary>
	/// Adds an initialization message to the targeted GameObject.
	/// </summary>

	public static void Add(GameObject argGameObject, bbInitializationEvent argInitialization, bbMessageDelivery argDelivery, string argMessage)
	{
		Add(argGameObject, argInitialization, argDelivery, argMessage, null);
	}

	/// <summary>
	/// AddComponent runs Awake and OnEnable before these fields are assigned, so those events still
	/// see the default Start setting. Start runs later and reads the assigned values.
	/// </summary>
	public static void Add(GameObject argGameObject, bbInitializationEvent argInitialization, bbMessageDelivery argDelivery, string argMessage, string argMessageParameter)
	{
		InitializationMessage initializationMessage = argGameObject.AddComponent<InitializationMessage>();
		initializationMessage.initialization = argInitialization;
		initializationMessage.delivery = argDelivery;
		initializationMessage.message = argMessage;
		initializationMessage.messageParameter = argMessageParameter;
	}

	public void PostMessage()
	{
		// Nothing is sent when delivery is None or the message is empty. The parameter is passed
		// only when it is not empty.
		if(delivery != bbMessageDelivery.None && message.Length > 0)
		{
			if(!string.IsNullOrEmpty(messageParameter))
			{
				bbGameObjectUtility.PostMessage(gameObject, delivery, message, messageParameter);
			}
			else
			{
				bbGameObjectUtility.PostMessage(gameObject, delivery, message);
			}
		}
		
		// The component is removed whether or not a message was sent.
		Destroy(this);
	}

	void Awake() 
	{
		if(initialization == bbInitializationEvent.Awake)
			PostMessage();
	}

	void Start() 
	{
		if(initialization == bbInitializationEvent.Start)
			PostMessage();
	}

	void OnEnable() 
	{
		if(initialization == bbInitializationEvent.OnEnable)
			PostMessage();
	}
}
