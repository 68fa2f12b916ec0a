/*
 * Animates a grabbable vine as a pendulum and draws it as three points. While a transform is
 * attached, FixedUpdate advances a phase and sets _origin's z rotation to sin(phase) times
 * _maxAngle, and every step it tracks the bob point at bobDistance down the vine along with its
 * velocity. AttachTransform sets the grip distance, disables the trigger capsule and cancels the
 * rest tween. DetachTransform re-enables the capsule and eases _origin back to zero rotation.
 * Validate, run from Start, sizes the capsule, makes the body kinematic and sets up the renderer
 * segment.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class SwingingVine : MonoBehaviour
{
    [SerializeField]
    private float _length = 1f;

    [SerializeField]
    private Transform _origin;

    [SerializeField]
    private float _maxAngle;

    [InspectorNote("Here be dragons", "")]
    [SerializeField]
    private SegmentRenderer _vineRenderer;

    [SerializeField]
    private float _speed;

    private float _bobDistance = 1f;

    private float _phase;

    private float _startingDirection;

    private Transform _attachedTransform;

    private Rigidbody _rigidbody;

    /// <summary>
    /// Accepts the vine itself or any component on the same object; returns false for null or when
    /// no vine is found.
    /// </summary>
    public static bool Get(Component component, out SwingingVine vine)
    {
        if (component == null)
        {
            vine = null;
        }
        else if (component is SwingingVine)
        {
            vine = component as SwingingVine;
        }
        else
        {
            vine = component.GetComponent<SwingingVine>();
        }
        return vine != null;
    }

    public Transform origin
    {
        get
        {
            return _origin;
        }
        set
        {
            _origin = value;
        }
    }

    public float MaxAngle
    {
        get
        {
            return _maxAngle;
        }
        set
        {
            _maxAngle = value;
        }
    }

    public float Length
    {
        get
        {
            return _length;
        }
        set
        {
            _length = value;
        }
    }

    private float bobDistance
    {
        get
        {
            return _bobDistance;
        }
        set
        {
            // Keeps the grip at least 1 from the top and 0.1 from the end, so a length of 5 allows
            // 1 to 4.9.
            _bobDistance = Mathf.Clamp(value, 1f, _length - 0.1f);
        }
    }

    public Vector3 bobLastPosition { get; private set; }

    public Vector3 bobVelocity { get; private set; }

    public float bobSpeed { get; private set; }

    public CapsuleCollider _capsuleCollider { get; private set; }

    private void Start()
    {
        _phase = 0f;
        // Goes through the clamping setter, unlike the raw field writes elsewhere.
        bobDistance = _length * 0.5f;
        bobLastPosition = GetBobPosition();
        bobVelocity = Vector3.zero;
        Validate();
    }

    private void Update()
    {
        UpdateRenderer();
        // While nothing is attached, the capsule is forced back on and a warning is logged.
        if ((_attachedTransform == null) && !_capsuleCollider.enabled)
        {
            Debug.LogWarning("Attached Collider detached somehow: " + base.name);
            _capsuleCollider.enabled = true;
        }
    }

    private void FixedUpdate()
    {
        if (_attachedTransform != null)
        {
            // The raw field is clamped to the wider range of 0 to _length here.
            _bobDistance = Mathf.Clamp(_bobDistance, 0f, _length);
            // Physics.gravity.y is negative under default gravity, so this value is negative:
            // bobDistance 2 and speed 1 give about -1.28 and a phase step of about -2.45 per
            // second times _startingDirection.
            float pendFrequency = (6.28318548f * (_bobDistance / Physics.gravity.y)) / _speed;
            _phase += (Time.fixedDeltaTime * (Mathf.PI / pendFrequency)) * _startingDirection;
            // Only the world z angle is set, swinging between -_maxAngle and +_maxAngle degrees.
            _origin.eulerAngles = new Vector3(0f, 0f, Mathf.Sin(_phase)) * _maxAngle;
        }
        Vector3 position = GetBobPosition();
        // Computed even with nothing attached, so motion from the rest tween is tracked too.
        bobVelocity = (position - bobLastPosition) / Time.fixedDeltaTime;
        bobSpeed = bobVelocity.magnitude;
        bobLastPosition = position;
    }

    public Vector3 GetBobPosition()
    {
        return _origin.TransformPoint(Vector3.down * _bobDistance);
    }

    public Vector3 GetEndPosition()
    {
        // The end hangs straight down in world space from the bob by the remaining length, not
        // along the rotated vine.
        return GetBobPosition() + Vector3.down * (_length - _bobDistance);
    }

    public void AttachTransform(Transform transform, Transform gripOrigin)
    {
        _attachedTransform = transform;
        // The grip distance comes from bbMath on a segment of _length starting at the vine and
        // running opposite the grabber's up axis, and the setter then clamps it.
        bobDistance = bbMath.LinePointIntersectionDistanceClamped(base.transform.position, base.transform.position - transform.up * _length, gripOrigin.position);
        _phase = 0f;
        // The swing starts against the grabber's horizontal velocity: moving right gives -1, and
        // zero velocity also gives -1 because Mathf.Sign(0) is 1. The grabber needs a Rigidbody.
        _startingDirection = -Mathf.Sign(transform.GetComponent<Rigidbody>().velocity.x);
        _capsuleCollider.enabled = false;
        // Stops the rest tween so that it does not fight the swing.
        BBJuice.StopAll(_origin.gameObject, "Rest");
    }

    /// <summary>
    /// Updates only the grip distance, leaving the attachment and the phase as they are.
    /// </summary>
    public void AttachOrigin(Transform transform, Transform gripOrigin)
    {
        bobDistance = bbMath.LinePointIntersectionDistanceClamped(base.transform.position, base.transform.position - transform.up * _length, gripOrigin.position);
    }

    public void DetachTransform(Transform transform)
    {
        // Ignored unless the transform is the one attached.
        if (!(_attachedTransform != transform))
        {
            _capsuleCollider.enabled = true;
            _attachedTransform = null;
            BBJuice.RotateTo(_origin.gameObject, Vector3.zero, 1.5f, BBJuice.Options.TweenElasticOut().Single("Rest"));
        }
    }

    /// <summary>
    /// A positive vertical shortens bobDistance, moving the grip up. The method returns false once
    /// the clamp stops movement, for example when the grip sits at 1 from the top.
    /// </summary>
    public bool Traverse(float vertical)
    {
        float old = bobDistance;
        bobDistance -= vertical * Time.deltaTime;
        return !Mathf.Approximately(old, bobDistance);
    }

    private void Validate()
    {
        if (_capsuleCollider == null)
        {
            _capsuleCollider = GetComponentInChildren<CapsuleCollider>();
        }
        if (_capsuleCollider != null)
        {
            // The height adds both hemispheres so the straight part spans _length, centred halfway
            // down.
            _capsuleCollider.height = _length + (_capsuleCollider.radius * 2f);
            _capsuleCollider.center = (Vector3.down * _length) / 2f;
            _capsuleCollider.isTrigger = true;
        }
        if (_rigidbody == null)
        {
            _rigidbody = GetComponent<Rigidbody>();
        }
        // At play time the body is made kinematic. Outside play mode the grip is reset to
        // mid-length.
        if (Application.isPlaying && _rigidbody != null && !_rigidbody.isKinematic)
        {
            _rigidbody.isKinematic = true;
        }
        if (!Application.isPlaying)
        {
            _bobDistance = _length * 0.5f;
        }
        // The "Vine" segment uses three points, top, bob and end, which UpdateRenderer fills in.
        _vineRenderer["Vine"].SetCount(3);
        SegmentRenderer.Segment segment = _vineRenderer["Vine"];
        segment.SetWidth(1f);
        segment.enabled = true;
    }

    private void UpdateRenderer()
    {
        _vineRenderer["Vine"].SetPosition(0, Vector3.zero);
        // Points are in the vine's local space, so the world bob and end positions are converted.
        _vineRenderer["Vine"].SetPosition(1, base.transform.InverseTransformPoint(GetBobPosition()));
        _vineRenderer["Vine"].SetPosition(2, base.transform.InverseTransformPoint(GetEndPosition()));
        _vineRenderer.UpdateMesh();
    }
}
