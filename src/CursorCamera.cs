/*
 * Free-fly camera that responds only while the cursor is locked. Mouse movement sets pitch and yaw
 * angles that build a target rotation, which the transform eases toward. The Horizontal and
 * Vertical axes move the camera on the ground plane, and the scroll wheel queues height that is
 * spent a fraction per frame. Each move is swept with a sphere cast against layerMask, so the
 * camera slides along colliders or stops at them. Setting cursorDirection derives the angles from
 * a vector.
 */
using UnityEngine;

[AddComponentMenu("DorreFen Toolkit/Camera/CursorCamera")]
[RequireComponent(typeof(Camera))]
public class CursorCamera : MonoBehaviour {
    #region Public Variables

    /// <summary>
    /// Pitch limits in degrees. In Unity a positive X rotation tilts the view down.
    /// </summary>
    public float lookMaxAngleX              = 90;
    public float lookMinAngleX              = -90;
    public float mouseSensitivityX          = 4;
    public float mouseSensitivityY          = 4;

    /// <summary>
    /// Height added to the queue per unit of scroll wheel input.
    /// </summary>
    public float heightStep                 = 40;

    public LayerMask layerMask              = -1;
    public float radius                     = 0.35f;
    
    public float smoothing                  = 8.0f;
    public float speed                      = 8.0f;

    #endregion
    #region Private Variables

    private float _cursorAngleX             = 0;
    private float _cursorAngleY             = 0;

    private float _heightAccum;

    private Vector3 _cursorDirection        = Vector3.forward;
    private Quaternion _cursorRotation      = Quaternion.identity;

    #endregion
    #region Properties

    public Vector3 cursorDirection { 
        get { 
            return _cursorDirection; 
        } 
        set {
            _cursorDirection = value;
            _cursorRotation = Quaternion.LookRotation(_cursorDirection);
            
            var v = _cursorRotation.eulerAngles;
            // eulerAngles.x lies in 0..360, so values above 180 are shifted to negative before
            // clamping. For example, 350 becomes -10.
            _cursorAngleX = Mathf.Clamp(v.x > 180f ? v.x - 360f : v.x, lookMinAngleX, lookMaxAngleX);
            _cursorAngleY = v.y;
        }
    }

    public Ray cursorRay {
        get {
            return new Ray(transform.position, _cursorDirection);
        }
    }

    #endregion
    #region MonoBehaviour Methods

    void Start () {
        // Aligns the cursor angles with the transform's starting facing.
        cursorDirection = transform.forward;
    }
    
    void Move(Vector3 argMove) {	
        var mag = argMove.magnitude;
        RaycastHit h;
        // The sphere of the given radius is swept along the whole move against layerMask.
        if(Physics.SphereCast(transform.position, radius, argMove.normalized, out h, mag, layerMask)) {
        
            Debug.DrawRay(h.point, h.normal, Color.blue);
            Debug.DrawRay(h.point, argMove, Color.red);
            
            // Removes the part of the move that points into the surface and keeps the part
            // parallel to it. Example: move (1, 0, -1) against a wall with normal (0, 0, 1) gives
            // dot -1, so the move becomes (0, 0, 1) + (1, 0, -1) = (1, 0, 0).
            argMove = (h.normal * -Vector3.Dot(argMove, h.normal)) + argMove;
        
            Debug.DrawRay(h.point, argMove, Color.green);
            
            // The slid move is swept again with the original length. If it still hits, the camera
            // does not move this frame.
            if(Physics.SphereCast(transform.position, radius, argMove.normalized, out h, mag, layerMask))
                return;
        }
        
        transform.Translate(argMove, Space.World);
    }

    void OnDrawGizmos() {
        Gizmos.DrawWireSphere(transform.position, radius);
    }
    
    void Update() {
        if(Cursor.lockState == CursorLockMode.Locked) {
            UpdateTransform();
        }
    }

    void UpdateTransform() {
        var mouseY = Input.GetAxis("Mouse Y");
        var mouseX = Input.GetAxis("Mouse X");
        var vertical = Input.GetAxis("Vertical");
        var horizontal = Input.GetAxis("Horizontal");

        _heightAccum += heightStep * Input.GetAxis("Mouse ScrollWheel");

        // Get Euler angles for camera rotation
        if(Mathf.Abs(mouseY) > Mathf.Epsilon) {
            // Vertical mouse motion changes pitch, scaled by mouseSensitivityX, and is clamped to
            // the look limits.
            _cursorAngleX-= mouseY*mouseSensitivityX;
            if(_cursorAngleX > lookMaxAngleX) {
                _cursorAngleX = lookMaxAngleX;
            }
            if(_cursorAngleX < lookMinAngleX) {
                _cursorAngleX = lookMinAngleX;
            }
        }
        if(Mathf.Abs(mouseX) > Mathf.Epsilon) {
            _cursorAngleY+= mouseX*mouseSensitivityY;
            // Yaw is wrapped back into the 0..360 range.
            if(_cursorAngleY > 360) {
                _cursorAngleY -= 360;
            }
            if(_cursorAngleY < 0) {
                _cursorAngleY += 360;
            }
        }
        _cursorRotation = Quaternion.Euler(_cursorAngleX, _cursorAngleY, 0);
        _cursorDirection = _cursorRotation * Vector3.forward;
        
        // Apply the camera rotation
        transform.rotation = Quaternion.Lerp(transform.rotation, _cursorRotation, Time.deltaTime*smoothing);
        
        Vector3 dir;
        Vector3 move = Vector3.zero;

        if(Mathf.Abs(vertical) > Mathf.Epsilon) {
            dir = transform.forward;
            // Flattening the vector drops pitch, so looking up or down does not change altitude.
            // Normalizing keeps the speed the same.
            dir.y = 0;
            dir.Normalize();

            move+= dir*vertical;
        }
        if(Mathf.Abs(horizontal) > Mathf.Epsilon) {
            dir = transform.right;
            dir.y = 0;
            dir.Normalize();

            move+= dir*horizontal;
        }
        if(Mathf.Abs(_heightAccum) > 0.001f) {
            // Spends deltaTime * smoothing of the queued height each frame, which gives an
            // ease-out. Example: 40 queued, smoothing 8 at 60 fps applies about 5.33 and leaves
            // 34.67. The whole move is scaled again by speed * deltaTime in Move.
            move.y = (_heightAccum * Time.deltaTime * smoothing);
            _heightAccum-= move.y;
        }

        Move(move * (speed*Time.deltaTime));
    }
    #endregion
}
