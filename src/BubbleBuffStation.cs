/*
 * Grants a BubbleBuff when touched, and plays its own animator triggers and an inflate sound
 * whenever the pickup is shown or hidden.
 */
using UnityEngine;

public class BubbleBuffStation : BuffStation {
	[SerializeField]
	private Animator animator;

	protected override void ApplyBuff (BuffableBehaviour target) {
		target.AddBuff (new BubbleBuff (this));
	}

	protected override void ShowPickup (bool show) {
		if (animator != null) {
			animator.SetTrigger (show ? "reactivate" : "deactivate");
		}

		if (show) {
			SoundFactory.Prefetch ("bubbleInflate")
				.SetPosition (transform.position, false)
				.Play ();
		}
	}
}
