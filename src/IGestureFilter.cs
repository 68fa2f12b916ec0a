using UnityEngine;

/// <summary>
/// A component beside BBGesture that decides whether a new touch at a screen position is tracked.
/// </summary>
public interface IGestureFilter
{
	bool Filter(Vector2 position);
}
