/*
 * Base MonoBehaviour adding lookups of components by interface type and get-or-add component
 * helpers. It also provides instance versions of the name-based coroutine and Invoke wrappers from
 * MonoBehaviourExtensions.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;

namespace PelviVio
{
	public class RetroBehaviour : MonoBehaviour
	{
		public T GetInterfaceComponent<T>() where T : class
		{
			// Generic GetComponent<T> needs T to be a Component, so interfaces go through the Type
			// overload; the check rejects non-interface types with an exception.
			if(!typeof(T).IsInterface)
				throw new NotSupportedException(string.Format("Type {0} provided must be an interface.", typeof(T)));
			// Yields null when no component on this GameObject implements T.
			return GetComponent(typeof(T)) as T;
		}

		public T[] GetInterfaceComponents<T>() where T : class
		{
			if(!typeof(T).IsInterface)
				throw new NotSupportedException(string.Format("Type {0} provided must be an interface.", typeof(T)));
			// The cast goes through object because Component and T are unrelated at compile time;
			// every element implements T, since GetComponents filtered by that type.
			return GetComponents(typeof(T)).Select(c => (T)(object)c).ToArray();
		}

		public T GetInterfaceComponentInChildren<T>() where T : class
		{
			if(!typeof(T).IsInterface)
				throw new NotSupportedException(string.Format("Type {0} provided must be an interface.", typeof(T)));
			return GetComponentInChildren(typeof(T)) as T;
		}

		public T[] GetInterfaceComponentsInChildren<T>() where T : class
		{
			if(!typeof(T).IsInterface)
				throw new NotSupportedException(string.Format("Type {0} provided must be an interface.", typeof(T)));
			return GetComponentsInChildren(typeof(T)).Select(c => (T)(object)c).ToArray();
		}

		public T GuaranteeComponent<T>() where T : Component
		{
			T component = GetComponent<T>();
			// Compares with Unity's null check, so a missing component is added once and later
			// calls return the existing one.
			if (component == null)
				component = gameObject.AddComponent<T>();
			return component;
		}

		public void GuaranteeComponent<T>(ref T c) where T : Component
		{
			// Keeps c only if it is non-null and lives on this same GameObject; null or another
			// object's component is replaced by this object's own, added if absent.
			if (c != null && c.gameObject == gameObject)
				return;
			c = GuaranteeComponent<T>();
		}

		public Coroutine StartCoroutine(Func<IEnumerator> method)
		{
			// The string argument selects MonoBehaviour's StartCoroutine(string), not this method,
			// so there is no recursion.
			return StartCoroutine(method.Method.Name);
		}

		public Coroutine StartCoroutine<T>(Func<T, IEnumerator> method, T arg)
		{
			return StartCoroutine(method.Method.Name, arg);
		}

		public RetroRoutine StartRetroRoutine(IEnumerator method)
		{
			return RetroRoutine.Start(this, method);
		}

		public RetroRoutine<T> StartRetroRoutine<T>(IEnumerator method)
		{
			return RetroRoutine<T>.StartResult(this, method);
		}

		public void StopCoroutine(Func<IEnumerator> method)
		{
			StopCoroutine(method.Method.Name);
		}

		public void StopCoroutine<T>(Func<T, IEnumerator> method)
		{
			StopCoroutine(method.Method.Name);
		}

		public void Invoke(Action method, float time)
		{
			Invoke(method.Method.Name, time);
		}

		public void InvokeRepeating(Action method, float time, float repeatRate)
		{
			InvokeRepeating(method.Method.Name, time, repeatRate);
		}

		public bool IsInvoking(Action method)
		{
			return IsInvoking(method.Method.Name);
		}

		public void CancelInvoke(Action method)
		{
			CancelInvoke(method.Method.Name);
		}
	}
}
