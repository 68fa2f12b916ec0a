using UnityEngine;

/// <summary>
/// A looping sprite sequence that a hint widget plays in place of the hint's still sprite.
/// </summary>
public class HintAnimation : ScriptableObject
{
    public Sprite[] frames;
    public float framesPerSecond = 8f;

    /// <summary>
    /// The frame shown the given number of seconds after the animation started; null when there
    /// are no frames.
    /// </summary>
    public Sprite Frame(float time)
    {
        if (frames == null || frames.Length == 0)
        {
            return null;
        }

        int index = Mathf.FloorToInt(Mathf.Max(0f, time) * framesPerSecond) % frames.Length;
        return frames[index];
    }
}
