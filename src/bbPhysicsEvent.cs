/// <summary>
/// The physics message a component reacts to.
/// </summary>
public enum bbPhysicsEvent
{
	OnTriggerEnter,
	OnTriggerStay,
	OnTriggerExit,
	OnCollisionEnter,
	OnCollisionStay,
	OnCollisionExit,
	OnControllerColliderHit,
	OnJointBreak
}
