/*
 * Holds the decal regions of one atlas together with its materials and textures. It looks regions
 * up by name, by index, or at random.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object            = UnityEngine.Object;

public class BBDecalLibrary : ScriptableObject {
    #region Variables

    public List<BBDecalData>    regions;
    [HideInInspector]
    public Material             simpleMaterial;
    [HideInInspector]
    public Material             specularMaterial;
    [HideInInspector]
    public Material             bumpedMaterial;
    [HideInInspector]
    public Material             bumpedSpecularMaterial;
    public Texture2D            atlas;
    public Texture2D            bumpAtlas;

    #endregion
    #region Properties

    public float Aspect {
        get {
            // With no atlas the aspect falls back to 1 instead of reading a null texture.
            if(atlas == null) return 1;
            return (float)atlas.width / (float)atlas.height;
        }
    }
    
    public List<BBDecalData> Regions {
        get {
            // Returns a copy, so callers can change the list without changing the library. The
            // List constructor throws if regions has been cleared to null.
            return new List<BBDecalData>(regions);
        }
    }
    #endregion
    #region Methods

    public string RandomDecal() {
        // The integer Random.Range excludes its maximum, so the index lies between 0 and Count -
        // 1. An empty list gives an out-of-range index.
        return regions[UnityEngine.Random.Range(0, regions.Count)].name;
    }

    public void Clear() {
        regions = null;
    }

    public BBDecalData this[string reference] {
        get {
            if(regions != null) {
                // Returns the first region whose asset name matches. It returns null when none
                // matches or the list is null.
                var region = regions.Find(s=>s.name == reference);
                    
                if(region != null) {
                    return region;
                }
            }
            return null;
        }
    }

    public int GetRectByName(string textureName) {
        int result = -1;

        if(regions != null) {
            // The result is -1 when nothing matches or the list is null.
            result = regions.FindIndex(s=>s.name == textureName);

            if(result >= 0) {
                return result;
            }
        }

        return result;
    }
    #endregion
}
