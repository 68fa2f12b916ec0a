/*
 * Scales a target by a factor, 0.5 by default, applying it to both its transform and its grounded
 * test radius. While active, the buff's name is added to the target's ignoreBuffs. Purge divides
 * by the same factor, so the factor must not be zero.
 */
using UnityEngine;

public class ScaleBuff : Buff {
    public ScaleBuff(BuffStation station) : this (station, 0.5f) {
        Name = "scale";
    }

    public ScaleBuff(BuffStation station, float scale) : base(station) {
        Name = "scale";
        Scale = scale;
    }

	public float Scale { get; private set; }
    PlatformControllerJB controller;

    private Vector3 MultiplyScale(Vector3 localScale, float factor) {
        localScale *= factor;
        return localScale;
    }

	public override void Apply (BuffableBehaviour target) {
		base.Apply (target);

        controller = Target.GetComponent<PlatformControllerJB>();
        controller.groundedTestRadius *= Scale;

		Target.ignoreBuffs.Add(Name);
        Target.transform.localScale = MultiplyScale(Target.transform.localScale, Scale);
	
        SoundFactory.Prefetch ("shrink")
            .SetPosition (target.transform.position, false)
            .Play ();
	}
	
	public override void Purge () {
		if (Target == null)
			return;
		
        // Example: a local scale of 2 with factor 0.5 becomes 1 in Apply, and 1 times 1/0.5 brings
        // it back to 2 here.
        Target.transform.localScale = MultiplyScale(Target.transform.localScale, 1f / Scale);
        controller.groundedTestRadius /= Scale;
		Target.ignoreBuffs.Remove(Name);
        
        base.Purge ();
	}
}
