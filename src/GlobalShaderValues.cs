/*
 * Each frame, also in edit mode, scaled time is pushed to all shaders as two global vectors, one
 * wrapped by mod and one by two pi.
 */
using UnityEngine;

[ExecuteInEditMode]
public class GlobalShaderValues : MonoBehaviour
{
  public bool pushUnitTime;
  public float timeSpeed;

  public float mod = 1f;

  public static readonly float PI2 = 2f * Mathf.PI;

  void Update()
  {
    // Lanes hold t/20, t, 2t and 3t; for example t = 5 with mod 1 gives 0.25, 0, 0, 0.
    float t = Time.time * timeSpeed;

    Shader.SetGlobalVector("_nTime",
                           new Vector4(((t / 20f) % mod),
                                       ((t) % mod),
                                       ((t * 2f) % mod),
                                       ((t * 3f) % mod)));

    Shader.SetGlobalVector("_piTime",
                           new Vector4(((t / 20f) % PI2),
                                       ((t) % PI2),
                                       ((t * 2f) % PI2),
                                       ((t * 3f) % PI2)));

  }
}
