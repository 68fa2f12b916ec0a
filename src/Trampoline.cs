/*
 * Bounces bodies when they touch it by collision, non-trigger overlap or ray contact. It takes
 * only bodies with the target tag, or any body when the tag is empty. A character's vertical speed
 * comes from its jump arc scaled by the trampoline factor, and any other body gets the fixed
 * trampoline force. Horizontal speed is zeroed, and Firefly characters are skipped. Each bounce
 * plays a sound and squashes the graphic, then Launch moves the body to the bounce origin and sets
 * its velocity. The active body list keeps the same body from bouncing again while its launch is
 * still running.
 */
using UnityEngine;
using System.Collections.Generic;

public class Trampoline : MonoBehaviour, IRayCollidable {
	public GameObject graphic;
	public Vector3 bounceOrigin;
	public float trampolineForce = 20;
	public float trampolineFactor = 2.5f;
    public string targetTag = "Player";

    private List<Rigidbody> activebodies = new List<Rigidbody>();

	void OnCollisionEnter(Collision collision) {
		Activate(collision.collider);
	}

	void OnTriggerEnter(Collider other) {
        if (!other.isTrigger)
			Activate(other);
	}

	void OnTriggerStay(Collider other) {
        if (!other.isTrigger)
		    Activate(other);
	}

	public void OnRayEnter(Collider other) {
		Activate(other);
	}

	public void OnRayStay(Collider other) { }

	public void OnRayExit(Collider other) { }

	void Activate(Collider collider) {
        if (string.IsNullOrEmpty(targetTag) || collider.CompareTag(targetTag)) {
            Rigidbody body = collider.attachedRigidbody;

            // Stops OnTriggerStay from re-bouncing a body every step. Launch only runs for a
            // non-null body, so a null rigidbody is never in the list.
            if (activebodies.Contains(body))
                return;

            // The character is looked up on the rigidbody's object, or on the collider when there
            // is no rigidbody, checking parents as a fallback each time.
            JBCharacter player = null;
            if (body != null) {
                player = body.GetComponent<JBCharacter>();

                if (player == null)
                    player = body.GetComponentInParent<JBCharacter>();
            } else {
                player = collider.GetComponent<JBCharacter>();

                if (player == null)
                    player = collider.GetComponentInParent<JBCharacter>();
            }

            Vector3 vel = body != null ? body.velocity : Vector3.zero;

            if (player != null) {
                if (player.type == CharacterType.Firefly)
                    return;

                vel.y = player.jumpArc.InitialVelocity(player.transform.position, player.controller.gravityScale, player.controller.directionX, trampolineFactor).y;

                // Surface alignment stays off for the first 0.1 seconds of the bounce, until the
                // delayed callback turns it back on.
                player.controller.UseSurfaceAlignment = false;

                BBJuice.NextThink(0.1f, () => { player.controller.UseSurfaceAlignment = true; });

                // Active input is cleared once, when the character first starts using the
                // trampoline.
                if (!player.usingTrampoline) {
                    PlayerControl.ClearActiveCharacterInput(player);
                    player.usingTrampoline = true;
                }
            } else
                vel.y = trampolineForce;

            SoundFactory.Prefetch("mushroomBounce").Play().SetPosition(transform.position);

            vel.x = 0;
            graphic.transform.localScale = Vector3.one;
            // The graphic is reset to unit scale, then tweens from a wide, flat squash back to
            // normal over one second.
            BBJuice.ScaleFrom(graphic, new Vector3(1.7f, 0.6f, 1.7f), 1f, BBJuice.Options.TweenElasticOut().Single("bounce"));

            if (body != null)
                Launch(body, vel);
        }
	}

	/// <summary>
	/// The end point takes the trampoline's x and the bounce origin's world height, and keeps the
	/// body's own z.
	/// </summary>
	void Launch(Rigidbody body, Vector3 vel) {
		Vector3 start = body.position;
		Vector3 end = start;
		end.x = transform.position.x;
		end.y = transform.TransformPoint(bounceOrigin).y;

		// Below the origin, the body turns kinematic and slides up over distance divided by launch
		// speed, so 2 units at speed 10 takes 0.2 seconds. When the slide ends it gets the launch
		// velocity and leaves the active list.
		if (start.y < end.y) {
			body.velocity = Vector3.zero;
			body.isKinematic = true;
			activebodies.Add(body);

            BBJuice.Juice(
                this,
                t => body.position = bbMath.Lerp(start, end, t),
                (start - end).magnitude / vel.magnitude,
                BBJuice.Options.CallbackEnd(obj => { body.isKinematic = false; body.velocity = vel; activebodies.RemoveAll(b => b == body); }).FixedTime().Single("align")
            );
		} else {
			// At or above the origin, the body is placed there at once and launched. It stays
			// blocked from another bounce for 2 seconds.
			activebodies.Add(body);
			body.position = end;
			body.velocity = vel;
			BBJuice.NextThink(2f, () => activebodies.RemoveAll(b => b == body));
		}
	}

	void OnDrawGizmos() {
		// Shows the bounce origin and a line from it to the pivot in the editor.
		Gizmos.DrawWireSphere(transform.TransformPoint(bounceOrigin), 0.1f);
		Gizmos.DrawLine(transform.TransformPoint(bounceOrigin), transform.position);
	}

	/// <summary>
	/// Fills in the graphic from a direct child named "graphic" in any letter case.
	/// </summary>
	void OnValidate() {
		if(graphic == null) {
			foreach(Transform child in transform) {
				if(child.name.ToLower() == "graphic") {
					graphic = child.gameObject; break;
				}
			}
		}
	}
}
