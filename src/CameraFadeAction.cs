/*
 * Lists camera fade modes; of these, only Managed carries HideInInspector.
 */
using UnityEngine;

public enum CameraFadeAction
{
    None,
    FadeInOnAwake,
    FadeOutOnAwake,
    BlockOnAwake,
    [HideInInspector]
    Managed
}
