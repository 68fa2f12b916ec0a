/*
 * Makes a buffable target float in a bubble. Apply turns gravity upward at half strength, doubles
 * the grounded test height, blends animator layer 1 in over 0.2 seconds, shows the character's
 * bubble and uses a seed pickup. Purge undoes each of these changes. The grounded height is kept
 * in a field so that Purge can restore it, which means Apply must run before Purge.
 */
using UnityEngine;

public class BubbleBuff : Buff {
	public BubbleBuff(BuffStation station) : base (station) {
		Name = "bubble";
	}

	public float Scale { get; private set; }

	float groundedHeight;

	PlatformControllerJB controller;

	public override void Apply (BuffableBehaviour target) {
		base.Apply (target);

		controller = target.GetComponent <PlatformControllerJB> ();
		// Example: a gravityScale of 1 becomes -0.5, so the body rises. Purge takes the absolute
		// value and doubles it, which gives 1 again.
		controller.gravityScale = -Mathf.Abs (controller.gravityScale) * 0.5f;

		// The current weight is read first so the blend starts from where the layer is now and
		// does not jump.
		float weight = controller.animator.GetLayerWeight (1);

		BBJuice.Juice (controller, delegate(float t) {
			controller.animator.SetLayerWeight (1, bbMath.Lerp (weight, 1f, t));
		}, 0.2f);

		JBCharacter character;

		if (JBCharacter.GetCharacter (controller, out character)) {
			character.ShowBubble ();
			character.UsePickup (PickupItem.WatermelonSeed);
		}

		groundedHeight = controller.groundedTestHeight;
		controller.groundedTestHeight *= 2f;

		SoundFactory.Prefetch ("bubbleEnter")
			.SetPosition (target.transform.position, false)
			.Play ();
	}

	public override void Purge () {
		// Target is null before Apply and after a finished Purge, so a second Purge returns here
		// and does not change gravity again.
		if (Target == null)
			return;
		
		controller.gravityScale = Mathf.Abs (controller.gravityScale) * 2;
		controller.groundedTestHeight = groundedHeight;

		float weight = controller.animator.GetLayerWeight (1);
		
		BBJuice.Juice (controller, delegate(float t) {
			controller.animator.SetLayerWeight (1, bbMath.Lerp (weight, 0f, t));
		}, 0.2f);
				
		JBCharacter character;
		
		if (JBCharacter.GetCharacter (controller, out character)) {
			character.HideBubble ();
		}
		
		SoundFactory.Prefetch ("bubbleExit")
			.SetPosition (Target.transform.position, false)
			.Play ();
		
		base.Purge ();
	}
}
