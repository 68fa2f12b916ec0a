using UnityEngine;

/// Message that indicates a tutorial should be shown on behalf of a tutoriable object,
/// like a trigger that has just been touched by a character.
public class MessageShowTutorial: Message
{
	/// Constructor, that takes the tutorial to show, as well as the
	/// tutoriable object that requested it.
	public MessageShowTutorial( TutorialInfo info, ITutoriable tutoriable ) : base ()
	{
		this.info = info;
		this.tutoriable = tutoriable;
		
		// The constructor sends the message itself, so creating an instance is enough. Send only
		// gives that a readable name.
		this.SendMessage();
	}
	
	/// Static method that can be used to send the message
	public static MessageShowTutorial Send( TutorialInfo info, ITutoriable tutoriable )
	{
		return new MessageShowTutorial(info, tutoriable);	
	}
	
	public TutorialInfo info;
	public ITutoriable tutoriable;
}
