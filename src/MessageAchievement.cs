/*
 * Builds a message for an achievement item and sends it at once, unless the item is null.
 */
using UnityEngine;

public class MessageAchievement : Message {
	public AchievementItem achievementItem;
	
	public MessageAchievement(AchievementItem achievementItem) {
		this.achievementItem = achievementItem;
		if(achievementItem != null)
			this.SendMessage();
	}
	
	public static MessageAchievement Send(AchievementItem achievementItem) {
		return new MessageAchievement(achievementItem);
	}
}
