/*
 * Holds a target in place by zeroing its velocity and its controller's gravity, and saves the old
 * gravity scale for Purge to restore. ApplyBuff reuses an existing instance, so repeated calls do
 * not stack. Targets without a PlatformControllerJB are left unchanged.
 */
using UnityEngine;

public class ZeroGravityBuff : Buff {
    public ZeroGravityBuff() : base(null) {
        Name = "zerogravity";
		HorizontalMovement = 1f;
		VerticalMovement = 1f;
    }

	public static ZeroGravityBuff ApplyBuff(BuffableBehaviour buffable) {
		ZeroGravityBuff zerogBuff = buffable.GetBuff<ZeroGravityBuff> ();
		
		if (zerogBuff == null) {
			zerogBuff = new ZeroGravityBuff ();
			buffable.AddBuff (zerogBuff);
		}
		
		return zerogBuff;
	}

    float _gravityScale;

	public override void Apply (BuffableBehaviour target) {
        base.Apply (target);

        PlatformControllerJB controller = target.GetComponent<PlatformControllerJB>();

        if (controller != null) {
            _gravityScale = controller.gravityScale;
            // Assigning a Vector2 to the 3D velocity converts it with z set to 0, so all three
            // components become zero.
            target.GetComponent<Rigidbody>().velocity = Vector2.zero;
            controller.gravityScale = 0f;
        }
    }
    
    public override void Purge () {
        if (Target != null) {
            PlatformControllerJB controller = Target.GetComponent<PlatformControllerJB>();

            if (controller != null) {
                controller.gravityScale = _gravityScale;
            }
        }

        base.Purge ();
    }
}
