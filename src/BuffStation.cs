/*
 * Base for pickups that grant a buff on trigger contact. The granted buff sets InUse, and the
 * setter toggles the pickup graphic only when the value actually changes. While the station is in
 * use, new contacts are ignored.
 */
using UnityEngine;

public abstract class BuffStation : MonoBehaviour {
	[SerializeField]
	private GameObject pickupGraphic;

	private bool _inUse = false;

	public bool InUse {
		get {
			return _inUse;
		}
		set {
			if (_inUse != value) {
				_inUse = value;
				ShowPickup(!_inUse);
			}
		}
	}

	protected virtual void ApplyBuff(BuffableBehaviour target) {}

	protected virtual void ShowPickup(bool show) {
		if (pickupGraphic != null) {
			pickupGraphic.SetActive(show);
		}
	}

	void OnTriggerEnter (Collider other) {
		if (_inUse || other.isTrigger)
			return;

		BuffableBehaviour character = other.GetComponentInParent<BuffableBehaviour>();

		if (character != null) {
			ApplyBuff(character);
		}
	}
}
