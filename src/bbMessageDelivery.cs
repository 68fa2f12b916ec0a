/// <summary>
/// How bbGameObjectUtility.PostMessage delivers a message: not at all, to the object, to it and
/// its ancestors, or to it and its descendants.
/// </summary>
public enum bbMessageDelivery
{
	None,
	SendMessage,
	SendMessageUpwards,
	BroadcastMessage
}
