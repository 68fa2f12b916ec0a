/*
 * Keeps the buffs attached to one object and drives them each frame. AddBuff rejects names listed
 * in ignoreBuffs by calling the buff's Fail, skips buffs already held, and otherwise stores the
 * buff before calling Apply and the OnAddBuff hook. RemoveBuff acts only on buffs whose Target is
 * this object, calling Purge before removal and then OnRemoveBuff. Subclasses react through the
 * two virtual hooks and Update.
 */
using UnityEngine;
using System.Collections.Generic;

public class BuffableBehaviour : MonoBehaviour
{
    public Renderer graphic;
    public List<string> ignoreBuffs;

    List<Buff> _buffList = new List<Buff>();

    /// <summary>
    /// Returns false with buff set to null when the component is null or carries no
    /// BuffableBehaviour.
    /// </summary>
    public static bool Get(Component component, out BuffableBehaviour buff)
    {
        buff = component != null ? component.GetComponent<BuffableBehaviour>() : null;
        return buff != null;
    }

    /// <summary>
    /// Exposes the stored list itself, so callers that modify it bypass AddBuff and RemoveBuff and
    /// their hooks.
    /// </summary>
    public List<Buff> BuffList
    {
        get
        {
            return _buffList;
        }
    }

    public void AddBuff(Buff buff)
    {
        // Name comparison is exact and case-sensitive.
        if (ignoreBuffs.FindIndex(s => s == buff.Name) >= 0)
        {
            buff.Fail(this);
            return;
        }

        if (_buffList.Contains(buff)) return;

        _buffList.Add(buff);
        buff.Apply(this);
        OnAddBuff();
    }

    public Buff[] GetBuffs(string buffName)
    {
        return GetBuffsByName(buffName).ToArray();
    }

    public Buff[] GetBuffs()
    {
        return _buffList.ToArray();
    }

    public void RemoveBuff(Buff buff)
    {
        if (buff == null) return;
        if (buff.Target != this) return;

        buff.Purge();
        _buffList.Remove(buff);

        OnRemoveBuff();
    }

    public void RemoveAllBuffs()
    {
        while (_buffList.Count > 0)
        {
            RemoveBuff(_buffList[_buffList.Count - 1]);
        }
    }

    public void RemoveAllBuffs(string buffName)
    {
        // Matches are collected into a separate list first, so RemoveBuff can shrink _buffList
        // without disturbing this loop.
        List<Buff> buffs = GetBuffsByName(buffName);
        foreach (Buff buff in buffs)
        {
            RemoveBuff(buff);
        }
    }

    public bool HasBuff<T>() where T : Buff
    {
        // Matches the exact runtime type only; a subclass of T does not count.
        return _buffList.FindIndex(b => b.GetType() == typeof(T)) >= 0;
    }

    public T GetBuff<T>() where T : Buff
    {
        return _buffList.Find(b => b.GetType() == typeof(T)) as T;
    }

    List<Buff> GetBuffsByName(string buffName)
    {
        List<Buff> buffs = new List<Buff>();
        foreach (Buff buff in _buffList)
        {
            if (buff.Name == buffName)
                buffs.Add(buff);
        }

        return buffs;
    }

    protected virtual void OnAddBuff()
    {
    }

    protected virtual void OnRemoveBuff()
    {
    }

    protected virtual void Update()
    {
        if (_buffList != null)
        {
            for (int i = 0; i < _buffList.Count; i++)
            {
                _buffList[i].Update();
            }
        }
    }
}
