/*
 * Each frame, also in edit mode, sets this object's scale to the reciprocal of the reference
 * transform's scale, e.g. 2 becomes 0.5.
 */
using UnityEngine;


[ExecuteInEditMode]
public class BackScale : MonoBehaviour
{
  [SerializeField]
  private Transform _referenceTransform;

  private void Update()
  {
    Vector3 localScale = _referenceTransform.localScale;

    localScale.x = 1 / localScale.x;
    localScale.y = 1 / localScale.y;
    localScale.z = 1 / localScale.z;

    transform.localScale = localScale;
  }
}
