/*
 * Turns one chosen physics event into a batch of messages: every collision, trigger,
 * controller-hit and joint-break callback checks whether it matches triggerMode. The matching one
 * calls Trigger, which posts each configured message to its receiver and then applies the destruct
 * mode to this component. Other code can also call Trigger directly.
 */
using System;
using UnityEngine;

[AddComponentMenu("Kestrel Toolkit/Physics/TriggerMessage")]
public class TriggerMessage : MonoBehaviour
{
    [Serializable]
    public class TriggerInfo
    {
        public bbMessageDelivery delivery;
        public GameObject receiver;
        public string message;
    }
    
    public TriggerInfo[] triggers;
	public bbPhysicsEvent triggerMode = bbPhysicsEvent.OnTriggerEnter;
    public bbDestructMode destructMode = bbDestructMode.DestroyGameObject;
    
    public void Trigger()
    {
        // With no trigger list, Trigger returns before the destruct mode is applied.
        if (triggers == null)
        {
            return;
        }

        foreach (TriggerInfo triggerInfo in triggers)
        {
            bbGameObjectUtility.PostMessage(triggerInfo.receiver, triggerInfo.delivery, triggerInfo.message);
        }
        
        bbGameObjectUtility.Destruct(this, destructMode);
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (triggerMode == bbPhysicsEvent.OnCollisionEnter)
        {
            Trigger();
        }
    }

    private void OnCollisionExit(Collision collision)
    {
        if (triggerMode == bbPhysicsEvent.OnCollisionExit)
        {
            Trigger();
        }
    }
    
    private void OnCollisionStay(Collision collision)
    {
	    // Stay callbacks run on every physics step while contact lasts, so this mode can call
	    // Trigger on each of those steps.
	    if (triggerMode == bbPhysicsEvent.OnCollisionStay)
	    {
		    Trigger();
	    }
    }

    private void OnControllerColliderHit(ControllerColliderHit hit)
    {
	    if (triggerMode == bbPhysicsEvent.OnControllerColliderHit)
	    {
		    Trigger();
	    }
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = new Color(0, 0, 1, 0.3f);
        // Drawn at the object's position as a translucent blue unit cube, whatever the collider's
        // real shape.
        Gizmos.DrawCube(transform.position, Vector3.one);
    }

    private void OnJointBreak(float breakForce)
    {
	    if (triggerMode == bbPhysicsEvent.OnJointBreak)
	    {
		    Trigger();
	    }
    }

    private void OnTriggerEnter(Collider argOther)
    {
        if (triggerMode == bbPhysicsEvent.OnTriggerEnter)
        {
            Trigger();
        }
    }

    private void OnTriggerExit(Collider argOther)
    {
        if (triggerMode == bbPhysicsEvent.OnTriggerExit)
        {
            Trigger();
        }
    }
    
    private void OnTriggerStay(Collider argOther)
    {
	    if (triggerMode == bbPhysicsEvent.OnTriggerStay)
	    {
		    Trigger();
	    }
    }
}
