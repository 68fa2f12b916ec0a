using System;

public class Hedgehog : JBCharacter
{
	public override void OnDamage (Hazard hazard)
	{
		// Spikes never hurt the hedgehog; every other hazard does.
		if (hazard.Type != HazardType.Spikes) {
			base.OnDamage (hazard);
		}
	}
}
