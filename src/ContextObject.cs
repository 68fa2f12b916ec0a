/*
 * Marks a scene object that characters can interact with, and keeps every enabled one in a static
 * list that GetContextObjects filters by character type. Each Relation ties a context type to the
 * allowed character types and a reach. Enabling or disabling an object refreshes PlayerControl's
 * context, and trigger stay or exit makes the touching character push its context again.
 */
using System.Collections.Generic;
using UnityEngine;

public class ContextObject : MonoBehaviour
{
	[System.Serializable]
	public class Relation
	{
		public ContextType type;
		public List<CharacterType> validCharacters;
		public float maxDistance;
		public SphereCollider collider;

		public bool Valid(CharacterType type)
		{
			return validCharacters.Contains(type);
		}

		public void Validate(ContextObject context)
		{
			var coll = collider;

			if (coll != null)
			{
				// Sizes the trigger so its world radius matches maxDistance, using only the x
				// scale: maxDistance 3 under a scale of 2 gives a local radius of 1.5.
				coll.radius = maxDistance / context.transform.lossyScale.x;
			}
		}
	}

	public List<Relation> relations;
	public int offset;

	public static List<ContextObject> globalContextObjects = new List<ContextObject>();
	public static List<ContextObject> GetContextObjects(JBCharacter character)
	{
		return globalContextObjects.FindAll(g => g.Valid(character.type));
	}

	public bool Valid(CharacterType type)
	{
		// An object with no relations is valid for no character.
		if (relations == null || relations.Count == 0) return false;
		return relations.Find(r => r.Valid(type)) != null;
	}

	public ContextType GetType(CharacterType type)
	{
		var rel = relations.Find(r => r.Valid(type));
		if (rel != null)
			return rel.type;

		return ContextType.None;
	}

	void OnTriggerStay(Collider other)
	{
		JBCharacter character = null;
		if (JBCharacter.GetCharacter(other, out character))
		{
			character.PushContext();
		}
	}

	void OnTriggerExit(Collider other)
	{
		JBCharacter character = null;
		if (JBCharacter.GetCharacter(other, out character))
		{
			character.PushContext();
		}
	}

	void OnEnable()
	{
		if (!globalContextObjects.Contains(this))
		{
			globalContextObjects.Add(this);
		}
		PlayerControl.UpdateContext();
	}

	void ValidateColliders()
	{
		relations.ForEach(rel => rel.Validate(this));
	}

	public bool IsValid(JBCharacter character, float radius)
	{
		float distance = (character.ContextCenter - transform.position).magnitude;
		// Subtracts the caller's radius so a larger reach finds objects sooner: distance 5 with
		// radius 1 leaves 4, which passes a relation with maxDistance 4.5.
		float actualDistance = distance - radius;

		foreach(Relation rel in relations)
		{
			if (rel.Valid(character.type) && rel.maxDistance > 0f && rel.maxDistance > actualDistance)
			{
				return true;
			}
		}

		return false;
	}

	void FixedUpdate()
	{
		// Resizing on every physics step keeps the trigger spheres matched to scale or reach
		// changes made at runtime.
		ValidateColliders();
	}

	void OnDisable()
	{
		globalContextObjects.RemoveAll(c => c == this);
		PlayerControl.UpdateContext();
	}

	void OnDrawGizmos()
	{
		foreach (var rel in relations)
		{
			if (rel.maxDistance > 0)
			{
				Gizmos.color = new Color(0.2f, 1f, 0.3f, 0.5f);
				Gizmos.DrawSphere(transform.position, rel.maxDistance);
				Gizmos.DrawWireSphere(transform.position, rel.maxDistance);
			}
		}
	}
}
