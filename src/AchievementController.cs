/*
 * Global object holding a public, serialized list of AchievementItem entries.
 */
using UnityEngine;
using System.Collections.Generic;

public class AchievementController : GlobalObject<AchievementController> {
    public List<AchievementItem> achievements;
}
