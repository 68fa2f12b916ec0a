/*
 * Ties a rigidbody's kinematic flag to this component's enabled state: kinematic equals _invert
 * while enabled and its opposite while disabled.
 */
using UnityEngine;

public class RigidbodyKinematicProxy : MonoBehaviour {
	[SerializeField]
	private Rigidbody 	_rigidbody;
	[SerializeField]
	private bool 		_invert;
	
	[SerializeField, Header("Apply Forces")]
	private Vector3 _applyImpulse;
	
	[SerializeField]
	private Vector3 _applyTorque;
	
	void OnEnable() 
	{
		if(_rigidbody != null) {
			Switch(_invert);
			_rigidbody.WakeUp();
		}
	}
	
	void OnDisable()
	{
		if(_rigidbody != null) {
			Switch(!_invert);
			_rigidbody.WakeUp();
		}
	}
	
	void Switch(bool value)
	{
		_rigidbody.isKinematic = value;
		// Only a body released to physics gets the configured velocities, which are assigned
		// directly rather than applied as forces.
		if(!value) {
			_rigidbody.velocity = _applyImpulse;
			_rigidbody.angularVelocity = _applyTorque;
		}
	}
	
	void OnDrawGizmos()
	{
		Debug.DrawRay(transform.position, _applyImpulse);
	}
}
