/*
 * Floats a rigidbody as one sphere against a water plane shared by all instances through the
 * static waterLevel. Each physics step it can top up gravity to gravityMultiplier times normal,
 * measure how deep the sphere sits, and apply lift from the submerged volume plus drag from the
 * wetted area. The force goes at the sphere centre or through the centre of mass. Start caches the
 * rigidbody and transform that FixedUpdate uses.
 */
using UnityEngine;

namespace ZalmeLio
{	
	[AddComponentMenu("Kestrel Toolkit/Physics/Buoyancy"), RequireComponent (typeof (Rigidbody))]
	public class Buoyancy : MonoBehaviour
	{
		public bool applyGravityToRigidbody = true;
		public float dragInWater = 1f;
		public bool applyForceAtCenter;
		public float gravityMultiplier = 1;
		public Vector3 center;
		public float radius = 1;
		
		public float surfaceWater
		{
			get { return _surfaceWater; }
		}

		public float CalculateNeutralBuoyancyRadius ()
		{
			// Solves (4/3)πr³ = mass, the radius whose full sphere displaces its own mass at water
			// density 1; mass 1 gives about 0.62.
			return Mathf.Pow(3 * GetComponent<Rigidbody>().mass / (4 * Mathf.PI), 1 / 3f);
		}
		
		public static float waterLevel = 0;

		// Water constants
		public const float waterDensity = 1;
		private float _surfaceWater = 1;
		
		private Rigidbody _rigidbody;
		private Transform _transform;

		[ContextMenu("Move center to center of mass")]
		public void MoveCenterToCenterOfMass ()
		{
			center = GetComponent<Rigidbody>().centerOfMass;
		}
		
		[ContextMenu("Set neutral buoyancy radius")]
		public void SetNeutralBuoyancyRadius ()
		{
			radius = CalculateNeutralBuoyancyRadius();
		}
		
		private void FixedUpdate ()
		{
			// Apply information about gravity.
			if(applyGravityToRigidbody)
			{
				// When the engine already applies gravity, only the extra multiple is added:
				// multiplier 2 gives 1g from the engine plus 1g here.
				_rigidbody.AddForce(Physics.gravity * (GetComponent<Rigidbody>().useGravity ? gravityMultiplier - 1 : gravityMultiplier), ForceMode.Acceleration);
			}

			Vector3 centerXform = _transform.position + _transform.TransformDirection(center);
			// Height is how far the sphere's bottom lies below the water; zero or less ends the
			// step early, so surfaceWater keeps its last wet value.
			float height = waterLevel - centerXform.y + radius;
		
			// No height characteristics.
			if (height <= 0)
				return;
			
			_surfaceWater = 0;
			float submergedVolume = 0;

			// Calculate volume of the object
			if (height < 2 * radius)
			{
				_surfaceWater = 2 * Mathf.PI * radius * height;
				submergedVolume = Mathf.PI * height * height * (3 * radius - height) / 3;
			}
			else
			{
				_surfaceWater = 4 * Mathf.PI * radius * radius;
				submergedVolume = 4 / 3f * Mathf.PI * radius * radius * radius;
			}

			// Apply forces on the object
			Vector3 buoyancy = -Physics.gravity * gravityMultiplier * submergedVolume * waterDensity;

			if(dragInWater > 0 && _surfaceWater > 0)
			{
				// Apply drag to buoyancy
				buoyancy += -_rigidbody.velocity * 0.5f * waterDensity * _surfaceWater * dragInWater;
			}

			// Apply the forces to the rigidbody
			if(applyForceAtCenter)
			{
				_rigidbody.AddForceAtPosition(buoyancy, centerXform);
			}
			else
			{
				_rigidbody.AddForce(buoyancy);
			}
		}
		
		private void OnDrawGizmos ()
		{
			if (!enabled) 
				return;

			Gizmos.color = Color.white;
			Gizmos.DrawWireSphere(transform.position + transform.TransformDirection(center), radius);
			Gizmos.DrawRay(GetComponent<Rigidbody>().worldCenterOfMass, Physics.gravity);
		}

		private void Start ()
		{
			_rigidbody = GetComponent<Rigidbody>();
			_transform = transform;
		}
	}
}
