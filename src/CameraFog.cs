/*
 * Gives one camera its own fog. Just before the camera renders, it saves the global RenderSettings
 * fog values and writes its own fields in their place. Just after rendering, it restores the saved
 * values, so other cameras keep the scene's fog. Unity calls OnPreRender and OnPostRender only on
 * components attached to the rendering camera's object.
 */
using UnityEngine;

[ExecuteInEditMode]
[AddComponentMenu("DorreFen Toolkit/Camera/Camera Fog")]
public class CameraFog : MonoBehaviour {
    #region Public Variables
    
    public bool                 fog;
    public float                fogDensity;
    public float                fogStartDistance;
    public float                fogEndDistance;
    public Color                fogColour;
    public FogMode              fogMode;
    
    #endregion
    #region Private Variables
    
    private  bool                _fog;
    private  float               _fogDensity;
    private  float               _fogStartDistance;
    private  float               _fogEndDistance;
    private  Color               _fogColour;
    private  FogMode             _fogMode;

    #endregion
    #region MonoBehaviour Methods

    /// <summary>
    /// Seeds the fields from the scene's current fog, so adding the component changes nothing at
    /// first.
    /// </summary>
    void Reset() {
        fog               = RenderSettings.fog;
        fogColour         = RenderSettings.fogColor;
        fogDensity        = RenderSettings.fogDensity;
        fogStartDistance  = RenderSettings.fogStartDistance;
        fogMode           = RenderSettings.fogMode;
        fogEndDistance    = RenderSettings.fogEndDistance;
    }
    void OnPreRender() {
        // The scene values are saved again on every render, so changes made to the global fog
        // between frames still carry through to other cameras.
        _fog                             = RenderSettings.fog;
        _fogColour                       = RenderSettings.fogColor;
        _fogDensity                      = RenderSettings.fogDensity;
        _fogStartDistance                = RenderSettings.fogStartDistance;
        _fogMode                         = RenderSettings.fogMode;
        _fogEndDistance                  = RenderSettings.fogEndDistance;
        
        RenderSettings.fog               = fog;
        RenderSettings.fogColor          = fogColour;
        RenderSettings.fogDensity        = fogDensity;
        RenderSettings.fogMode           = fogMode;
        RenderSettings.fogStartDistance  = fogStartDistance;
        RenderSettings.fogEndDistance    = fogEndDistance;
    }
    
    void OnPostRender() {
        // Writes back the same set of six values captured in OnPreRender.
        RenderSettings.fog               = _fog;
        RenderSettings.fogColor          = _fogColour;
        RenderSettings.fogDensity        = _fogDensity;
        RenderSettings.fogMode           = _fogMode;
        RenderSettings.fogStartDistance  = _fogStartDistance;
        RenderSettings.fogEndDistance    = _fogEndDistance;
    }
    #endregion
}
