/*
 * On enable, registers this object's collider with BlockBabyOstrichUncurl.Ignore, and in the
 * editor fills the collider from the same object when it is unset.
 */
using UnityEngine;

public class BabyOstrichWatermelon : MonoBehaviour
{
  [SerializeField]
  private Collider _collider;

  void OnEnable()
  {
    BlockBabyOstrichUncurl.Ignore(_collider);
  }

  void OnValidate()
  {
    if (_collider == null)
    {
      _collider = GetComponent<Collider>();
    }
  }
}
