using UnityEngine;

/// <summary>
/// A place where a giraffe can lie down as a bridge. Placed beside the ContextObject that offers
/// the plank action; the giraffe topples towards the chosen side through angle degrees.
/// </summary>
public class PlankZone : MonoBehaviour
{
	public bool fallLeft;

	[Range(0f, 180f)]
	public float angle = 90f;

	/// <summary>
	/// The facing the giraffe takes before falling: -1 for left, 1 for right.
	/// </summary>
	public float FallDirection
	{
		get { return fallLeft ? -1f : 1f; }
	}
}
