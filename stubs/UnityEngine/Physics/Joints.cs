// Stand-in for the engine's joints: they keep their settings; no joint solver runs.
namespace UnityEngine
{
	public enum RotationDriveMode { XYAndZ, Slerp }
	/// <summary>
	/// Unity's enum also has Limited between these two, so Free is 1 here but 2 in Unity.
	/// </summary>
	public enum ConfigurableJointMotion { Locked, Free }
	public enum JointDriveMode { None, Position }

	public struct JointDrive
	{
		public JointDriveMode mode { get; set; }
		public float positionSpring { get; set; }
		public float positionDamper { get; set; }
		public float maximumForce { get; set; }
	}

	public class Joint : Component
	{
		public Rigidbody connectedBody { get; set; }
	}

	public class ConfigurableJoint : Joint
	{
		public RotationDriveMode rotationDriveMode { get; set; }
		public ConfigurableJointMotion xMotion { get; set; } = ConfigurableJointMotion.Free;
		public ConfigurableJointMotion yMotion { get; set; } = ConfigurableJointMotion.Free;
		public ConfigurableJointMotion zMotion { get; set; } = ConfigurableJointMotion.Free;
		public bool configuredInWorldSpace { get; set; }
		public JointDrive slerpDrive { get; set; }
	}
}
