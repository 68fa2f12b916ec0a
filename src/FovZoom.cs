/*
 * Eases the camera's field of view toward a zoomed or a default value. A named input button
 * switches between them, either while it is held or as a toggle. The zoom property sets the target
 * angle.
 */
using UnityEngine;

[AddComponentMenu("DorreFen Toolkit/Camera/FovZoom")]
[RequireComponent(typeof(Camera))]
public class FovZoom : MonoBehaviour {
    #region Public Variables

    public float fovZoom                    = 20.0f;
    public float smoothing                  = 10.0f;

    public string zoomButton                = "Fire2";
    public bool zoomButtonToggle;
    public float fovDefault;
    #endregion
    #region Private Variables

    private Camera _camera;

    private float _fovTarget;
    private bool _zoom = false;
    #endregion
    #region Properties

    public bool zoom { 
        get {
            return _zoom; 
        }
        set {
            // Setting the same state is ignored, so the held-button path can assign it every frame
            // without resetting the target.
            if(_zoom == value) return;
            _zoom = value;
            _fovTarget = _zoom ? fovZoom : fovDefault;
        }
    }
    #endregion
    #region MonoBehaviour Methods
    void Start() {
        _camera = GetComponent<Camera>();
        _fovTarget = _camera.fieldOfView;

        // A fovDefault of zero or less is taken from the camera's field of view at start.
        if(fovDefault <= 0) fovDefault = _camera.fieldOfView;
    }

    void Update() {
        // An empty button name turns input handling off, but zoom can still be set from code.
        if(zoomButton.Length > 0) {
            if(zoomButtonToggle) {
                if(Input.GetButtonDown(zoomButton)) zoom = !_zoom;
            }
            else {
                zoom = Input.GetButton(zoomButton);
            }
        }
        
        if(_fovTarget == _camera.fieldOfView) return;

        // A lerp by deltaTime * smoothing only approaches the target, so within 0.1 degrees the
        // value snaps to it.
        if(Mathf.Abs(_fovTarget - _camera.fieldOfView) > 0.1f) {
            _camera.fieldOfView = Mathf.Lerp(_camera.fieldOfView, _fovTarget, Time.deltaTime*smoothing);
        }
        else {
            _camera.fieldOfView = _fovTarget;
        }
    }
    #endregion
}
