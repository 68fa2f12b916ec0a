using UnityEngine;

/// <summary>
/// Marks an int field that holds a LevelBlockData group index, for a drawer that lists the groups
/// by name; it can limit the list to feature groups and offer "none" (-1).
/// </summary>
public class LevelBlockGroupAttribute : PropertyAttribute {
	public readonly bool featuresOnly;
	public readonly bool allowNone;

	public LevelBlockGroupAttribute(bool featuresOnly, bool allowNone) {
		this.featuresOnly = featuresOnly;
		this.allowNone = allowNone;
	}
}
