using UnityEngine;

[AddComponentMenu(@"DorreFen Toolkit/Rigging/Ragdoll/Ragdoll Joint")]
public class RagdollJoint : MonoBehaviour {

	public bool			isRoot					= false;
	private ConfigurableJoint _joint;

	#region Base
	/// <summary>
	/// A force of zero or less unfreezes instead; otherwise a locked ConfigurableJoint is added
	/// only if none was added yet.
	/// </summary>
	public void Freeze(float argForce) {
		// Check for limits
		if (argForce <= 0.0f) {
			// If the force is zero or below, reverse freeze
			Unfreeze();
			return;
		}

		if (_joint != null) return;

		// Create joint if it doesn't already exist
		Joint 	 	lastJoint 	= GetComponent<Joint>();
		if (_joint == null) {
			_joint		= gameObject.AddComponent<ConfigurableJoint>();
		}
		
		// Overwrite joint settings for frozen joints
		_joint.rotationDriveMode		= RotationDriveMode.Slerp;
		_joint.xMotion					=
		_joint.yMotion					=
		_joint.zMotion					= ConfigurableJointMotion.Locked;
		SetFreezeForce(argForce);

		_joint.configuredInWorldSpace	= false;
		_joint.connectedBody			= lastJoint != null ? lastJoint.connectedBody : null;
	}
	
	public void Unfreeze() {
		// Default motion
		if (_joint != null) {
			Destroy(_joint);
		}
	}
	
	public void SetFreezeForce(float argForce) {
		// Freeze and SetFreezeForce call each other; Freeze returns early once _joint exists,
		// which ends the cycle.
		Freeze(argForce);

		if (_joint == null) return;

		// Constrain joint as rigidly as possible
		JointDrive	drive	= _joint.slerpDrive;
		drive.mode				= JointDriveMode.Position;
		drive.maximumForce		= argForce;
		// Spring and maximum force both equal the given force, with damping fixed at 1.
		drive.positionSpring	= argForce;
		drive.positionDamper	= 1;
		_joint.slerpDrive		= drive;
	}
	#endregion

}
