/*
 * Extension methods on any component for two jobs: finding components by interface type, and
 * getting a component of a given type from the same GameObject, adding one when none exists. Each
 * interface lookup first checks that T is an interface and throws NotSupportedException otherwise.
 * It then calls Unity's Type-based GetComponent family and converts the result to T. The single
 * lookups return null when nothing matches, and the plural ones return an empty array. The two
 * GuaranteeComponent overloads build on each other: the ref form checks a cached reference, and
 * only when that fails does it fall back to the find-or-add form.
 */
using System;
using UnityEngine;
using System.Linq;

namespace PelviVio
{
	public static class ComponentExtentions
	{
		public static T GetInterfaceComponent<T>(this Component component) where T : class
		{
			if (typeof(T).IsInterface == false)
				throw new NotSupportedException(string.Format("Type {0} provided must be an interface.", typeof(T)));

			return component.GetComponent(typeof(T)) as T;
		}

		public static T[] GetInterfaceComponents<T>(this Component component) where T : class
		{
			if (typeof(T).IsInterface == false)
				throw new NotSupportedException(string.Format("Type {0} provided must be an interface.", typeof(T)));

			// GetComponents returns Component instances, so each is cast through object to reach
			// T. ToArray copies the results, so the array does not change if components are later
			// added or removed.
			return component.GetComponents(typeof(T)).Select(c => (T)(object)c).ToArray();
		}

		public static T GetInterfaceComponentInChildren<T>(this Component component) where T : class
		{
			if (typeof(T).IsInterface == false)
				throw new NotSupportedException(string.Format("Type {0} provided must be an interface.", typeof(T)));

			return component.GetComponentInChildren(typeof(T)) as T;
		}

		public static T[] GetInterfaceComponentsInChildren<T>(this Component component) where T : class
		{
			if (typeof(T).IsInterface == false)
				throw new NotSupportedException(string.Format("Type {0} provided must be an interface.", typeof(T)));

			return component.GetComponentsInChildren(typeof(T)).Select(c => (T)(object)c).ToArray();
		}

		public static T GetInterfaceComponentInParent<T>(this Component component) where T : class
		{
			if (typeof(T).IsInterface == false)
				throw new NotSupportedException(string.Format("Type {0} provided must be an interface.", typeof(T)));

			return component.GetComponentInParent(typeof(T)) as T;
		}

		public static T[] GetInterfaceComponentsInParent<T>(this Component component) where T : class
		{
			if (typeof(T).IsInterface == false)
				throw new NotSupportedException(string.Format("Type {0} provided must be an interface.", typeof(T)));

			return component.GetComponentsInParent(typeof(T)).Select(c => (T)(object)c).ToArray();
		}

		public static T GuaranteeComponent<T>(this Component component) where T : Component
		{
			T c = component.GetComponent<T>();

			// When no component of type T exists on the GameObject, one is added, so the result is
			// not null unless AddComponent itself fails.
			if(c == null)
				c = component.gameObject.AddComponent<T>();

			return c;
		}

		public static void GuaranteeComponent<T>(this Component component, ref T c) where T : Component
		{
			// A cached reference is kept only if it is set and sits on this component's own
			// GameObject. A reference to a component on another object is replaced by a lookup or
			// a newly added component.
			if(c != null && c.gameObject == component.gameObject)
				return;

			c = GuaranteeComponent<T>(component);
		}
	}
}
