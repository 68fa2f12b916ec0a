/*
 * Lets callers pass a method group to Unity's coroutine and Invoke APIs instead of a string. Each
 * call reads the delegate's Method.Name and forwards that name to Unity's string-based overload on
 * the given MonoBehaviour. RetroRoutine starts are handed to RetroRoutine's static factories.
 */
using System;
using System.Collections;
using UnityEngine;

namespace PelviVio
{
	public static class MonoBehaviourExtensions
	{
		public static Coroutine StartCoroutine(this MonoBehaviour monoBehaviour, Func<IEnumerator> method)
		{
			// Only the name is passed, so the delegate's target object is ignored and Unity looks
			// the name up on monoBehaviour; the delegate must name a method declared there.
			return monoBehaviour.StartCoroutine(method.Method.Name);
		}

		public static Coroutine StartCoroutine<T>(this MonoBehaviour monoBehaviour, Func<T, IEnumerator> method, T arg)
		{
			// Unity's string overload takes one object argument, so arg is boxed when T is a value
			// type.
			return monoBehaviour.StartCoroutine(method.Method.Name, arg);
		}

		public static RetroRoutine StartRetroRoutine(this MonoBehaviour monoBehaviour, IEnumerator method)
		{
			return RetroRoutine.Start(monoBehaviour, method);
		}

		public static RetroRoutine<T> StartRetroRoutine<T>(this MonoBehaviour monoBehaviour, IEnumerator method)
		{
			return RetroRoutine<T>.StartResult(monoBehaviour, method);
		}

		public static void StopCoroutine(this MonoBehaviour monoBehaviour, Func<IEnumerator> method)
		{
			// Stopping by name reaches only coroutines started by name, such as through the
			// overloads above; one started from an IEnumerator keeps running.
			monoBehaviour.StopCoroutine(method.Method.Name);
		}

		public static void StopCoroutine<T>(this MonoBehaviour monoBehaviour, Func<T, IEnumerator> method)
		{
			monoBehaviour.StopCoroutine(method.Method.Name);
		}

		public static void Invoke(this MonoBehaviour monoBehaviour, Action method, float time)
		{
			monoBehaviour.Invoke(method.Method.Name, time);
		}

		public static void InvokeRepeating(this MonoBehaviour monoBehaviour, Action method, float time, float repeatRate)
		{
			monoBehaviour.InvokeRepeating(method.Method.Name, time, repeatRate);
		}

		public static bool IsInvoking(this MonoBehaviour monoBehaviour, Action method)
		{
			return monoBehaviour.IsInvoking(method.Method.Name);
		}

		public static void CancelInvoke(this MonoBehaviour monoBehaviour, Action method)
		{
			monoBehaviour.CancelInvoke(method.Method.Name);
		}
	}
}
