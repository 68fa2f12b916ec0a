/*
 * Keeps a static registry of enabled blockers, so other colliders can be excluded from all of them
 * at once. Each blocker has a solid second box collider, sized and centered like the first one.
 * OnEnable builds that collider and registers the instance, and OnDisable removes it. Ignore
 * toggles collision between each registered blocker collider and the given one.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(BoxCollider))]
public class BlockBabyOstrichUncurl : MonoBehaviour {

	BoxCollider _collider;
	BoxCollider _trigger;

	public static bool Get(Component component, out BlockBabyOstrichUncurl uncurl) {
		if (component == null) {
			uncurl = null;
			return false;
		}

		uncurl = component.GetComponent<BlockBabyOstrichUncurl>();

		return uncurl != null;
	}

	public static List<BlockBabyOstrichUncurl> blockers { get; private set; }

	public BoxCollider blockerCollider { get { return _collider; } }


	public static void Ignore(Collider collider) {
		Ignore (collider, true);
	}

	/// <summary>
	/// Only blockers registered at call time are affected; a blocker enabled later still collides
	/// with this collider.
	/// </summary>
	public static void Ignore(Collider collider, bool ignore) {
		if (blockers != null && collider != null) {
			foreach (var unCurl in blockers) {
				Physics.IgnoreCollision (unCurl.blockerCollider, collider, ignore);
			}
		}
	}

	void OnEnable() {
		ValidateColliders ();

		if (blockers == null)
			blockers = new List<BlockBabyOstrichUncurl> ();

		if (!blockers.Contains (this))
			blockers.Add (this);
	}

	void OnDisable() {
		if (blockers != null) {
			blockers.RemoveAll (b => b == this);
		}
	}

	[ContextMenu("Validate Colliders")]
	void ValidateColliders () {
		if (_trigger == null) {
			_trigger = GetComponent<BoxCollider> ();
		}

		// Added at runtime and cached, so repeated enables reuse it; the first BoxCollider found
		// stays as _trigger.
		if (_collider == null) {
			_collider = gameObject.AddComponent<BoxCollider> ();
		}

		_collider.size = _trigger.size;
		_collider.center = _trigger.center;
	}
}
