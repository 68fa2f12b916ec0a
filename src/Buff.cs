/*
 * Base buff that records the station that granted it and the target that holds it. Apply and Purge
 * mark the station in use and then free, and the station's InUse setter hides and shows its pickup
 * in response. Movement multipliers default to 1.
 */
using UnityEngine;

public class Buff {
	public Buff(BuffStation station) {
		Station = station;
		HorizontalMovement = 1f;
		VerticalMovement = 1f;
	}

	public string Name { get; protected set; }
	public BuffStation Station { get; private set; }
	public BuffableBehaviour Target { get; private set; }

	public float HorizontalMovement { get; protected set; }
	public float VerticalMovement { get; protected set; }

	public virtual void Fail(BuffableBehaviour target) {
		if (Station != null) {
			// On a free station, setting true and then false plays its hide reaction and then its
			// show reaction, and leaves the station free.
			Station.InUse = true;
			Station.InUse = false;
		}		
	}

	public virtual void Apply(BuffableBehaviour target) {
		Target = target;
		
		if (Station != null) {
			Station.InUse = true;
		}
	}

	public virtual void Purge() {
		Target = null;

		if (Station != null) {
			Station.InUse = false;
		}
	}

	public virtual void Update() {
	}
}
