using UnityEngine;
using System;

#if UNITY_EDITOR
using UnityEditor;
#endif

[System.Serializable]
public class CatmullRomCurve
{
  [SerializeField] Vector2[] keys;

  public Vector2[] Keys
  {
    get
    {
      if (keys != null)
      {
        Array.Sort(keys, delegate(Vector2 a, Vector2 b) { return a.x.CompareTo(b.x); });
      }

      return keys;
    }
    set
    {
      keys = value;
      if (keys != null)
      {
        Array.Sort(keys, delegate(Vector2 a, Vector2 b) { return a.x.CompareTo(b.x); });
      }
    }
  }

  public float Evaluate(float time)
  {
    float v = 0;
    if (keys != null && keys.Length > 0 && !bbPolyLineUtility.CatmullRomFunctionSample(out v, keys, time))
    {
      Debug.LogWarning(string.Format("Curve is out of range: {0}", time));
    }

    return v;
  }

  public void MultiplyValue(float multiplier)
  {
    if (keys == null || keys.Length == 0)
    {
      return;
    }

    for (int i = 0; i < keys.Length; i++)
    {
      keys[i].y *= multiplier;
    }
  }

  public void Set(AnimationCurve animationCurve)
  {
    keys = new Vector2[animationCurve.keys.Length];
    for (int i = 0; i < animationCurve.keys.Length; i++)
    {
      keys[i] = new Vector2(animationCurve.keys[i].time, animationCurve.keys[i].value);
    }
  }

  public void Set(AnimationCurve animationCurve, float multiplier)
  {
    keys = new Vector2[animationCurve.keys.Length];
    for (int i = 0; i < animationCurve.keys.Length; i++)
    {
      keys[i] = new Vector2(animationCurve.keys[i].time, animationCurve.keys[i].value * multiplier);
    }
  }
}
