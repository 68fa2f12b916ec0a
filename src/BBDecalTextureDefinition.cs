using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A convenient class for holding texture definitions, which are used in the decal libraries
/// for defining which textures should be used.
/// </summary>
[Serializable]
public class BBDecalTextureDefinition {
    public Texture2D                diffuseTexture;
    public Texture2D                normalTexture;
    /// <summary>
    /// A value of -1 means unset. The constructor copies the texture height.
    /// </summary>
    public int                      height = -1;
    public bool                     useWholeRegion;
    public Vector2                  centerOffset = Vector2.zero;
    [NonSerialized]
    public bool                     expanded;
    public List<BBDecalData>        userRegions;
    public BBDecalData              region;

    /// <summary>
    /// The diffuse texture must not be null, because its height is read here.
    /// </summary>
    public BBDecalTextureDefinition(Texture2D newDiffuseTexture) {
        diffuseTexture  = newDiffuseTexture;
        useWholeRegion  = true;
        height          = diffuseTexture.height;
    }

    /// <summary>
    /// The name property returns an empty string when no diffuse texture is assigned.
    /// </summary>
    public string name { get { return diffuseTexture ? diffuseTexture.name : string.Empty; } }
}
