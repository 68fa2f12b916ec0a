/*
 * Serializable feature data with a position, a group and two limits that are read back in sorted
 * order.
 */
using UnityEngine;

[System.Serializable]
public class LevelBlockFeature
{
  public float position;

  public float limit1;
  public float limit2;

  [LevelBlockGroup(true, true)]
  public int group;

  public float minLimit
  {
    get { return Mathf.Min(limit1, limit2); }
  }

  public float maxLimit
  {
    get { return Mathf.Max(limit1, limit2); }
  }
}
