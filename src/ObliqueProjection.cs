/*
 * Replaces the camera's projection matrix before every cull with an off-center perspective
 * frustum. The frustum comes either from explicit near-plane bounds or from the camera's field of
 * view with the view center shifted by offset. CopyFrom copies settings between instances, and
 * ResetProjection returns the camera to its built-in matrix.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
[ExecuteInEditMode]
[AddComponentMenu("DorreFen Toolkit/Camera/ObliqueProjection")]
public class ObliqueProjection : MonoBehaviour {
    #region Public Variables
    public bool custom;
    public float bottom             = -0.2f;
    public float left               = -0.2f;
    public float right              = 0.2f;
    public float top                = 0.2f;
    /// <summary>
    /// Fraction of the near-plane width left of the camera axis and of the height above it. The
    /// default (0.5, 0.5) gives a symmetric frustum.
    /// </summary>
    public Vector2 offset           = new Vector2(0.5f, 0.5f);
    #endregion
    #region Private Variables

    private Camera                  _camera;
    #endregion
    #region Static methods

    /// <summary>
    /// Builds an OpenGL-style off-center perspective matrix from near-plane bounds. Depth between
    /// near and far maps to -1..1 and w becomes -z. Note that the parameters come in the order
    /// left, top, right, bottom.
    /// </summary>
    static Matrix4x4 PerspectiveMatrix(float argLeft, float argTop, float argRight, float argBottom, float argNear, float argFar) {
        var result          = new Matrix4x4();
        var w               = (argRight - argLeft);
        var h               = (argTop - argBottom);
        float depth         = argFar - argNear;

        result[0,0]         = ((argNear * 2.0f) / w);
        result[0,1]         = 0.0f;
        result[0,2]         = ((argLeft + argRight) / w);
        result[0,3]         = 0.0f;

        result[1,0]         = 0.0f;
        result[1,1]         = ((argNear * 2.0f) / h);
        result[1,2]         = ((argBottom + argTop) / h);
        result[1,3]         = 0.0f;

        result[2,0]         = 0.0f;
        result[2,1]         = 0.0f;
        result[2,2]         = -((argNear + argFar) / depth);
        result[2,3]         = -((2.0f * argNear * argFar) / depth);

        result[3,0]         = 0.0f;
        result[3,1]         = 0.0f;
        result[3,2]         = -1.0f;
        result[3,3]         = 0.0f;

        return result;
    }
    #endregion
    #region MonoBehaviour Methods

    void Start () {
        _camera = GetComponent<Camera>();
    }
    
    void OnPreCull() {
        ApplyProjection();
    }
    #endregion
    #region Public Methods

    public void ResetProjection() {
        _camera.ResetProjectionMatrix();
    }
    public void ApplyProjection() {
        if(_camera == null) {
            // The camera is looked up here as well, because in edit mode this can run before Start
            // has cached it.
            _camera = GetComponent<Camera>();
            if(_camera == null) return;
        }
        
        GL.modelview = Matrix4x4.identity;
        if(custom) {
            _camera.projectionMatrix = PerspectiveMatrix(left, top, right, bottom, _camera.nearClipPlane, _camera.farClipPlane);
        }
        else {
            // Near-plane height comes from the vertical field of view. Example: 60 degrees with
            // near 0.3 gives 2 * tan(30°) * 0.3 ≈ 0.346, and width is that times the aspect.
            float height = 2.0f * Mathf.Tan(_camera.fieldOfView * 0.5f * Mathf.Deg2Rad) * _camera.nearClipPlane;
            float width = height * _camera.aspect;
            
            // offset.x = 0 puts the left edge at the axis, so the camera axis lands on the image's
            // left edge. offset.y = 1 makes the bottom 0, putting the axis on the bottom edge.
            float nearLeft   = -offset.x * width;
            float nearBottom = -(1-offset.y) * height;
            
            _camera.projectionMatrix = PerspectiveMatrix(nearLeft, nearBottom+height, nearLeft+width, nearBottom, _camera.nearClipPlane, _camera.farClipPlane);
        }
    }

    public void CopyFrom(ObliqueProjection argProjection) {
        // Copies every setting field, but not the cached camera.
        custom  = argProjection.custom;
        bottom  = argProjection.bottom;
        left    = argProjection.left;
        right   = argProjection.right;
        top     = argProjection.top;
        offset  = argProjection.offset;
    }
    #endregion
}
