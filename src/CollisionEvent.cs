/*
 * Listen adds this component with a callback. The first collision after the start delay whose
 * callback returns true sets used and removes the component.
 */
using UnityEngine;
using System;

public class CollisionEvent : MonoBehaviour {
	public const float BUFFER = 135f/1000;
	public Func<CollisionEvent, Collision, bool> onCollision;

	public bool used;
	private float _startTime;

	public static CollisionEvent Listen(Component component, Func<CollisionEvent, Collision,bool> onCollision) {
		var c = component.gameObject.AddComponent<CollisionEvent>();
		c.onCollision += onCollision;

		return c;
	}

	private void Awake() {
		// Collisions up to Awake time plus BUFFER (0.135 s) are ignored.
		_startTime = Time.time + BUFFER;
	}

	private void OnCollisionEnter(Collision collision) {
		if(onCollision  != null && _startTime < Time.time && onCollision(this, collision)) {
			used = true;
			Destroy(this);
		}
    }
}
