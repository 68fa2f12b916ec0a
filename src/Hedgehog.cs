using System;

public class Hedgehog : JBCharacter
{
	public override void OnDamage (Hazard hazard)
	{
		// Spikes never hurt the hedgehog; every other hazard, or none (Kill), does.
		if (hazard == null || hazard.Type != HazardType.Spikes) {
			base.OnDamage (hazard);
		}
	}
}
