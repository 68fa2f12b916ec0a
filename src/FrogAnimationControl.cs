/*
 * Links a platform controller's jump event to a jump animation trigger and toggles the
 * controller's gravity. SprintUngrounded can turn gravity off for a fast frog that has no
 * BubbleBuff, and FixedUpdate then zeroes the vertical velocity until a jump or SprintGrounded
 * turns gravity back on.
 */
using UnityEngine;

public class FrogAnimationControl : MonoBehaviour {
	
	public PlatformControllerJB controller;
	public Frog frog;
	
	void OnEnable(){
		controller.onJump += Jumping;
	}
	
	void OnDisable(){
		controller.onJump -= Jumping;
	}
	
	void Jumping()
	{
		controller.animator.SetTrigger("onJump");
		SprintGrounded();
	}
	
	public void SprintGrounded(){
		if (enabled){
			controller.useGravity = true;
		}
	}
	
	public void SprintUngrounded(){
		if(!this.controller.animator.IsInTransition(0) && controller.speed >= 0.8f && enabled && !frog.HasBuff<BubbleBuff>()){
			controller.useGravity = false;
		}
	}

	void FixedUpdate(){
		if (!controller.useGravity){
			Vector3 velocity = controller.GetComponent<Rigidbody>().velocity;
			velocity.y = 0;
			controller.GetComponent<Rigidbody>().velocity = velocity;
		}
	}
}
