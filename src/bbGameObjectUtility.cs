using UnityEngine;

public class bbGameObjectUtility
{
	/// <summary>
	/// Removes what argMode names once argComponent is done with: nothing, the component itself,
	/// or the GameObject it sits on. Destruction happens at the end of the frame.
	/// </summary>
	public static void Destruct( Component argComponent, bbDestructMode argMode )
	{
		if( argComponent == null )
		{
			return;
		}

		switch( argMode )
		{
		case bbDestructMode.DestroyComponent:
			Object.Destroy( argComponent );
			break;
		case bbDestructMode.DestroyGameObject:
			Object.Destroy( argComponent.gameObject );
			break;
		}
	}

	public static void PostMessage( GameObject argGameObject, bbMessageDelivery argDelivery, string argMessage )
	{
		PostMessage( argGameObject, argDelivery, argMessage, null );
	}

	/// <summary>
	/// Calls the method named argMessage on the receiver's behaviours, and on its ancestors or its
	/// descendants as argDelivery says. A missing receiver, method or None delivery is silently
	/// skipped.
	/// </summary>
	public static void PostMessage( GameObject argGameObject, bbMessageDelivery argDelivery, string argMessage, object argParameter )
	{
		if( argGameObject == null || string.IsNullOrEmpty( argMessage ) )
		{
			return;
		}

		switch( argDelivery )
		{
		case bbMessageDelivery.SendMessage:
			argGameObject.SendMessage( argMessage, argParameter, SendMessageOptions.DontRequireReceiver );
			break;
		case bbMessageDelivery.SendMessageUpwards:
			argGameObject.SendMessageUpwards( argMessage, argParameter, SendMessageOptions.DontRequireReceiver );
			break;
		case bbMessageDelivery.BroadcastMessage:
			argGameObject.BroadcastMessage( argMessage, argParameter, SendMessageOptions.DontRequireReceiver );
			break;
		}
	}
}
