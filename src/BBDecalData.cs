/*
 * Describes one decal region inside a texture atlas. It holds the region's rectangle, an offset of
 * its center, and a lazily built aspect ratio and material property block that carries the atlas
 * as _MainTex. TransformPoint maps a point given relative to the region into atlas coordinates,
 * shifted by half of the center offset.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object            = UnityEngine.Object;

public class BBDecalData : ScriptableObject {
    #region Public Variables

    public Rect                     region;                 // Texture coordinates in the atlas
    public List<BBDecalData>        subRegions;             // The composite list of regions
    public bool                     isSubRegion;
    public Vector2                  centerOffset = Vector2.zero;

    public Texture2D                atlas;
    
    public BBDecalLibrary           library;

    #endregion
    #region Private Variables

    private float                   _aspect;
    private MaterialPropertyBlock   _materialProperty;

    #endregion
    #region Properties

    // This is the aspect ratio of the region, corrected for the aspect of the atlas.
    public float Aspect {
        get {
            // Zero means the value has not been computed yet, so it is cached on first read. Call
            // ResetAspect after changing the region or the atlas. Example: a 0.25 by 0.5 region in
            // a 1024 by 512 atlas gives 0.5 * 2 = 1.
            if(_aspect == 0) {
                _aspect = (region.width / region.height) * ((float)atlas.width / (float)atlas.height);
            }
            return _aspect;
        }
    
    }

    public void ResetAspect() {
        _aspect = 0;
    }

    public Vector2 NormalisedCenterOffset {
        get {
            var result = centerOffset;
            // Maps centerOffset from the -1..1 range to 0..1, so x = -1 gives 0 and x = 0 gives
            // 0.5.
            result.x = result.x*0.5f + 0.5f;
            result.y = result.y*0.5f + 0.5f;
            return result;
        }
    }

    public MaterialPropertyBlock materialProperty {
        get {
            if(atlas == null) {
                Debug.LogWarning(string.Format("Atlas is null in {0} ({1} library)", name, library.name));
                // With no atlas the block is null, so callers must handle a null result.
                return null;
            }

            if(_materialProperty == null) {
                _materialProperty = new MaterialPropertyBlock();

                if(atlas != null)
                    _materialProperty.AddTexture("_MainTex", atlas);
            }
            else if(_materialProperty.GetTexture("_MainTex") != atlas) {
                _materialProperty.Clear();

                if(atlas != null)
                    _materialProperty.AddTexture("_MainTex", atlas);
            }

            return _materialProperty;
        }
    }

    #endregion
    #region Methods

    public Vector2 TransformPoint(Vector2 point) {
        // Example: with region (0.5, 0, 0.25, 0.25), centerOffset (1, 0) and point (0, 0), offset
        // is (0.5, 0) and x = 0 + 0.5 + 0.25 * 0.5 = 0.625. Note that the offset is added on x but
        // subtracted on y.
        var offset = centerOffset * 0.5f;
        point.x = (point.x * region.width)  + region.x + region.width * offset.x;
        point.y = (point.y * region.height) + region.y - region.height * offset.y;

        return point;
    }

    #endregion
}
