using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A coroutine on a MonoBehaviour that others can chain onto: ContinueWith starts a method on the
/// same behaviour once this routine has run to its end, handing it this routine. Everything the
/// method yields is passed on to the engine, so waits and nested coroutines work as usual.
/// </summary>
public class RetroRoutine
{
	private MonoBehaviour _owner;
	private bool _done;
	private List<Action> _continuations;

	protected RetroRoutine(MonoBehaviour owner)
	{
		_owner = owner;
	}

	public static RetroRoutine Start(MonoBehaviour owner, IEnumerator method)
	{
		RetroRoutine routine = new RetroRoutine(owner);
		routine.Run(method);
		return routine;
	}

	/// <summary>
	/// A routine that only waits the given scaled seconds, to continue from.
	/// </summary>
	public static RetroRoutine Delay(MonoBehaviour owner, float seconds)
	{
		return Start(owner, Wait(seconds));
	}

	/// <summary>
	/// Starts method, given this routine, when this routine ends (at once if it already has),
	/// and returns the routine that runs it.
	/// </summary>
	public RetroRoutine ContinueWith(Func<RetroRoutine, IEnumerator> method)
	{
		RetroRoutine next = new RetroRoutine(_owner);
		Then(() => next.Run(method(this)));
		return next;
	}

	/// <summary>
	/// As ContinueWith, for a method that reads this routine's Result; this routine must be a
	/// RetroRoutine of T.
	/// </summary>
	public RetroRoutine ContinueWith<T>(Func<RetroRoutine<T>, IEnumerator> method)
	{
		RetroRoutine next = new RetroRoutine(_owner);
		Then(() => next.Run(method((RetroRoutine<T>)this)));
		return next;
	}

	protected void Run(IEnumerator method)
	{
		_owner.StartCoroutine(Step(method));
	}

	protected virtual void OnYield(object value)
	{
	}

	private IEnumerator Step(IEnumerator method)
	{
		while (method.MoveNext())
		{
			OnYield(method.Current);
			yield return method.Current;
		}

		_done = true;
		if (_continuations != null)
		{
			List<Action> continuations = _continuations;
			_continuations = null;
			continuations.ForEach(c => c());
		}
	}

	private void Then(Action continuation)
	{
		if (_done)
		{
			continuation();
			return;
		}

		if (_continuations == null)
		{
			_continuations = new List<Action>();
		}
		_continuations.Add(continuation);
	}

	private static IEnumerator Wait(float seconds)
	{
		yield return new WaitForSeconds(seconds);
	}
}

/// <summary>
/// A RetroRoutine whose Result is the last value of type T its method yielded.
/// </summary>
public class RetroRoutine<T> : RetroRoutine
{
	public T Result { get; private set; }

	private RetroRoutine(MonoBehaviour owner) : base(owner)
	{
	}

	public static RetroRoutine<T> StartResult(MonoBehaviour owner, IEnumerator method)
	{
		RetroRoutine<T> routine = new RetroRoutine<T>(owner);
		routine.Run(method);
		return routine;
	}

	protected override void OnYield(object value)
	{
		if (value is T)
		{
			Result = (T)value;
		}
	}
}
