/*
 * GameObject versions of the find-or-add helpers: return the existing component of type T, or add
 * one. The ref overload keeps a cached reference only when it belongs to this GameObject.
 */
using UnityEngine;

namespace PelviVio
{
	public static class GameObjectExtensions
	{
		public static T GuaranteeComponent<T>(this GameObject gameObject) where T : Component
		{
			T c = gameObject.GetComponent<T>();

			if(c == null)
				c = gameObject.AddComponent<T>();

			return c;
		}

		public static void GuaranteeComponent<T>(this GameObject gameObject, ref T c) where T : Component
		{
			if(c != null && c.gameObject == gameObject)
				return;

			c = GuaranteeComponent<T>(gameObject);
		}
	}
}
