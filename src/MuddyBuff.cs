/*
 * Covers the target's graphic in mud by enabling the HASMUD_ON shader keyword and driving the
 * _MudCover property with the juice time over half a second, through a property block. Purge turns
 * the keyword off again. Targets without a graphic are left unchanged.
 */
using UnityEngine;

public class MuddyBuff : Buff {
    public MuddyBuff() : base(null) {
        Name = "muddy";
		HorizontalMovement = 1f;
		VerticalMovement = 1f;
    }

	public static MuddyBuff ApplyBuff(BuffableBehaviour buffable) {
        MuddyBuff buff = buffable.GetBuff<MuddyBuff>();

		if (buff == null) {
			buff = new MuddyBuff();
			buffable.AddBuff(buff);
		}

		return buff;
	}

	public override void Apply (BuffableBehaviour target) {
		base.Apply (target);

		if (target.graphic != null) {
			target.graphic.material.EnableKeyword("HASMUD_ON");
			MaterialPropertyBlock block = new MaterialPropertyBlock();
			
			BBJuice.Juice(target, delegate(float time) {
				target.graphic.GetPropertyBlock(block);
				block.AddFloat("_MudCover", time);
				target.graphic.SetPropertyBlock(block);
			}, 0.5f);
		}
	}

    public override void Purge() {
		if (Target.graphic != null) {
			Target.graphic.material.DisableKeyword("HASMUD_ON");
		}

		base.Purge();
	}
}
