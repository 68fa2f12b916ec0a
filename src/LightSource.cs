using UnityEngine;

/// <summary>
/// A light that droplets split into beams while it touches them. A negative source, such as a
/// firefly that is not glowing white, gives no light.
/// </summary>
public class LightSource : MonoBehaviour
{
	public bool negativeSource;

	/// <summary>
	/// The lit source on the collider, or on the body it belongs to; null when there is none or it
	/// is disabled or negative.
	/// </summary>
	public static LightSource Get(Collider collider)
	{
		if (collider == null)
		{
			return null;
		}

		LightSource source = collider.GetComponent<LightSource>();
		if (source == null && collider.attachedRigidbody != null)
		{
			source = collider.attachedRigidbody.GetComponentInChildren<LightSource>();
		}

		if (source == null || !source.isActiveAndEnabled || source.negativeSource)
		{
			return null;
		}
		return source;
	}
}
