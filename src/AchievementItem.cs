/*
 * Holds the display data for one achievement and reads its progress from the current profile. With
 * no current profile it reports zero progress and an empty description; otherwise completion and
 * the shown description both follow from that progress.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class AchievementItem
{
    public string name;
    public string title;
    public string description;
    public string earnedDescription;
    public Sprite image;
    public int score;
    public bool enabled = true;

    public AchievementItem(string name, string title, string description, string earnedDescription, int score)
    {
        // The stored name is wrapped in brackets, so "gold" becomes "[gold]". The bracketed form
        // is the key passed to AchievementProgress.
        this.name = string.Format("[{0}]", name);
        this.title = title;
        this.description = description;
        this.earnedDescription = earnedDescription;
        this.score = score;
    }

    public float Progress
    {
        get
        {
            if (Profiles.HasCurrentProfile == false)
                return 0.0f;

            return Profiles.CurrentProfile.AchievementProgress(name);
        }
    }

    public bool Complete
    {
        get
        {
            // Progress of 1.0 or more counts as complete, so a value that overshoots, such as 1.2,
            // is still complete.
            return Progress >= 1.0f;
        }
    }

    public string Description
    {
        get
        {
            if (Profiles.HasCurrentProfile == false)
                return string.Empty;

            return Complete == false ? description : earnedDescription;
        }
    }
}
