using UnityEngine;

/// <summary>
/// BBJuice tweens called on the GameObject they animate.
/// </summary>
public static class BBJuiceExtensions
{
	public static Coroutine ScaleTo(this GameObject gameObject, Vector3 targetScale, float duration, BBJuiceOptions options)
	{
		return BBJuice.ScaleTo(gameObject, targetScale, duration, options);
	}
}
