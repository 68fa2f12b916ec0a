/*
 * Trigger volume for bodies of water and streams. On entry it registers buoyant objects, marks
 * characters as in water, emits splashes where a body crosses the surface plane, and plays a
 * splash sound shaped by vertical speed and mass. On exit it unregisters the object and clears the
 * flag. While objects stay inside, it pushes flying characters out and applies a current whose
 * force fades as a body nears currentSpeed.
 */
using UnityEngine;
using System;

public class Water  : PurgeBuffs, ILevelBlockLink
{
	/// <summary>
	/// strength is the push on firefly and bee characters and also the speed that splash volume is
	/// measured against. drag is the rate that resists motion against that push.
	/// </summary>
	public const float strength = 15f;
	public const float drag = 55f;

	[InspectorNote("Dimensions", "")]
	public float depth;
	public float width;

	[InspectorNote("Currents", "")]
	public float currentForce;
	public float currentSpeed;
	public float damping;

	[InspectorNote("References", "Here be dragons")]
	public AnimationCurve splashPitchCurve;
	public ParticleSource splashSource;

	[InspectorNote("Type", "")]
	[NamedToggle("Water Body", "Water Stream")]
	public bool waterBody = true;

	[SoundPrototype]
	public string splashSound = "landInWater";

	public static bool Get(Component component, out Water water) {
		water = component.GetComponent<Water> ();
		return water != null;
	}

	public Plane waterPlane {
		// The surface lies depth units along the object's up axis, and its normal points up.
		get { return new Plane(transform.up, transform.position + transform.up * depth); }
	}

	public void UpdateRenderMesh(LevelBlock levelBlock) {
		// Stores half the block width, which the gizmo uses as the half span of the surface line.
		width = levelBlock.width * 0.5f;
	}

	public void UpdateCollisionMesh(LevelBlock levelBlock) {
	}

	void Awake() {
		if (splashPitchCurve == null) {
			// The default pitch falls linearly from 1 at mass 0 to 0.85 at mass 5.
			splashPitchCurve = AnimationCurve.Linear(0f, 1f, 5f, 0.85f);
		}
	}

	void OnTriggerStay(Collider other) {
		JBCharacter character;
		Rigidbody rigidbody = null;

		if (JBCharacter.GetCharacter (other, out character)) {
			rigidbody = character.GetComponent<Rigidbody>();

			// Firefly and bee characters are pushed up out of a body of water, or out of a stream
			// sideways, away from its centre.
			if (character.type == CharacterType.Firefly || character.type == CharacterType.Bee) {
				Vector3 direction;

				if (waterBody) {
					direction = Vector3.up;
				} else if (other.transform.position.x < transform.position.x) {
					direction = Vector3.left;
				} else {
					direction = Vector3.right;
				}

				// The drag factor is the velocity component against the push, clamped to 0..1.
				// Moving against the push at 1 unit per second or more gives full drag, and moving
				// with it gives none.
				bbPhysicsUtility.Drag(rigidbody, Mathf.Clamp01(Vector3.Dot(rigidbody.velocity, -direction)) * Water.drag * Time.fixedDeltaTime);

				rigidbody.AddForce(direction * Water.strength);

			}
		}           
        rigidbody = other.attachedRigidbody;

        // Kinematic bodies, bodies without a rigidbody, and water with no positive currentForce
        // get no current.
        if (rigidbody != null && currentForce > 0f && rigidbody != null && !rigidbody.isKinematic) {
            Vector3 velocity = rigidbody.velocity;
			float speed = velocity.magnitude;
			// For example, speed 6 with currentSpeed 4 gives
			// -0.5, which means the body is over the limit and gets damped.
			float speedRatio = 1f - speed / currentSpeed;

			if (speedRatio < 0) {
				rigidbody.velocity -= rigidbody.velocity * Mathf.Clamp01 (damping * Mathf.Clamp01 (-speedRatio) * Time.fixedDeltaTime);
			}

            Vector3 force = transform.right * currentForce;
			float dot = Vector3.Dot(velocity.normalized, force.normalized);

			WindOccluder occluder = null;

			// An occluder scales the current down by its invOcclusion value.
			if (WindOccluder.Get (other, out occluder)) {
				force *= occluder.invOcclusion;
			}

			// The force is blended by how closely the velocity follows the current. Moving against
			// or across it (dot of 0 or less) gets the full force. Moving with it gets the force
			// scaled by speedRatio, which is zero at or above currentSpeed. Example: speed 2 along
			// a current with currentSpeed 4 gives ratio 0.5, so half the force.
			rigidbody.AddForce (Vector3.Lerp(force, force * Mathf.Clamp01(speedRatio), Mathf.Clamp01(dot)));
		}
	}

	protected override void OnTriggerEnter(Collider other) {
        base.OnTriggerEnter (other);

		// Trigger colliders still pass through the base handling above, but get no buoyancy,
		// splash or sound.
		if (other.isTrigger)
			return;

		Buoyancy buoyancy = null;

		if (Buoyancy.Get(other, out buoyancy)) {
			buoyancy.WaterAdd(this);
		}

		JBCharacter character = null;
		Rigidbody rigidbody = other.attachedRigidbody;

		if (JBCharacter.GetCharacter (rigidbody, out character)) {
			if (!waterBody)
				return;

			character.controller.inWater = true;
			Plane plane = waterPlane;
			float enter = 0f;
			Ray[] rays = character.controller.GetGroundedRays();

			for (int i = 0; i < rays.Length; i++) {
				Ray ray = rays [i];

				// Grounded rays that point along the surface normal are flipped so they meet the
				// surface from above.
				if (Vector3.Dot (plane.normal, ray.direction) > 0f) {
					ray.direction = -ray.direction;
				}

				if (splashSource != null && plane.Raycast (ray, out enter)) {
					splashSource.Emit (ray.GetPoint (enter), 3f, false);
				}
				Debug.DrawRay (ray.origin, ray.direction, Color.red, 10f);
			}
        } else if (rigidbody != null) {
			Plane plane = waterPlane;
			float enter = 0f;
			Ray ray;

			// GetSide is true on the normal side, above the surface, so the ray is cast down
			// toward it; from below, it is cast up.
			if (plane.GetSide(rigidbody.position)) {
				ray = new Ray (rigidbody.position, Vector3.down);
			} else {
				ray = new Ray (rigidbody.position, Vector3.up);
			}

			if (plane.Raycast(ray, out enter) && splashSource != null) {
				splashSource.Emit (ray.GetPoint (enter), 3f, false);
			}
		}

		if (!other.isTrigger && rigidbody != null) {
			// Volume is vertical speed divided by strength, with a minimum of 0.3. Example:
			// falling at 30 gives 2, and at 3 gives 0.3 instead of 0.2.
			SoundFactory.Prefetch (splashSound)
				.SetPosition (transform.position, false)
				.Play ()
				.SetVolume (Mathf.Max (Mathf.Abs (rigidbody.velocity.y / Water.strength), 0.3f))
				.SetPitch (splashPitchCurve.Evaluate (rigidbody.mass));
        }
    }
	
    void OnTriggerExit(Collider other) {
		Buoyancy buoyancy = null;
		
		if (Buoyancy.Get(other, out buoyancy)) {
			buoyancy.WaterRemove(this);
		}
		
		JBCharacter character = null;
		
		// Only water bodies set the in-water flag, so only they clear it here.
		if (JBCharacter.GetCharacter (other, out character) && waterBody) {
			character.controller.inWater = false;
		}
	}

	void OnDrawGizmos() {
		if (waterBody) {
			Gizmos.DrawRay (transform.position + transform.up * depth, transform.up);

			Gizmos.matrix = transform.localToWorldMatrix;
			Gizmos.color = Color.blue;
			Gizmos.DrawLine (Vector3.right * width + Vector3.up * depth, Vector3.left * width + Vector3.up * depth);
			Gizmos.DrawCube (Vector3.right * width + Vector3.up * depth, Vector3.one * 0.1f);
			Gizmos.DrawCube (Vector3.left * width + Vector3.up * depth, Vector3.one * 0.1f);

			Gizmos.color = Color.cyan;
			Gizmos.DrawCube (Vector3.zero, Vector3.one * currentForce * 0.15f);
			Gizmos.DrawLine (Vector3.zero, Vector3.right * currentSpeed);
		}
	}
}
