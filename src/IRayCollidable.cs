using UnityEngine;

/// <summary>
/// Receives the ground-ray contacts of a platform controller, the ray counterpart of the trigger
/// enter, stay and exit messages.
/// </summary>
public interface IRayCollidable
{
	void OnRayEnter(Collider other);
	void OnRayStay(Collider other);
	void OnRayExit(Collider other);
}
