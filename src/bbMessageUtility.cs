using UnityEngine;

public class bbMessageUtility
{
	/// <summary>
	/// Calls the method named argMessage with argValue on every behaviour of argGameObject that
	/// has one; an object without a receiver is left alone.
	/// </summary>
	public static void Send( GameObject argGameObject, string argMessage, object argValue )
	{
		if( argGameObject == null || string.IsNullOrEmpty( argMessage ) )
		{
			return;
		}

		argGameObject.SendMessage( argMessage, argValue, SendMessageOptions.DontRequireReceiver );
	}
}
