using UnityEngine;
using System.Collections.Generic;

public class ReportCollisions : MonoBehaviour {
	public List<Collider> colliders = new List<Collider>();
	public List<Collider> thisColliders = new List<Collider>();

	/// <summary>
	/// Keeps distinct colliders currently touching, both other and own, with no duplicates.
	/// </summary>
	private void OnCollisionEnter(Collision collision)
	{
		for(int i = 0; i < collision.contacts.Length; i++) {
			if(!colliders.Contains(collision.contacts[i].otherCollider))
				colliders.Add(collision.contacts[i].otherCollider);
			if(!thisColliders.Contains(collision.contacts[i].thisCollider))
				thisColliders.Add(collision.contacts[i].thisCollider);
		}
	}
	
	private void OnCollisionExit(Collision collision)
	{
		// Removal uses the exit contacts, so a collider leaves the lists whenever any contact with
		// it ends.
		for(int i = 0; i < collision.contacts.Length; i++) {
			colliders.RemoveAll(c => c == collision.contacts[i].otherCollider);
			thisColliders.RemoveAll(c => c == collision.contacts[i].thisCollider);
		}
	}
}
