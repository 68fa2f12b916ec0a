/*
 * Gives a moving bubble a looping positional sound whose volume rises with its rigidbody's speed
 * and whose pitch drifts with Perlin noise. The sound fades in on enable and out on disable.
 */
using UnityEngine;

public class Bubble : MonoBehaviour
{
  private SoundFactoryHandle _handle;
  private Collider _collider;
  
  private float _seed;
  
  void Awake()
  {
    _seed = Random.value * 500;
  }

  void OnEnable()
  {
    if (_handle == null)
    {
      _handle = SoundFactory.Prefetch("bubbleMovement").SetTransform(transform, Vector3.zero).PlayLoop().SetVolume(0);
    }

    _handle.Fade(1, 0.1f, false);
    
    if (_collider == null)
    {
      _collider = GetComponent<Collider>();
    }
  }

  void OnDisable()
  {
    if (_handle != null)
    {
      _handle.Fade(0, 0.1f, false);
    }
  }

  void Update()
  {
    // A speed of 3 gives a volume of 0.2 + 3/6 = 0.7.
    _handle.SetVolume(0.2f + _collider.attachedRigidbody.velocity.magnitude / 6f);
    _handle.SetPitch(Mathf.PerlinNoise(Time.time, _seed) * 0.3f + 0.85f);
  }
}
