// Stand-in for the engine's Rigidbody: plain velocity/gravity/force/drag integration, no solver.
using System;

namespace UnityEngine
{
	public enum ForceMode { Force, Acceleration, VelocityChange }

	/// <summary>
	/// Unity's enum also has flags for the other position and rotation axes and FreezeAll. This
	/// stub defines only these three, and Step applies them.
	/// </summary>
	[Flags]
	public enum RigidbodyConstraints { None = 0, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32 }

	public enum RigidbodyInterpolation { None, Interpolate }

	public class Rigidbody : Component
	{
		const float angularDrag = 0.05f;
		/// <summary>
		/// In Unity, maxAngularVelocity and angularDrag are settable properties with these same
		/// defaults. Here both values are fixed.
		/// </summary>
		const float maxAngularVelocity = 7f;

		Vector3 linearVelocity;
		Vector3 angular;
		float bodyMass = 1f;
		Vector3 localCenterOfMass;
		Vector3 forceSum, accelerationSum, velocityChangeSum, torqueSum;
		Vector3? movePosition;
		Quaternion? moveRotation;

		public Vector3 velocity { get { return linearVelocity; } set { linearVelocity = value; } }
		// Radians per second.
		public Vector3 angularVelocity { get { return angular; } set { angular = value; } }
		public float mass { get { return bodyMass; } set { bodyMass = Mathf.Max(value, 1e-7f); } }
		public bool useGravity { get; set; } = true;
		public bool isKinematic { get; set; }
		public bool detectCollisions { get; set; } = true;
		public RigidbodyConstraints constraints { get; set; }
		/// <summary>
		/// This value is only stored and nothing smooths the transform between steps, whereas Unity
		/// interpolates the rendered pose when it is set.
		/// </summary>
		public RigidbodyInterpolation interpolation { get; set; }
		public int solverIterationCount { get; set; } = Physics.solverIterationCount;

		public Vector3 position { get { return transform.position; } set { transform.position = value; } }
		public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }
		public Vector3 centerOfMass { get { return localCenterOfMass; } set { localCenterOfMass = value; } }
		public Vector3 worldCenterOfMass { get { return transform.TransformPoint(localCenterOfMass); } }

		public void AddForce(Vector3 force) { AddForce(force, ForceMode.Force); }
		public void AddForce(Vector3 force, ForceMode mode)
		{
			if (isKinematic) return;
			if (mode == ForceMode.Force) forceSum += force;
			else if (mode == ForceMode.Acceleration) accelerationSum += force;
			else velocityChangeSum += force;
		}

		public void AddForceAtPosition(Vector3 force, Vector3 position)
		{
			if (isKinematic) return;
			forceSum += force;
			torqueSum += Vector3.Cross(position - worldCenterOfMass, force);
		}

		public void AddTorque(Vector3 torque)
		{
			if (!isKinematic) torqueSum += torque;
		}

		// Applied at the next physics step, as the engine does.
		public void MovePosition(Vector3 position) { movePosition = position; }
		public void MoveRotation(Quaternion rot) { moveRotation = rot; }

		// Bodies never fall asleep here, so there is nothing to wake.
		public void WakeUp() { }

		internal void Step(float dt)
		{
			if (movePosition.HasValue) transform.position = movePosition.Value;
			if (moveRotation.HasValue) transform.rotation = moveRotation.Value;
			movePosition = null;
			moveRotation = null;
			if (isKinematic)
			{
				forceSum = accelerationSum = velocityChangeSum = torqueSum = Vector3.zero;
				return;
			}
			Vector3 acc = forceSum / bodyMass + accelerationSum;
			if (useGravity) acc += Physics.gravity;
			linearVelocity += acc * dt + velocityChangeSum;
			// Angular response treats the body as a unit cube of its mass (inertia m/6).
			angular += torqueSum / (bodyMass / 6f) * dt;
			angular *= Mathf.Clamp01(1f - angularDrag * dt);
			if (angular.magnitude > maxAngularVelocity) angular = angular.normalized * maxAngularVelocity;
			forceSum = accelerationSum = velocityChangeSum = torqueSum = Vector3.zero;

			if ((constraints & RigidbodyConstraints.FreezePositionZ) != 0) linearVelocity.z = 0f;
			if ((constraints & RigidbodyConstraints.FreezeRotationX) != 0) angular.x = 0f;
			if ((constraints & RigidbodyConstraints.FreezeRotationY) != 0) angular.y = 0f;

			transform.position += linearVelocity * dt;
			float w = angular.magnitude;
			if (w > 0f)
			{
				// Turn about the centre of mass, which stays in place.
				Vector3 com = worldCenterOfMass;
				Quaternion turn = Quaternion.AngleAxis(w * dt * Mathf.Rad2Deg, angular / w);
				transform.rotation = turn * transform.rotation;
				transform.position += com - worldCenterOfMass;
			}
		}
	}
}
