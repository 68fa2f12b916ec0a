/*
 * Kills Crushable objects whose crushResistence is below crushForce, either on collision or, for
 * crushOnTrigger objects, on trigger entry.
 */
using UnityEngine;
using System.Collections.Generic;

public class Crusher: MonoBehaviour
{
	public float crushForce = 10f;

	void OnCollisionEnter(Collision collision)
	{
		if (collision.contacts.Length > 0)
		{
			HashSet<Crushable> crushed = new HashSet<Crushable>();
			for (int i = 0; i < collision.contacts.Length; i++)
			{
				Crushable crushable = null;

				// The rigidbody is searched only when the contact's own collider has no Crushable;
				// the HashSet makes sure each object is killed once even when it has many
				// contacts.
				if (Crushable.Get(collision.contacts[i].otherCollider, out crushable) ||
					Crushable.Get(collision.contacts[i].otherCollider.attachedRigidbody, out crushable))
				{
					if (crushable.crushResistence < crushForce && crushed.Add(crushable))
					{
						crushable.Kill();
					}
				}
			}
		}
	}
	
	void OnTriggerEnter(Collider other)
	{
		Crushable crushable = null;

		if (Crushable.Get(other, out crushable))
		{
			if (crushable.crushOnTrigger && crushable.crushResistence < crushForce)
			{
				// The crusher loses speed in proportion to the resistance: resistance 5 against
				// force 10 gives 0.5, halving both linear and angular velocity. This needs a
				// Rigidbody on the same object.
				float velocityFactor = Mathf.Clamp01(crushable.crushResistence / crushForce);

				GetComponent<Rigidbody>().velocity      -= GetComponent<Rigidbody>().velocity      * velocityFactor;
				GetComponent<Rigidbody>().angularVelocity -= GetComponent<Rigidbody>().angularVelocity * velocityFactor;

				crushable.Kill();
			}
		}
	}
}
