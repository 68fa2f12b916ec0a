/*
 * MonoBehaviour that gives a GameObject its own MutatorStack and forwards each call to it
 * unchanged.
 */
using UnityEngine;
using System.Collections.Generic;

public class Mutators : MonoBehaviour 
{
	private		MutatorStack	_mutatorStack	= new MutatorStack();
	
	public void Add(IMutator mutator, GameObject targetGo)
	{
        _mutatorStack.Add(mutator, targetGo);
	}

   	public T[] GetAll<T>() where T : IMutator
	{
        return _mutatorStack.GetAll<T>();
	}

    public IMutator[] GetAll()
    {
        return _mutatorStack.GetAll();
    }

    public void Remove(IMutator mutator, GameObject targetGo)
	{
        _mutatorStack.Remove(mutator, targetGo);
	}
	
	public void RemoveAll(GameObject targetGo)
	{
        _mutatorStack.RemoveAll(targetGo);
	}

    public void RemoveAll<T>(GameObject targetGo) where T : IMutator
	{
		_mutatorStack.RemoveAll<T>(targetGo);
	}
	
	public bool HasMutator<T>() where T : IMutator
	{
		return _mutatorStack.HasMutator<T>();
	}

    /// <summary>
    /// Returns the first mutator of type T in application order, or default(T), which is null for
    /// reference types. It goes through GetAll, so unlike the stack's version it needs no class
    /// constraint.
    /// </summary>
    public T GetMutator<T>() where T : IMutator
    {
        T[] found = _mutatorStack.GetAll<T>();
        return (found.Length > 0) ? found[0] : default(T);
    }
}
