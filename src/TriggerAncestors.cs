/*
 * Forwards this object's trigger enter, exit and stay events to a parent object by message name.
 * The parent defaults to the direct parent. The sendThis setting chooses whether the message
 * carries this object's collider or the other collider.
 */
using UnityEngine;

[AddComponentMenu("DorreFen Toolkit/GameObject/Trigger Ancestors")]
public class TriggerAncestors : MonoBehaviour {

	public bool sendThis;
	public GameObject parent;

	public string triggerEnter = "OnDecendantTriggerEnter";
	public string triggerExit = "OnDecendantTriggerExit";
	public string triggerStay = "OnDecendantTriggerStay";

	void Start() 
	{
		// An object with no parent has nowhere to forward to, so the component disables itself.
		if(transform.parent == null)
		{
			enabled = false;
			return;
		}

		if(parent == null)
			parent = transform.parent.gameObject;
	}

	void OnTriggerEnter(Collider other) 
	{
		// Unity still delivers trigger events to disabled behaviours, so the enabled check is what
		// stops forwarding. An empty name turns that event off.
		if(enabled && !string.IsNullOrEmpty(triggerEnter))
			parent.SendMessage(triggerEnter, sendThis ? GetComponent<Collider>() : other, SendMessageOptions.DontRequireReceiver);
	}

	void OnTriggerExit(Collider other) 
	{
		if(enabled && !string.IsNullOrEmpty(triggerExit))
			parent.SendMessage(triggerExit, sendThis ? GetComponent<Collider>() : other, SendMessageOptions.DontRequireReceiver);
	}

	void OnTriggerStay(Collider other) 
	{
		if(enabled && !string.IsNullOrEmpty(triggerStay))
			parent.SendMessage(triggerStay, sendThis ? GetComponent<Collider>() : other, SendMessageOptions.DontRequireReceiver);
	}

}
