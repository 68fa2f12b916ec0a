/*
 * Marks an object as a hazard and applies it to rigidbodies that touch it, by trigger or by
 * collision depending on a toggle. In kill mode every IDamagable under the struck body gets
 * OnDamage, or a GameEnding hazard reloads the current level. In knockback mode a character is
 * pushed away from the nearest point on a local polyline and stunned, and its collisions with this
 * hazard's colliders are ignored for half a second. The graphic then tilts toward the hit and
 * springs back.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Hazard : MonoBehaviour 
{
	/// <summary>
	/// Checks the component itself first, then looks for a Hazard on its GameObject.
	/// </summary>
	public static bool In(Component component)
	{
		if (component is Hazard)
			return true;

		if (component == null)
			return false;
		
		return component.GetComponent<Hazard>() != null;
	}

	public static bool Get(Component component, out Hazard hazard)
	{
		if (component is Hazard)
		{
			hazard = component as Hazard;
		}
		else if (component == null)
		{
			hazard = null;
		}
		else
		{
			hazard = component.GetComponent<Hazard>();
		}

		return hazard != null;
	}

	[SerializeField]
	private HazardType _type;
	public HazardType Type
	{
		get { return _type; }
		set { _type = value; }
	}

	[NamedToggle("OnCollision", "OnTrigger", true)]
	[SerializeField]
	private bool _isCollision;
	public bool IsCollision
	{
		get { return _isCollision; }
		set { _isCollision = value; }
	}

	[NamedToggle("Knockback", "Kill", true)]
	[SerializeField]
	private bool _isKnockback;
	public Vector3 knockbackPreferredVector;

	[InspectorNote("Settings", "Here be Dragons")]
	public List<Vector3> knockbackPoly;
	public float knockbackSpeed;

	[SerializeField]
	private Transform _graphic;

	[Range(0, 1)]
	[SerializeField]
	private float _wiggleStrength = 0.125F;

	/// <summary>
	/// Filled in Awake with every collider under this object, inactive ones included, for the
	/// collision-ignore window.
	/// </summary>
	private List<Collider> _localColliders = new List<Collider>();
	/// <summary>
	/// Bodies still inside the 0.5 s ignore window; collision damage skips them so a single
	/// knockback is not repeated.
	/// </summary>
	private List<Rigidbody> affectedBodies = new List<Rigidbody>();

	void Awake()
	{
		GetComponentsInChildren<Collider>(true, _localColliders);
	}

	/// <summary>
	/// Searches the component's object and its active children only, since includeInactive is not
	/// passed.
	/// </summary>
	public List<IDamagable> GetDamagable(Component component)
	{
		if (component == null)
			return new List<IDamagable>();

		MonoBehaviour[] coms = component.GetComponentsInChildren<MonoBehaviour>();
		List<IDamagable> damagables = new List<IDamagable>();

		for (int i = 0; i < coms.Length; ++i)
		{
			IDamagable d = coms[i] as IDamagable;

			if (d != null)
			{
				damagables.Add(d);
			}
		}

		return damagables;
	}

	void OnTriggerEnter(Collider other)
	{
		// Used only in trigger mode, and other triggers are skipped so that only solid colliders
		// are hit.
		if (_isCollision || other.isTrigger)
			return;

		Damage(other.attachedRigidbody);
	}

	void OnCollisionEnter(Collision collision)
	{
		if (!_isCollision)
			return;

		// The contact index is never used; the check runs at most once and only when there is at
		// least one contact.
		for (int i = 0; i < collision.contacts.Length; ++i)
		{
			if (!affectedBodies.Contains(collision.collider.attachedRigidbody))
			{
				Damage(collision.collider.attachedRigidbody);
				break;
			}
		}
	}

	void Damage(Component component)
	{
		if (component == null)
			return;

		List<IDamagable> damagables = GetDamagable(component);

		Vector3 knockbackPoint = Vector3.zero;

		if (knockbackPoly != null && knockbackPoly.Count > 0)
		{
			// The body's position is moved into hazard-local space, snapped to the closest point
			// on the polyline, then moved back to world space.
			knockbackPoint = transform.TransformPoint(bbMath.ClosestPointToPolyLine(knockbackPoly.ToArray(), transform.InverseTransformPoint(component.transform.position)));
		}
		else
		{
			Debug.Log(string.Format("{0} {1}", !(knockbackPoly == null), (knockbackPoly != null && knockbackPoly.Count > 0)));
		}

		if (!_isKnockback)
		{
			for (int i = 0; i < damagables.Count; ++i)
			{
				// A GameEnding hazard reloads the level on the first damagable instead of damaging
				// it; with no damagables nothing happens.
				if (_type == HazardType.GameEnding)
				{
                    Application.LoadLevel(Application.loadedLevel);
					break;
				}

				damagables[i].OnDamage(this);
			}
		}
		else
		{
			// The direction is flattened to XY, normalised, biased by knockbackPreferredVector
			// turned into world space, then normalised again. E.g. away (1,0,0) plus preferred
			// (0,1,0) gives about (0.707,0.707,0).
			Vector3 knockbackDirection = component.transform.position - knockbackPoint;

			knockbackDirection.z = 0;
			knockbackDirection.Normalize();
			knockbackDirection += transform.TransformDirection(knockbackPreferredVector);
			knockbackDirection.Normalize();
			knockbackDirection.z = 0;

			Debug.DrawRay(component.transform.position, knockbackDirection * 2.0F, Color.yellow, 1.0F);
			Debug.DrawLine(component.transform.position, transform.position, Color.white, 1.0F);

			JBCharacter character = null;

			if (JBCharacter.GetCharacter(component, out character))
			{
				// Knockback
				Collider characterCollider = character.GetComponent<Collider>();

				if (characterCollider.attachedRigidbody != null)
				{
					// VelocityChange ignores mass and adds knockbackSpeed straight to the
					// velocity.
					characterCollider.attachedRigidbody.AddForce(knockbackDirection * knockbackSpeed, ForceMode.VelocityChange);
					Debug.DrawRay(characterCollider.transform.position, characterCollider.attachedRigidbody.velocity, Color.red, 1.0F);
				}

				// Disable Collisions

				affectedBodies.Add(characterCollider.attachedRigidbody);

				foreach (Collider c in _localColliders)
				{
					Physics.IgnoreCollision(characterCollider, c, true);
				}

				// After 0.5 s collisions are restored and the body leaves affectedBodies, which
				// allows the next hit.
				BBJuice.NextThink(0.5F, () => 
                       {
					foreach (Collider c in _localColliders)
					{
						Physics.IgnoreCollision(characterCollider, c, false);
					}

					affectedBodies.Remove(characterCollider.attachedRigidbody);
				});

				// Trigger Effect
				ObjectFactory.Prefetch("StunEffect").Position(knockbackPoint).LookAtVector(knockbackDirection).Spawn();
				SoundFactory.Prefetch("damageImpact").SetPosition(knockbackPoint).Play();

				// Stun Player
				character.Stun();
			}
		}

		// The graphic only tilts when something damageable was hit and the polyline supplied a
		// knockback point.
		if (_graphic != null && damagables.Count > 0 && knockbackPoly != null && knockbackPoly.Count > 0)
		{
			// The strength is divided by the X scale, so larger hazards tilt less: 0.125 at scale
			// 2 gives 0.0625. The graphic then springs back to zero local rotation with an elastic
			// tween.
			_graphic.rotation = bbMath.Lerp(transform.rotation, Quaternion.LookRotation(_graphic.forward, knockbackPoint), _wiggleStrength / transform.lossyScale.x);

			BBJuice.RotateTo(_graphic.gameObject, Vector3.zero, 1.0F, 
			                 BBJuice.Options.UseLocalSpace().TweenElasticOut().Single("stun"));
		}
	}

	void OnDrawGizmos()
	{
		Gizmos.matrix = transform.localToWorldMatrix;
		Gizmos.color = Color.yellow;
		Gizmos.DrawRay(Vector3.zero, knockbackPreferredVector);
	}

	void OnDrawGizmosSelected()
	{
		Gizmos.matrix = transform.localToWorldMatrix;
		Gizmos.color = Color.red;

		if (knockbackPoly != null)
		{
			// Draws one segment between each pair of neighbouring points; a single point draws
			// nothing.
			for (int i = 1; i < knockbackPoly.Count; ++i)
			{
				Gizmos.DrawLine(knockbackPoly[i - 1], knockbackPoly[i]);
			}
		}
	}
}
