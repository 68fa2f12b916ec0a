/*
 * Checks whether a component is, or shares an object with, this marker component.
 */
using UnityEngine;

public class IgnoreRaycastAlignment : MonoBehaviour
{
	public static bool Get(Component component, out IgnoreRaycastAlignment ignore)
	{
		if (component == null)
		{
			ignore = null;
		}
		else if (component is IgnoreRaycastAlignment)
		{
			ignore = component as IgnoreRaycastAlignment;
		}
		else
		{
			ignore = component.GetComponent<IgnoreRaycastAlignment>();
		}

		// Null input returns false and leaves ignore null.
		return (ignore != null);
	}

	public static bool Is(Component component)
	{
		IgnoreRaycastAlignment ignore = null;
		return Get(component, out ignore);
	}
}
