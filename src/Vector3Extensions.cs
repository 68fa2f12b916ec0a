using UnityEngine;

/// <summary>
/// Per-component helpers for Vector3.
/// </summary>
public static class Vector3Extensions
{
	public static Vector3 Abs(this Vector3 vector)
	{
		return new Vector3(Mathf.Abs(vector.x), Mathf.Abs(vector.y), Mathf.Abs(vector.z));
	}

	/// <summary>
	/// -1, 0 or 1 per component. Unlike Mathf.Sign a zero stays zero, so an axis the vector does
	/// not use stays unused.
	/// </summary>
	public static Vector3 Sign(this Vector3 vector)
	{
		return new Vector3(Sign(vector.x), Sign(vector.y), Sign(vector.z));
	}

	static float Sign(float value)
	{
		return (value > 0f) ? 1f : ((value < 0f) ? -1f : 0f);
	}
}
