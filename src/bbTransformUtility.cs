/*
 * Applies one hide-flags value to a GameObject and, by recursing over child transforms, to every
 * descendant.
 */
using UnityEngine;

public class bbTransformUtility
{
	public static void SetHideFlags( GameObject argGameObject, HideFlags argHideFlags )
	{
		argGameObject.hideFlags = argHideFlags;

		foreach( Transform transform in argGameObject.transform )
		{
			SetHideFlags( transform.gameObject, argHideFlags );
		}
	}
}
