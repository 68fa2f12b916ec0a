/*
 * Keeps mutators in the order they were applied and applies or reverts their changes on a target
 * GameObject, so later changes stay layered over earlier ones. Add precaches, appends and applies
 * a mutator. Removing one from the middle reverts every mutator above it from the top down,
 * removes and reverts the target, then reapplies the ones above in order. Add and remove events
 * notify subscribers, and the caller is expected to pass the same target on every call.
 */
using UnityEngine;
using System.Collections.Generic;

public class MutatorStack 
{
	private List<IMutator> _mutatorList = new List<IMutator>();

    public delegate void MutatorDelegate(IMutator mutator);
    public event MutatorDelegate OnMutatorAdd;
    public event MutatorDelegate OnMutatorRemove;
	
	public void Add(IMutator mutator, GameObject targetGo)
	{
		// Duplicates are ignored. If Precache fails, the mutator is neither added nor applied, and
		// no event fires.
		if (!_mutatorList.Contains(mutator))
		{
            if (!mutator.Precache(targetGo))
            {
                return;
            }

			_mutatorList.Add(mutator);
			mutator.ApplyChanges(targetGo);

            if (OnMutatorAdd != null)
            {
                OnMutatorAdd(mutator);
            }
        }
	}
	
	public T[] GetAll<T>() where T : IMutator
	{
		List<T>        list = new List<T>();
		foreach (IMutator mutator in _mutatorList)
		{
			if (mutator is T)
			{
				list.Add((T)mutator);
			}
		}
		
		return list.ToArray();
	}

    public IMutator[] GetAll()
    {
        return _mutatorList.ToArray();
    }
	
	public void Remove(IMutator mutator, GameObject targetGo)
	{
		if (_mutatorList.Count < 1)
		{
			return;
		}

		if (!_mutatorList.Contains(mutator))
		{
			return;
		}
		
		// Example: removing A from [A, B, C] reverts C, then B, then removes and reverts A, and
		// finally reapplies B and C.
		int index = _mutatorList.Count - 1;
		
		// remove top changes
		for (; _mutatorList[index] != mutator; index--)
		{
			_mutatorList[index].RevertChanges(targetGo);
		}
		
		if (_mutatorList[index] == mutator)
		{
			_mutatorList.RemoveAt(index);
            mutator.RevertChanges(targetGo);
            if (OnMutatorRemove != null)
            {
                OnMutatorRemove(mutator);
            }
		}
		
		for (; index < _mutatorList.Count; index++)
		{
			_mutatorList[index].ApplyChanges(targetGo);
		}
	}
	
	public void RemoveAll(GameObject targetGo)
	{
		// Reverts everything from the top down with no reapply, raising one remove event per
		// mutator.
		int index = _mutatorList.Count;
		while (--index >= 0)
		{
            IMutator    mutator = _mutatorList[index];
			_mutatorList.RemoveAt(index);
            mutator.RevertChanges(targetGo);
            if (OnMutatorRemove != null)
            {
                OnMutatorRemove(mutator);
            }
		}
	}

    public void RemoveAll<T>(GameObject targetGo) where T : IMutator
	{
		if (_mutatorList.Count < 1)
		{
			return;
		}

		// Example: with [A, T1, B], this reverts B, T1 and A, drops T1, then reapplies A and B.
		// The first loop leaves index at -1, so the reapply starts at 0.
		int index = _mutatorList.Count;
		while (--index >= 0)
		{
            _mutatorList[index].RevertChanges(targetGo);
			if (_mutatorList[index] is T)
			{
                IMutator    mutator = _mutatorList[index];
				_mutatorList.RemoveAt(index);
                if (OnMutatorRemove != null)
                {
                    OnMutatorRemove(mutator);
                }
			}
		}
		
		while (++index < _mutatorList.Count)
		{
			_mutatorList[index].ApplyChanges(targetGo);
		}
	}
	
	public bool HasMutator<T>()                 where T : IMutator
	{
		return _mutatorList.FindIndex(b => b is T) >= 0;
	}

    public T GetMutator<T>()                    where T : class, IMutator
    {
        // Returns the first match in application order, or null when there is none.
        return _mutatorList.Find(b => b is T) as T;
    }
}
