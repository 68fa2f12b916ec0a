// Stand-in for the engine's contact and hit records: Collision, ContactPoint, RaycastHit.
namespace UnityEngine
{
	public struct RaycastHit
	{
		Collider hitCollider;

		internal RaycastHit(Collider collider, Vector3 point, Vector3 normal, float distance)
		{
			hitCollider = collider;
			this.point = point;
			this.normal = normal;
			this.distance = distance;
		}

		public Vector3 point { get; }
		public Vector3 normal { get; }
		public float distance { get; }
		public Collider collider { get { return hitCollider; } }
		// The body's transform when the collider has one, else the collider's.
		public Transform transform
		{
			get
			{
				if (hitCollider == null) return null;
				Rigidbody body = hitCollider.attachedRigidbody;
				return body != null ? body.transform : hitCollider.transform;
			}
		}
	}

	public struct ContactPoint
	{
		internal ContactPoint(Vector3 point, Vector3 normal, Collider thisCollider, Collider otherCollider)
		{
			this.point = point;
			this.normal = normal;
			this.thisCollider = thisCollider;
			this.otherCollider = otherCollider;
		}

		public Vector3 point { get; }
		// Points from the other collider towards this one.
		public Vector3 normal { get; }
		public Collider thisCollider { get; }
		public Collider otherCollider { get; }
	}

	// What the receiver's OnCollision* gets: the other collider, the contact, and the velocity of the other
	// body relative to the receiver's.
	public class Collision
	{
		internal Collision(Collider collider, ContactPoint[] contacts, Vector3 relativeVelocity)
		{
			this.collider = collider;
			this.contacts = contacts;
			this.relativeVelocity = relativeVelocity;
		}

		public Collider collider { get; }
		public ContactPoint[] contacts { get; }
		public Vector3 relativeVelocity { get; }
	}

	// Only named by a message handler; no character controller moves here.
	public class ControllerColliderHit
	{
	}
}
