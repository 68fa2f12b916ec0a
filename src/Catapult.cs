/*
 * Launches rigidbodies that rest in this object's trigger along a parabola from an origin point to
 * a target. OnTriggerStay picks bodies to launch, and characters first wait out a delay. The
 * LaunchCatapult coroutine pulls each body onto the origin and holds it kinematic while the flick
 * animation plays, until ContinueLaunch clears the shared hold flag. It then hands the body to the
 * static Launch, which fits a curve through origin, target and a raised pivot, derives the flight
 * time from gravity, and tweens the body until the tween ends or a blocking collision stops it.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class Catapult : MonoBehaviour
{
    [Serializable]
    public class LaunchOverride
    {
        [InspectorNote("Override Collider", "Don't override using character's colliders")]
        public Collider collider;
        public Transform targetTransform;
        public float height;
        public float bias;
    }

    #region Variables
    [SerializeField]
    private FacingDirection _faceDirection;

    [SerializeField]
    private float _height = 10;
    public float height
    {
        get { return _height; }
        set { _height = value; }
    }

    [SerializeField]
    private float _bias = 0.5f;
    public float Bias
    {
        get { return _bias; }
        set { _bias = value; }
    }

    [SerializeField]
    private float _characterLaunchDelay = 0.75f;
    [SerializeField]
    private Animator _animator;

    [SerializeField]
    private Transform _graphic;
    [SerializeField]
    private Transform _target;
    [SerializeField]
    private Transform _origin;
    [SerializeField]
    private bool _debug;
    [SerializeField]
    private List<Behaviour> _disableBehaviours = new List<Behaviour>();
    [SerializeField]
    private List<LaunchOverride> _overrides;

    private bool _active1;
    private bool _flipped;
    /// <summary>
    /// One flag for the whole catapult: while true, every waiting coroutine keeps pinning its body
    /// to the origin, and a single ContinueLaunch call releases them all.
    /// </summary>
    private bool holdLaunch;
    /// <summary>
    /// Bodies currently being pulled in, held or flown; OnTriggerStay ignores them so a body is not
    /// launched again while in flight.
    /// </summary>
    private List<Rigidbody> _activeBodies = new List<Rigidbody>();
    /// <summary>
    /// Earliest launch time per character, set on the first stay and cleared on exit, so a
    /// character must stay in the trigger for _characterLaunchDelay seconds.
    /// </summary>
    private Dictionary<JBCharacter, float> _launchTimers = new Dictionary<JBCharacter, float>();

    #endregion

    #region Properties
    public Transform Target { get { return _target; } }
    public Transform Origin { get { return _origin; } }
    #endregion

    #region MonoBehaviour Functions

    public void OnValidate()
    {
        Align();
    }

    /// <summary>
    /// Mirrors the graphic on x when the target lies left of the origin, e.g. origin x 3 and target
    /// x -2 give a scale of (-1, 1, 1); _target, _origin and _graphic must be assigned, as
    /// OnValidate and OnEnable call this unchecked.
    /// </summary>
    void Align()
    {
        _flipped = _target.position.x < _origin.position.x;
        _graphic.localScale = new Vector3(_flipped ? -1 : 1, 1, 1);
    }

    void OnDrawGizmos()
    {
        if (_target != null && _origin != null)
        {
            // The pivot is a point the curve passes through, not necessarily its apex: with bias
            // 0.5 and height 10 it sits 10 units above the midpoint of origin and target.
            Vector3 pivot = Vector3.Lerp(_origin.position, _target.position, _bias) + Vector3.up * _height;
            float a, b, c;

            CalculateParabola(out a, out b, out c, _origin.position, _target.position, pivot);

            Gizmos.DrawSphere(_origin.position, 0.1f);
            Gizmos.DrawSphere(_target.position, 0.1f);
            Gizmos.DrawSphere(pivot, 0.1f);

            // Origin-Target Line
            Gizmos.color = Color.red;
            Gizmos.DrawLine(_origin.position, _target.position);

            // Launch Curve
            Vector3 last = _origin.position;
            Vector3 position = _origin.position;

            for (float time = 0; time < 1; time += 0.01f)
            {
                position = ParabolaSample(a, b, c, _origin.position, _target.position, time);
                Gizmos.color = bbMath.Lerp(Color.blue, Color.green, time);
                Gizmos.DrawLine(position, last);
                last = position;
            }
        }

        if (_origin != null && _overrides != null)
        {
            foreach (var col in _overrides)
            {
                if (col.collider == null || col.targetTransform == null)
                    continue;

                Vector3 pivot = Vector3.Lerp(_origin.position, col.targetTransform.position, col.bias)
                    + Vector3.up * col.height;
                float a, b, c;

                CalculateParabola(out a, out b, out c, _origin.position, col.targetTransform.position, pivot);

                // Origin-TargetOverride Line
                Gizmos.color = Color.white;
                Gizmos.DrawLine(ParabolaSample(a, b, c, _origin.position, col.targetTransform.position, 0.5f),
                    col.collider.transform.position);

                // Launch Curve
                Vector3 last = _origin.position;
                Vector3 position = _origin.position;

                for (float time = 0; time < 1; time += 0.01f)
                {
                    position = ParabolaSample(a, b, c, _origin.position, col.targetTransform.position, time);
                    Gizmos.color = bbMath.Lerp(Color.blue, Color.yellow, time);
                    Gizmos.DrawLine(position, last);
                    last = position;
                }
            }
        }
    }

    void OnEnable()
    {
        _activeBodies.Clear();
        Align();
    }

    void OnTriggerStay(Collider other)
    {
        Rigidbody body = other.attachedRigidbody;

        if (body == null)
            return;
        if (other.isTrigger) 
            return;
        if (_activeBodies.Contains(body))
            return;
        if (_target == null)
            return;


        JBCharacter character = null;

        if (JBCharacter.GetCharacter(body, out character))
        {
            if (character.type == CharacterType.Firefly)
                return;
            if (character.HasBuff<BubbleBuff>())
                return;

            // The first stay only records the earliest launch time, and later stays launch once
            // Time.time passes it; entering at 10.0 with the 0.75 default allows a launch just
            // after 10.75.
            if (_launchTimers.ContainsKey(character))
            {
                if (_launchTimers[character] < Time.time)
                {
                    // The coroutine runs on BBJuice.Instance, so disabling or destroying this
                    // catapult does not stop a launch already under way.
                    BBJuice.Instance.StartCoroutine(LaunchCatapult(other));
                }
            }
            else
            {
                _launchTimers.Add(character, Time.time + _characterLaunchDelay);
            }
        }
        else
        {
            BBJuice.Instance.StartCoroutine(LaunchCatapult(other));
        }
    }

    void OnTriggerExit(Collider other)
    {
        Rigidbody body = other.attachedRigidbody;

        if (body == null)
            return;

        JBCharacter character = null;
        if (JBCharacter.GetCharacter(body, out character))
        {
            _launchTimers.Remove(character);
        }
    }

    private IEnumerator LaunchCatapult(Collider other)
    {
        float launchHeight = _height;
        float launchBias = _bias;
        Transform launchTarget = _target;

        // Overrides are matched by the exact collider that touched the trigger, not by its body,
        // and replace target, height and bias for this launch only.
        int overrideIndex = _overrides.FindIndex(o => o.collider == other);
        if (overrideIndex >= 0)
        {
            launchHeight = _overrides[overrideIndex].height;
            launchBias = _overrides[overrideIndex].bias;
            launchTarget = _overrides[overrideIndex].targetTransform;
        }

        Rigidbody body = other.attachedRigidbody;

        _disableBehaviours.ForEach(b => b.enabled = false);
        Vector3 offset = Vector3.zero;
        JBCharacter character = null;

        if ((JBCharacter.GetCharacter(body, out character)))
        {
            if (character.type == CharacterType.Bee || character.type == CharacterType.Firefly)
                yield return null;

            character.controller.UseSurfaceAlignment = false;
            character.OnLaunched();
            // The offset sets where the body sits relative to the origin: characters are lowered
            // by their grounding height, and sphere or capsule colliders are raised by their
            // radius, so a radius 0.5 sphere rests 0.5 above it.
            offset.y -= character.CatapultGroundingHeight;
        }
        else if (other is SphereCollider)
        {
            offset.y += (other as SphereCollider).radius;
        }
        else if (other is CapsuleCollider)
        {
            offset.y += (other as CapsuleCollider).radius;
        }

        if (!_activeBodies.Contains(other.attachedRigidbody))
        {
            _activeBodies.Add(other.attachedRigidbody);
        }

        _animator.SetFloat("weight", body.mass);

        // Bodies already above the seat snap in over 0.05 seconds; others are pulled in over 0.2.
        float time = 0.2f;
        if (body.position.y > (_origin.position + offset).y)
        {
            time = 0.05f;
        }
        if (character != null && _faceDirection != FacingDirection.None)
        {
            if (_faceDirection != FacingDirection.Automatic)
            {
                // A fixed direction is cast straight to its integer value; Automatic uses -1 when
                // flipped and 1 otherwise.
                character.controller.directionX = (int)_faceDirection;
            }
            else
            {
                character.controller.directionX = _flipped ? -1 : 1;
            }
        }
        yield return BBJuice.MoveTo(body.gameObject, _origin.position + offset, time);

        // The body stays kinematic and is re-pinned every frame, so physics cannot move it while
        // the flick plays; without a ContinueLaunch call it stays held indefinitely.
        body.isKinematic = true;

        holdLaunch = true;
        AnimateLaunch();

        while (holdLaunch)
        {
            body.position = _origin.position + offset;
            yield return null;
        }

        body.isKinematic = false;

        SoundFactory.Prefetch("springboard")
            .SetPosition(transform.position)
            .Play();

        // The body is freed from _activeBodies when a collision stops the flight or once the tween
        // passes 80 percent, after which OnTriggerStay may launch it again.
        if (!Launch(other, _origin, launchTarget, launchBias, launchHeight, 
            () => _activeBodies.RemoveAll(b => b == body), t =>
            {
                if (t >= 0.8f)
                {
                    _activeBodies.RemoveAll(b => b == body);
                }
            }))
        {
            _activeBodies.RemoveAll(b => b == body);
        }
    }

    private void AnimateLaunch()
    {
        if (_debug)
            Debug.Log("FLICK");
        _animator.SetTrigger("flick");
    }
    private bool HoldLaunch()
    {
        if (_debug)
        {
            Debug.Log(holdLaunch);
        }
        return holdLaunch;
    }

    public void ContinueLaunch()
    {
        holdLaunch = false;
    }

    #endregion

    /// <summary>
    /// Always returns true. onLaunchStopped runs when a collision halts the flight, and
    /// onLaunchTime receives each tween progress value.
    /// </summary>
    public static bool Launch(Collider other, Transform originTm, Transform target, float bias, float height,
        Action onLaunchStopped, Action<float> onLaunchTime)
    {
        float a, b, c;
        Rigidbody body = other.attachedRigidbody;
        float gravityScale = 1.0f;

        JBCharacter character = null;
        if (JBCharacter.GetCharacter(body, out character))
        {
            character.OnLaunched();
            gravityScale = character.controller.gravityScale;
            character.controller.UseSurfaceAlignment = false;
        }

        Vector3 origin = originTm.position;

        if (character != null)
        {
            origin.y -= character.controller.groundedTestHeight;
        }

        Vector3 peak = origin;
        Vector3 p = origin;

        if (character != null)
        {
            character.controller.inputEnabled = false;
        }

        CalculateParabola(out a, out b, out c, origin,
            target.position, Vector3.Lerp(origin, target.position, bias) + Vector3.up * height);

        // Samples the curve in 0.01 steps and keeps the highest point, since the pivot need not be
        // the apex.
        for (float t = 0; t <= 1.0f; t += 0.01f)
        {
            p = ParabolaSample(a, b, c, origin, target.position, t);
            peak = p.y > peak.y ? p : peak;
        }

        float fallHeight = Mathf.Abs(peak.y - origin.y);
        // Flight time is a free-fall rise plus a fall, sqrt(2h/g) each, scaled by gravityScale: a
        // peak 5 above both origin and target under gravity 9.81 gives about 1.01 + 1.01 = 2.02
        // seconds.
        float time = Mathf.Sqrt(2 * fallHeight / Mathf.Abs(gravityScale * Physics.gravity.y));

        p = target.position;
        fallHeight = Mathf.Abs(peak.y - p.y);
        time += Mathf.Sqrt(2 * fallHeight / Mathf.Abs(gravityScale * Physics.gravity.y));

        CollisionEvent colEvt = CollisionEvent.Listen(body, (evt, col) =>
        {
            Rigidbody rb = col.collider.attachedRigidbody;
            // Only non-trigger contacts with static, kinematic or at least equally heavy bodies
            // stop the throw; lighter dynamic bodies do not.
            if (rb == null || rb.isKinematic || rb.mass >= body.mass)
            {
                if (!col.collider.isTrigger)
                {
                    BBJuice.StopAll(body, "Throw");
                    // Vector3.Exclude removes the velocity component along the contact normal,
                    // keeping only motion parallel to the surface.
                    body.velocity = Vector3.Exclude(col.contacts[0].normal, body.velocity);
                    if (onLaunchStopped != null)
                        onLaunchStopped();
                    if (character != null)
                    {
                        character.OnLaunchEnd();
                    }
                    return true;
                }
            }
            return false;
        });

        // Collision handling stays off until the EventRelative(0.3) callback enables it together
        // with non-kinematic physics.
        colEvt.enabled = false;

        Vector3 lastPosition = body.position;
        Vector3 velocity = Vector3.zero;

        // Serves as both the stopped and the end callback, so the listener is destroyed and
        // character input and alignment are restored however the tween finishes.
        BBJuice.JuiceCallback endLaunch = obj =>
        {
            Destroy(colEvt);

            if (character != null)
            {
                character.controller.inputEnabled = true;
                character.controller.UseSurfaceAlignment = true;
                character.OnLaunchEnd();
            }
        };

        body.isKinematic = true;

        var options = BBJuice.Options.EventRelative(0.3f, ob =>
        {
            colEvt.enabled = true;
            body.isKinematic = false;
        })
        .UseFixedUpdate()
        .Single("Throw")
        .CallbackStopped(endLaunch)
        .CallbackEnd(endLaunch);

        // Each fixed step places the body on the curve and derives velocity from that step's
        // displacement, so once non-kinematic the body carries a matching velocity past the
        // tween's end.
        BBJuice.Juice(colEvt, t =>
        {
            body.detectCollisions = true;
            if (t < 1)
            {
                body.position = ParabolaSample(a, b, c, origin, target.position, t);
                velocity = (body.position - lastPosition) / Time.fixedDeltaTime;
                lastPosition = body.position;
                if (!body.isKinematic)
                {
                    body.velocity = velocity;
                }
            }

            if (onLaunchTime != null)
                onLaunchTime(t);

        }, time, options);

        return true;
    }

    /// <summary>
    /// Solves y = ax² + bx + c through three points using only x and y, ignoring z. For (0,0),
    /// (2,0) and (1,1), Denom is 2 and the result is a = -1, b = 2, c = 0. Two points sharing an x
    /// make Denom zero, giving infinite or NaN coefficients.
    /// </summary>
    public static void CalculateParabola(out float a, out float b, out float c, Vector3 point1, Vector3 point2, Vector3 point3)
    {
        // FIRST: Calculate all and manually save the results to variables
        // point1, point2 and point3 are our three points the parabola will
        // pass through, they're of the type Vector3.

        // First we save everything to make the below equation easier to read
        float point1x2 = point1.x * point1.x;
        float point2x2 = point2.x * point2.x;
        float point3x2 = point3.x * point3.x;

        // Calculation of the denominator
        float Denom = (point1.x - point2.x) * (point1.x - point3.x) * (point2.x - point3.x);

        // Calculation of a
        a = (point3.x * (point2.y - point1.y) + point2.x * (point1.y - point3.y) + point1.x * (point3.y - point2.y)) / Denom;

        // Calculation of b
        b = (point3x2 * (point1.y - point2.y) + point2x2 * (point3.y - point1.y) + point1x2 * (point2.y - point3.y)) / Denom;

        // Calculation of c
        c = (point2.x * point3.x * (point2.x - point3.x) * point1.y + point3.x * point1.x * (point3.x - point1.x) * point2.y + point1.x * point2.x * (point1.x - point2.x) * point3.y) / Denom;
    }

    /// <summary>
    /// Moves x linearly from origin to target and evaluates the parabola, always with z = 0; for
    /// the curve above, alpha 0.5 from x 0 to x 2 gives (1, 1, 0).
    /// </summary>
    public static Vector3 ParabolaSample(float a, float b, float c, Vector3 origin, Vector3 target, float alpha)
    {
        float x = bbMath.Lerp(origin.x, target.x, alpha), y = a * x * x + b * x + c;
        return new Vector3(x, y, 0);
    }
}
