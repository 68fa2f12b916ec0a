using UnityEngine;

public class Pushable : MonoBehaviour {
	
	// For push achievement, only do once
	private bool elephantPushed;
	
	// Get our pushable component for anything
	public static bool Get(Component component, out Pushable pushable)
	{
		if(component == null) {
			pushable = null;
		} else {
			pushable = component.GetComponent<Pushable>();
		}
		return pushable != null;
	}
	
	// Ek u hab pushed
	public void ElephantPushed()
	{
		// Only objects named with "Rock_" count, and each rock counts at most once toward the
		// 50-push achievement.
		if(!this.elephantPushed && name.StartsWith("Rock_")) {
			// Achievement
			float current = Profiles.CurrentProfile.metrics.Add("elePush", 1);
			Profiles.CurrentProfile.TestAchievement("[elephantrocks50]", current, 50);
			this.elephantPushed = true;
		}
	}
}
