using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Trigger that washes buffs off whatever enters it: the buffs named in buffs, or every buff when
/// none are named.
/// </summary>
public class PurgeBuffs : MonoBehaviour
{
	public List<string> buffs = new List<string>();

	protected virtual void OnTriggerEnter(Collider other) {
		if (!enabled)
			return;

		// Buffs live on the body's object, so the rigidbody is asked first.
		Component target = (other.attachedRigidbody != null) ? (Component)other.attachedRigidbody : other;
		BuffableBehaviour buffable = null;

		if (BuffableBehaviour.Get(target, out buffable)) {
			if (buffs == null || buffs.Count == 0) {
				buffable.RemoveAllBuffs();
			} else {
				foreach (string buff in buffs) {
					buffable.RemoveAllBuffs(buff);
				}
			}
		}
	}
}
