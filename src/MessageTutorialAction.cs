/*
 * Wraps a tutorial close action in a message that is sent as soon as it is constructed, so Send
 * only builds it.
 */
using UnityEngine;

public class MessageTutorialAction : Message
{
	public TutorialInfo.CloseAction action;

	public MessageTutorialAction(TutorialInfo.CloseAction action)
	{
		this.action = action;
		SendMessage();
	}

    public static MessageTutorialAction Send(TutorialInfo.CloseAction action)
    {
        return new MessageTutorialAction(action);
    }
}
