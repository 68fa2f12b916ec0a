using UnityEngine;
 
public class DebugHierarchy : MonoBehaviour
 {
  string s;
 
  void Start ()
  {
  }

  /// <summary>
  /// Three touches or F2 dump the tree under this object to the log.
  /// </summary>
  void Update ()
  {
    if ((Input.touchCount == 3 && Input.touches[2].phase == TouchPhase.Began) || Input.GetKeyDown(KeyCode.F2))
    {
      Trace(transform, 0);
    }
  }

  /// <summary>
  /// Builds the whole dump in one string so it shows up as a single log entry.
  /// </summary>
  void Trace(Transform tm, int indent)
  {
    // Reset the output string on the first pass through the recursion.
    if (indent == 0)
    {
      s = string.Empty;
    }
   
    // Insert some spaces before the transform name to show relative position in Heirachy.
    for (int i=0; i < indent; i++)
    {
      s += " ";
    }
   
    // Append transform name to the output string.
    s += string.Format("{0} : ActiveSelf {1} LocalPosition {2} LocalScale {3}", tm.name, tm.gameObject.activeSelf, tm.localPosition, tm.localScale);

    // UI elements also list their size delta.
    RectTransform rt = tm.GetComponent<RectTransform>();
    if (rt != null)
    {
      s += string.Format(" LocalSize {0}", rt.sizeDelta);
    }

    s += "\n";

    // For each child of the transform, call this method.
    for (int i=0; i < tm.childCount; i++)
    {
      Trace(tm.GetChild(i), indent + 1);
    }
   
    // Log the output string after recursion has finished.
    if (indent == 0)
    {
      Debug.Log(s);
    }
  }
}
