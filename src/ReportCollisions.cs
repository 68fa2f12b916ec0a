/*
 * Tracks which colliders touch this object. On enter, each contact adds its colliders to the two
 * lists and maps the other collider to the own colliders it touched. Exit drops that other
 * collider and its entry.
 */
using UnityEngine;
using System.Collections.Generic;

public class ReportCollisions : MonoBehaviour {
	public List<Collider> colliders = new List<Collider>();
	public List<Collider> thisColliders = new List<Collider>();
	private Dictionary<Collider, List<Collider>> touching = new Dictionary<Collider, List<Collider>>();

	private void OnCollisionEnter(Collision collision)
	{
		// Colliders are checked before they are added, so a collision with several contact points
		// lists each distinct collider only once.
		for(int i = 0; i < collision.contacts.Length; i++) {
			if(!colliders.Contains(collision.contacts[i].otherCollider))
				colliders.Add(collision.contacts[i].otherCollider);
			if(!thisColliders.Contains(collision.contacts[i].thisCollider))
				thisColliders.Add(collision.contacts[i].thisCollider);
			List<Collider> own;
			// A list is created for an other collider on its first contact and reused on later
			// contacts.
			if(!touching.TryGetValue(collision.contacts[i].otherCollider, out own)) {
				own = new List<Collider>();
				touching[collision.contacts[i].otherCollider] = own;
			}
			if(!own.Contains(collision.contacts[i].thisCollider))
				own.Add(collision.contacts[i].thisCollider);
		}
	}
	
	private void OnCollisionExit(Collision collision)
	{
		// Removal uses the exiting collider, so it leaves the lists, along with any own collider
		// no longer touching anything.
		touching.Remove(collision.collider);
		colliders.Remove(collision.collider);
		thisColliders.RemoveAll(c => {
			foreach(List<Collider> own in touching.Values)
				if(own.Contains(c))
					return false;
			return true;
		});
	}
}
