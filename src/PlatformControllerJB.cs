/*
 * Moves a Rigidbody character along world X by driving a hierarchical state machine that Awake
 * builds. Each FixedUpdate posts a FixedUpdate signal, and the Grounded, AirBorne and FreeFall
 * states then apply this controller's own gravity, damping, surface alignment and ground tests.
 * Input arrives through ApplyInput, which reshapes the move with a curve, blocks it at walls with
 * movement-guard raycasts, turns the gap between wanted and current velocity into a force, and
 * posts Jump when a jump vector is given. Fields such as grounds, _surfaceNormal, _hasTakenInput
 * and jumpVector are written by one step and read by the next, so Awake must have run before any
 * input or physics step.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using ZalmeLio;
using Event = ZalmeLio.Hsm.Signal;

[RequireComponent( typeof( Rigidbody ) )]
public class PlatformControllerJB : MonoBehaviour
{
    /// <summary>
    /// Signal ids registered once with Event.Define. SetDead, MakeAirborne, ApplyInput, Jump and
    /// the FixedUpdate handlers post them, and Awake maps each one to transitions.
    /// </summary>
    public class Signal : ZalmeLio.Hsm.Signal
    {
        public static int Alive = Event.Define( "Alive" );
        public static int Dead = Event.Define( "Dead" );
        public static int Ground = Event.Define( "Grounded" );
        public static int Jump = Event.Define( "Jump" );
        public static int AirBorne = Event.Define( "AirBorne" );
        public static int Fall = Event.Define( "Fall" );
    }

    public delegate void GroundedCallback( bool grounded );
    public delegate void HitWallCallback( float speed, RaycastHit hit );
    /// <summary>
    /// ApplyInput calls this with the movement-guard hits sorted nearest first and with the guard
    /// ray length. It may rewrite the move through ref, and returning true makes ApplyInput call
    /// onHitWall.
    /// </summary>
    public delegate bool AffectMotion( List<RaycastHit> hit, float distance, ref Vector3 motion );
    public delegate void FreeMove();
    private delegate void JumpStateCallback( Vector3? jump );
    public delegate void OnAction();

    /// <summary>
    /// Nesting counter behind inWater: each true set adds one and each false set removes one
    /// without going below zero. For example true, true, false leaves 1, so inWater still reads
    /// true.
    /// </summary>
    private int _inWater;

    /// <summary>
    /// Searches only Behaviour components on the given component's GameObject, in GetComponents
    /// order, and returns the first that implements IRayCollidable. A null component, or no match,
    /// returns false with a null out value.
    /// </summary>
    public static bool GetRayCollidable( Component component, out IRayCollidable rayCollidable )
    {
        if ( component == null )
        {
            rayCollidable = null;
            return false;
        }

        var components = component.GetComponents<Behaviour>();
        for ( int i = 0; i < components.Length; i++ )
        {
            if ( components[ i ] is IRayCollidable )
            {
                rayCollidable = components[ i ] as IRayCollidable;
                return true;
            }
        }
        rayCollidable = null;
        return false;
    }
    
    [SerializeField]
    float _accelerationTime = 0.1f;
    [SerializeField]
    Vector3 _maxSpeed = new Vector3( 10f, 10f, 0f );
    [SerializeField]
    float _maxForce = -1f;
    [SerializeField]
    float _groundedDamping = 0.15f;
    [SerializeField]
    float _groundedDampingStatic = -1f;
    [SerializeField]
    float _airDamping = 0.05f;
    [SerializeField]
    float _gravityScale = 1f;
    [SerializeField]
    bool _useGravity = true;

    public Vector3 MaxSpeed
    {
        get { return _maxSpeed; }
        set { _maxSpeed = value; }
    }

    /// <summary>
    /// Holds |move.x| after the motion curve and air control. It is only updated while an Animator
    /// is assigned.
    /// </summary>
    public float speed { get; protected set; }
    public float groundedDamping
    {
        get { return _groundedDamping; }
        set { _groundedDamping = value; }
    }
    public float groundedDampingStatic
    {
        get { return _groundedDampingStatic; }
        set { _groundedDampingStatic = value; }
    }
    public float gravityScale
    {
        get { return _gravityScale; }
        set { _gravityScale = value; }
    }
    public bool useGravity
    {
        get { return _useGravity; }
        set { _useGravity = value; }
    }
    /// <summary>
    /// Reads true while the counter is above zero. Every set also copies the result to the
    /// Animator's "swim" bool.
    /// </summary>
    public bool inWater
    {
        get { return _inWater > 0; }
        set
        {
            if ( value )
            {
                _inWater++;
            }
            else if ( _inWater > 0 )
            {
                _inWater--;
            }
            animator.SetBool( "swim", inWater );
        }
    }

    /// <summary>
    /// All three conditions must hold: the serialized switch, the runtime switch, and directionY
    /// not negative.
    /// </summary>
    public bool AlignToSurface
    {
        get { return _alignToSurface && directionY >= 0f && _useSurfaceAlignment; }
    }
    public bool UseSurfaceAlignment { get { return _useSurfaceAlignment; } set { _useSurfaceAlignment = value; } }

    public float MovementGuardTop
    {
        get { return _movementGuardTop; }
        set { _movementGuardTop = value; }
    }

    public float MovementGuardBottom
    {
        get { return _movementGuardBottom; }
        set { _movementGuardBottom = value; }
    }

    public float JumpHeight
    {
        get { return _jumpHeight; }
        set { _jumpHeight = value; }
    }
    public float JumpDistance
    {
        get { return _jumpDistance; }
        set { _jumpDistance = value; }
    }
    public bool UseJumpVelocity { get { return _useJumpVelocity; } set { _useJumpVelocity = value; } }
    public Vector3 JumpVelocity { get { return _jumpVelocity; } set { _jumpVelocity = value; } }

    public float groundedTestHeight
    {
        get { return _groundedTestHeight; }
        set { _groundedTestHeight = value; }
    }
    public float groundedTestRadius
    {
        get { return _groundedTestRadius; }
        // Stored as an absolute value, so -0.1 becomes 0.1 before SphereCastAll and OverlapSphere
        // use it.
        set { _groundedTestRadius = Mathf.Abs( value ); }
    }
    public LayerMask GroundedMask { get { return _groundedMask; } }

    public Animator animator { get { return _anim; } }
    public string horizontalMovementName { get { return _horizontalMovementName; } }
    public bool inputEnabled { get { return _inputEnabled; } set { _inputEnabled = value; } }

    public List<Collider> IgnoreGroundColliders { get { return ignoreGroundColliders; } }

    [InspectorNote( "Raycast", "" )]
    [SerializeField]
    private bool _alignToSurface = true;
    /// <summary>
    /// Runtime switch, not serialized, exposed through UseSurfaceAlignment.
    /// </summary>
    private bool _useSurfaceAlignment = true;
    [SerializeField]
    [Range( 1f, 360f )]
    private float _alignmentSpeed = 90f;
    [SerializeField]
    float _maxSurfaceAngle = 45f;
    [SerializeField]
    float _surfaceTestDistance = 1f;
    [SerializeField]
    float _surfaceAlignmentDistance = 1f;

    [SerializeField]
    VerletStructure alignmentVerlet;
    [SerializeField]
    float _alignmentPoint1;
    [SerializeField]
    float _alignmentPoint2;
    [SerializeField]
    float _alignmentStartHeight;

    [SerializeField]
    bool _debugSurfaceAlignment;

    /// <summary>
    /// Written by DoAlignToSurface each grounded step and reset to up in the air states. ApplyInput
    /// uses it as the up axis of the movement guard.
    /// </summary>
    Vector3 _surfaceNormal;
    
    [InspectorNote( "Movement Guard", "" )]
    [SerializeField]
    bool _useMovementGuard = true;
    [SerializeField]
    float _movementGuardTop = 1f;
    [SerializeField]
    float _movementGuardBottom = 1f;
    [SerializeField]
    float _movementGuardRadius = 0.5f;
    [SerializeField]
    float _movementGuardDistance = 0.5f;
    [SerializeField]
    float _movementGuardStartDistance = 0.5f;
    [SerializeField]
    float _movementGuardTestDistance;
    [SerializeField]
    bool _movementGuardCancelDownSlope = true;
    [SerializeField]
    bool _debugMovementGuard;

    /// <summary>
    /// Direction of the guard rays, kept between calls. When the guard path is skipped it is only
    /// refreshed while it is still zero.
    /// </summary>
    Vector3 _movementVector;

    [InspectorNote( "Jumping", "" )]
    [SerializeField]
    int _jumpCountMax = 1;
    [SerializeField]
    float _jumpHeight = 4f;
    [SerializeField]
    float _jumpDistance = 4f;
    [SerializeField]
    bool _useJumpVelocity = true;
    [SerializeField]
    Vector3 _jumpVelocity = new Vector3( 4f, 4f );
    [SerializeField]
    float _jumpGrace = 0.1f;
    [SerializeField]
    [Range( 0f, 2f )]
    float _airControl = 0.6f;

    [InspectorNote( "Grounded", "" )]
    [SerializeField]
    float _applyForceToGround = 1f;
    [SerializeField]
    float _groundedTestHeight = -0.6f;
    [SerializeField]
    float _groundedTestPoint1;
    [SerializeField]
    float _groundedTestPoint2;
    [SerializeField]
    [Range( 1, 5 )]
    int _groundedTestSamples = 1;
    [SerializeField]
    float _groundedTestRadius = 0.05f;
    /// <summary>
    /// -1 sets every layer bit, so all layers count as ground by default.
    /// </summary>
    [SerializeField]
    LayerMask _groundedMask = -1;

    [SerializeField]
    bool _debugGrounded;

    [InspectorNote( "References", "Here be dragons" )]
    [SerializeField]
    GameObject _graphic;
    [SerializeField]
    PhysicMaterial _groundedMaterial;
    [SerializeField]
    PhysicMaterial _airborneMaterial;
    [SerializeField]
    string _horizontalMovementName = "speed";
    [SerializeField]
    string _verticalMovementName = string.Empty;
    [SerializeField]
    string _jumpMovementName = "jump";
    [SerializeField]
    string _groundedName = "grounded";
    [SerializeField]
    Animator _anim;
    [SerializeField]
    bool _debug;

    [SerializeField]
    AnimationCurve _motionCurve = AnimationCurve.Linear( 0f, 0f, 1f, 1f );

    /// <summary>
    /// Invoked on every Grounded assignment, not only on changes. TestGrounded assigns it each
    /// grounded and free-fall step.
    /// </summary>
    public GroundedCallback onGrounded;

    /// <summary>
    /// Colliders under the feet from the last TestGrounded, or null when not grounded. Friction,
    /// jump reaction and input reaction read it.
    /// </summary>
    List<Collider> grounds;
    public HitWallCallback onHitWall;
    public FreeMove onFreeMove;
    public AffectMotion onAffectMotion;
    
    private Vector3 _movementInput;

    /// <summary>
    /// Per-axis mask for ApplyDamping: 1 lets damping act on that axis, 0 exempts it while an input
    /// force is driving it.
    /// </summary>
    Vector3 _hasTakenInput = Vector3.one;

    bool _inputEnabled = true;

    public OnAction onJump;
    public OnAction onJumped;

    [NonSerialized]
    public float dampScale;

    /// <summary>
    /// Colliders on this GameObject only, not on children. These are the ones whose material
    /// SetPhysicMaterial swaps.
    /// </summary>
    private Collider[] _colliders;
    float _directionX;

    /// <summary>
    /// Snaps to ±1 and calls AlignObject only when the sign changes. Zero and repeats of the same
    /// sign are ignored.
    /// </summary>
    public float directionX
    {
        get { return _directionX; }
        set
        {
            if ( ( value > 0f && _directionX != 1 ) )
            {
                _directionX = 1f;
                AlignObject();
            }
            else if ( value < 0f && _directionX != -1 )
            {
                _directionX = -1f;
                AlignObject();
            }
        }
    }

    float _directionY = 1;

    public float directionY
    {
        get { return _directionY; }
        set
        {
            if ( value > 0f && _directionY != 1f )
            {
                _directionY = 1;
                AlignObject();
            }
            else if ( value < 0 && _directionY != -1 )
            {
                _directionY = -1;
                AlignObject();
            }
        }
    }

    /// <summary>
    /// lastGroundedPosition and lastAirbornePosition are set whenever Grounded is assigned. The
    /// grounded and airborne steps also refresh them each step.
    /// </summary>
    public Vector3 lastGroundedPosition { get; private set; }
    public Vector3 lastAirbornePosition { get; private set; }
    public Vector3 lastPosition { get; private set; }

    float _timeLastGrounded;
    int _jumpCount;

    [SerializeField]
    List<Collider> ignoreGroundColliders = new List<Collider>();
    [SerializeField]
    List<Collider> localColliders = new List<Collider>();

    /// <summary>
    /// Set by ApplyInput before Jump is posted, because the Jump handlers read this field rather
    /// than the signal. A successful Jump and ResetMovementVector clear it.
    /// </summary>
    Vector3? jumpVector;

    private Rigidbody _rigidbody;
    private Rigidbody body { get { if ( _rigidbody == null ) _rigidbody = GetComponent<Rigidbody>(); return _rigidbody; } }

    bool _grounded;
    /// <summary>
    /// The setter runs onGrounded first, then the Animator bool, then records the position matching
    /// the new state.
    /// </summary>
    public bool Grounded
    {
        get
        {
            return _grounded;
        }
        private set
        {
            _grounded = value;
            if ( onGrounded != null )
                onGrounded( _grounded );

            if ( _anim != null )
                _anim.SetBool( _groundedName, value );

            if ( _grounded )
            {
                lastGroundedPosition = transform.position;
            }
            else
            {
                lastAirbornePosition = transform.position;
            }
        }
    }

    Collider _ground1;
    /// <summary>
    /// Tracks the front alignment ray's ground. On a change it sends OnRayExit to the old
    /// collider's receiver and OnRayEnter to the new one's; if the value is unchanged it sends
    /// OnRayStay. A null side is skipped, because GetRayCollidable returns false for null.
    /// </summary>
    Collider ground1
    {
        get { return _ground1; }
        set
        {
            IRayCollidable ray = null;
            if ( _ground1 != value && GetRayCollidable( _ground1, out ray ) )
            {
                ray.OnRayExit( GetComponent<Collider>() );
                Debug.Log( "Exit1" );
            }
            if ( _ground1 != value )
            {
                if ( GetRayCollidable( value, out ray ) )
                {
                    ray.OnRayEnter( GetComponent<Collider>() );
                    Debug.Log( "Enter1" );
                }
            }
            else if ( _ground1 == value )
            {
                if ( GetRayCollidable( value, out ray ) )
                {
                    ray.OnRayStay( GetComponent<Collider>() );
                    Debug.Log( "Stay1" );
                }
            }
            _ground1 = value;
        }
    }

    Collider _ground2;
    /// <summary>
    /// Same enter, stay and exit tracking as ground1, for the back alignment ray.
    /// </summary>
    Collider ground2
    {
        get { return _ground2; }
        set
        {
            IRayCollidable ray = null;
            if ( _ground2 != value && GetRayCollidable( _ground2, out ray ) )
                ray.OnRayExit( GetComponent<Collider>() );

            if ( _ground2 != value )
            {
                if ( GetRayCollidable( value, out ray ) )
                    ray.OnRayEnter( GetComponent<Collider>() );
            }
            else if ( _ground2 == value )
            {
                if ( GetRayCollidable( value, out ray ) )
                    ray.OnRayStay( GetComponent<Collider>() );
            }
            _ground2 = value;
        }
    }

    /// <summary>
    /// DoAlignToSurface calls this for every non-ignored alignment hit each step, triggers
    /// included. A receiver can therefore get OnRayEnter repeatedly, apart from ground1/ground2
    /// tracking.
    /// </summary>
    private void RayHit( Collider collider )
    {
        IRayCollidable ray = null;
        if ( GetRayCollidable( collider, out ray ) )
        {
            ray.OnRayEnter( GetComponent<Collider>() );
        }
    }

    #region Hsm
    private Hsm hsm;

    void EvaluateJump()
    {
        hsm.Post( Signal.Jump );
    }

    #endregion

    /// <summary>
    /// Writes the field directly, bypassing the setter's ±1 snap, so the next non-zero set always
    /// re-runs AlignObject. A yaw of 0 is applied meanwhile.
    /// </summary>
    public void ResetDirectionX()
    {
        _directionX = 0f;
        AlignObject();
    }

    /// <summary>
    /// Also runs ApplyInput with zero input, which refreshes the physic material and the Animator
    /// parameters.
    /// </summary>
    public void ResetMovementVector()
    {
        _movementVector = Vector3.zero;
        jumpVector = null;
        ApplyInput( Vector3.zero, null );
    }

    void SetPhysicMaterial( bool moving )
    {
        PhysicMaterial material = moving ? _groundedMaterial : _airborneMaterial;
        for ( int i = 0; i < _colliders.Length; i++ )
        {
            _colliders[ i ].sharedMaterial = material;
        }
    }

    #region Input

    /// <summary>
    /// A point _groundedTestHeight along gravity-relative up from the transform. With -0.6 and
    /// positive gravity it sits 0.6 below. Reaction forces are applied here.
    /// </summary>
    Vector3 groundedTestPosition
    {
        get
        {
            return Vector3.up * Mathf.Sign( gravityScale ) * _groundedTestHeight + transform.position;
        }
    }

    Ray[] _rays;
    int _rayFrame;

    /// <summary>
    /// Rebuilt at most once per rendered frame, and the array is reallocated only when the sample
    /// count changes. Callers within a frame share one array, and it is overwritten the next frame.
    /// The rays point along Vector3.up times the gravity sign.
    /// </summary>
    public Ray[] GetGroundedRays()
    {
        if ( _rays == null || _rayFrame < Time.frameCount )
        {
            if ( _rays == null || _rays.Length != _groundedTestSamples )
                _rays = new Ray[ _groundedTestSamples ];
            var sampleInterval = 1f / _groundedTestSamples;
            for ( int i = 0; i < _groundedTestSamples; i++ )
            {
                _rays[ i ] = new Ray( transform.position + transform.forward * bbMath.Lerp( _groundedTestPoint1, _groundedTestPoint2, ( sampleInterval * i ) ),
                    Vector3.up * Mathf.Sign( _gravityScale ) );
            }
            _rayFrame = Time.frameCount;
        }
        return _rays;
    }

    /// <summary>
    /// Casts one sphere per sample along gravity, pools all the hits, filters them and passes the
    /// result through SetGrounded. Every call therefore updates Grounded and fires onGrounded. The
    /// lerp factor runs 0, 1/n … (n-1)/n; for example 4 samples give 0, 0.25, 0.5 and 0.75.
    /// </summary>
    bool TestGrounded()
    {
        var list = new List<RaycastHit>();
        var sampleInterval = 1f / _groundedTestSamples;
        for ( int i = 0; i < _groundedTestSamples; i++ )
        {
            var position = transform.position + transform.forward * bbMath.Lerp( _groundedTestPoint1, _groundedTestPoint2, ( sampleInterval * i ) );
            var direction = -Vector3.up * Mathf.Sign( _gravityScale );
            // Scaling by localScale.y makes larger characters probe further: a height of -0.6 at
            // scale 2 casts 1.2.
            var distance = Mathf.Abs( _groundedTestHeight ) * transform.localScale.y;
            list.AddRange( Physics.SphereCastAll( position, _groundedTestRadius,
                direction, Mathf.Abs( distance ), _groundedMask ) );

            Debug.DrawRay( position, direction * distance, new Color( UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value ) );
        }
        // May hold the same collider more than once when several samples hit it.
        grounds = list.ConvertAll( hit => hit.collider );
        if ( grounds.Count == 0 )
        {
            // Only when the casts find nothing, an overlap test at the transform position with the
            // same radius is used instead.
            grounds = new List<Collider>( Physics.OverlapSphere( transform.position, _groundedTestRadius, _groundedMask ) );
        }

        // Ignored colliders, hazards, triggers and the character's own colliders never count as
        // ground.
        grounds.RemoveAll( ( g ) => ignoreGroundColliders.Contains( g ) ||
            Hazard.In( g ) ||
            g.isTrigger ||
            localColliders.Contains( g ) );

        return SetGrounded( grounds != null && grounds.Count > 0 );
    }

    /// <summary>
    /// Clears grounds when not grounded, so friction blending and reaction forces skip while
    /// airborne. A grounded result stamps _timeLastGrounded.
    /// </summary>
    private bool SetGrounded( bool value )
    {
        Grounded = value;
        if ( !value )
        {
            grounds = null;
        }
        else
        {
            _timeLastGrounded = Time.time;
            if ( _debugGrounded )
            {
                Watch.Value( "Time last grounded", _timeLastGrounded );
            }
        }
        return Grounded;
    }

    /// <summary>
    /// Runs once per call with the raw move and an optional jump. It first blocks walls, then
    /// reshapes the move, then posts Jump, and then pushes the body toward move times _maxSpeed per
    /// axis. Damping is suspended on an axis while that axis is being driven.
    /// </summary>
    public void ApplyInput( Vector3 move, Vector3? jump )
    {
        // When disabled, it fades the Animator parameters to zero over 0.1 s, clears the stored
        // input and skips all physics.
        if ( !enabled || !inputEnabled || body == null )
        {
            _anim.SetFloat( _horizontalMovementName, 0f, 0.1f, Time.deltaTime );
            if ( !string.IsNullOrEmpty( _verticalMovementName ) )
                _anim.SetFloat( _verticalMovementName, 0f, 0.1f, Time.deltaTime );
            _movementInput = Vector3.zero;
            return;
        }
        _movementInput = move;
        SetPhysicMaterial( move.magnitude < 0.1f );

        // Wall checks run only for meaningful horizontal input out of water.
        if ( _useMovementGuard && Mathf.Abs( move.x ) > 0.05f && !inWater )
        {
            var x = Vector3.forward;
            var y = Vector3.up;
            _movementVector = move;
            // On ground, or with zero gravity, the surface normal becomes the up axis and the
            // vertical input is dropped. OrthoNormalize then turns the move into the surface
            // tangent. For example, normal (-0.6,0.8,0) with move (1,0,0) gives (0.8,0.6,0),
            // pointing up the slope.
            if ( Grounded || _gravityScale == 0f )
            {
                y = _surfaceNormal;
                _movementVector.y = 0f;
            }
            Vector3.OrthoNormalize( ref y, ref _movementVector, ref x );
            // With positive gravity a downhill direction such as (0.8,-0.6,0) becomes (0.8,0,0),
            // renormalized to (1,0,0). Negative gravity mirrors this.
            if ( _movementGuardCancelDownSlope )
            {
                if ( _gravityScale >= 0f )
                {
                    _movementVector.y = Mathf.Max( 0f, _movementVector.y );
                }
                else
                {
                    _movementVector.y = Mathf.Min( 0f, _movementVector.y );
                }
                _movementVector.Normalize();
            }

            var hitList = new List<RaycastHit>( 5 );
            RaycastHit hit;
            Vector3 start;
            float distance = _movementGuardDistance * transform.localScale.x;
            if ( distance > 0 )
            {
                // Steps the lerp factor from the top height toward the bottom height in 0.2
                // increments.
                for ( float i = 0f; i <= 1f; i += 0.2f )
                {
                    start = transform.position + transform.up *
                        bbMath.Lerp( _movementGuardTop, -_movementGuardBottom, i ) *
                        transform.localScale.y + _movementVector * _movementGuardStartDistance;
                    if ( Physics.Raycast( start, _movementVector,
                        out hit, distance, _groundedMask ) )
                    {
                        if ( !hit.collider.isTrigger )
                        {
                            hitList.Add( hit );
                        }
                        if ( _debugMovementGuard )
                        {
                            Debug.DrawRay( start, _movementVector * hit.distance, Color.red, Time.fixedDeltaTime );
                        }
                    }
                    else if ( _debugMovementGuard )
                    {
                        Debug.DrawRay( start, _movementVector * distance, Color.cyan, Time.fixedDeltaTime );
                    }
                }
            }

            // Drops floor-like hits so they don't count as walls. Because the dot product uses
            // gravityScale rather than its sign, scale 1 drops normals with y above 0.7, while
            // scale 2 drops those above 0.35.
            hitList.RemoveAll( h => Vector3.Dot( h.normal, Vector3.up * gravityScale ) > .7f );

            // Nearest hit first, which is the one handed to onHitWall.
            hitList.Sort( ( first, second ) => first.distance.CompareTo( second.distance ) );

            if ( hitList.Count > 0 )
            {
                hit = hitList[ 0 ];

                // With onAffectMotion set, it alone decides how the move changes. Without it,
                // horizontal input and all velocity are zeroed, and onHitWall then receives a
                // speed of 0.
                if ( onAffectMotion != null )
                {
                    if ( onAffectMotion( hitList, distance, ref move ) && onHitWall != null )
                    {
                        onHitWall( body.velocity.magnitude, hit );
                    }
                }
                else
                {
                    move.x = 0f;
                    _rigidbody.velocity = Vector3.zero;
                    if ( onHitWall != null )
                        onHitWall( body.velocity.magnitude, hit );
                }
            }
            else if ( onFreeMove != null )
            {
                onFreeMove();
            }
        }
        else
        {
            // Keeps the last guard direction unless none has been set yet.
            if ( _movementVector.magnitude == 0f )
            {
                _movementVector = move;
            }
            if ( onFreeMove != null )
            {
                onFreeMove();
            }
        }

        // The curve receives only the magnitude; for example -0.5 on the default curve stays -0.5.
        move.x = _motionCurve.Evaluate( Mathf.Abs( move.x ) ) * Mathf.Sign( move.x );

        Vector3 velocity = body.velocity;
        Vector3 expectVelocity = Vector3.zero;
        Vector3 accel = Vector3.zero;
        Vector3 force = Vector3.zero;

        if ( !Grounded )
        {
            // Applied after the curve, so with 0.6 a full push of 1 gives 0.6 in the air.
            move *= _airControl;
        }

        // Stored before posting, since the Jump handlers read jumpVector.
        jumpVector = jump;
        if ( jumpVector != null )
        {
            hsm.Post( Signal.Jump );
        }

        bool doForce = false;

        // Example with _maxSpeed.x 10 and move.x 0.5, giving a target of 5. At velocity.x 7 (same
        // sign, already faster) accel is zeroed and damping bleeds the excess. At velocity.x 2,
        // accel is 3, a force is applied and x damping is suspended.
        if ( _maxSpeed.x > 0 && Mathf.Abs( move.x ) > 0.01f && Mathf.Abs( _maxSpeed.x ) > 0 )
        {
            expectVelocity.x = move.x * _maxSpeed.x;
            accel.x = expectVelocity.x - body.velocity.x;

            if ( ( expectVelocity.x < 0 && velocity.x < 0 && expectVelocity.x > velocity.x ) ||
                ( expectVelocity.x > 0 && velocity.x > 0 && expectVelocity.x < velocity.x ) )
            {
                accel.x = 0;
                _hasTakenInput.x = 1f;
            }
            else
            {
                doForce = true;
                _hasTakenInput.x = 0f;
            }

            // apply opposite force to what we are moving on to simulate friction
            if ( _applyForceToGround != 0 && grounds != null )
            {
                // Each distinct rigidbody is collected once, even when several ground colliders
                // share it.
                var bodies = new List<Rigidbody>( grounds.Count );
                for ( int i = 0; i < grounds.Count; i++ )
                {
                    var rigidbody = grounds[ i ].attachedRigidbody;
                    if ( rigidbody != null && !bodies.Contains( rigidbody ) )
                    {
                        bodies.Add( rigidbody );
                    }
                }
                var testPosition = groundedTestPosition;
                for ( int i = 0; i < bodies.Count; i++ )
                {
                    bodies[ i ].AddForceAtPosition( -force * _applyForceToGround, testPosition );
                }
            }

        }
        else if ( Mathf.Abs( move.x ) < 0.01f )
        {
            // No horizontal input re-enables x damping.
            _hasTakenInput.x = 1f;
        }
        // Same rules as the x axis, driven by move.y and _maxSpeed.y.
        if ( _maxSpeed.y > 0 && Mathf.Abs( move.y ) > 0.01f && Mathf.Abs( _maxSpeed.y ) > 0 )
        {
            expectVelocity.y = move.y * _maxSpeed.y;
            accel.y = expectVelocity.y - body.velocity.y;

            if ( ( expectVelocity.y < 0 && velocity.y < 0 && expectVelocity.y > velocity.y ) ||
                ( expectVelocity.y > 0 && velocity.y > 0 && expectVelocity.y < velocity.y ) )
            {
                accel.y = 0;
                _hasTakenInput.y = 1f;
            }
            else
            {
                doForce = true;
                _hasTakenInput.y = 0f;
            }
        }
        else if ( Mathf.Abs( move.y ) < 0.01f )
        {
            _hasTakenInput.y = 1f;
        }
        
        if ( doForce )
        {
            // Pushed objects add 75% of their mass. For example accel 3, time 0.1, mass 1 and 2 kg
            // pushed give 3 / 0.1 × (1 + 1.5) = 75.
            force = accel / _accelerationTime * ( body.mass + pushableMass * 0.75f );
            // A negative _maxForce (the default -1) leaves the force unlimited.
            body.AddForce( _maxForce < 0f ? force : Vector3.ClampMagnitude( force, _maxForce ) );
        }

        if ( _anim != null )
        {
            // speed and the Animator parameters use the final move, after the curve, the wall
            // block and air control.
            speed = Mathf.Abs( move.x );
            _anim.SetFloat( _horizontalMovementName, speed, 0.1f, Time.deltaTime );
            if ( !string.IsNullOrEmpty( _verticalMovementName ) )
                _anim.SetFloat( _verticalMovementName, move.y, 0.1f, Time.deltaTime );

        }
        if ( _debug )
        {
            Watch.Value( "horiz", Mathf.Abs( force.x * body.velocity.x * Time.fixedDeltaTime ) );
            Watch.Value( "move", move );
            Watch.Value( "jump", jump );
            Watch.Value( "body_vel", velocity );
            Watch.Value( "expc_vel", expectVelocity );
            Watch.Value( "accel", accel );
            Watch.Value( "force", force );
        }
        // Any strictly positive or negative value turns the character. Exactly 0 keeps the current
        // facing.
        directionX = move.x;
    }

    #endregion
    #region Local Collider functions

    /// <summary>
    /// Re-enabling resets the stored positions and rebuilds the self-collision ignores.
    /// </summary>
    void OnEnable()
    {
        lastPosition = transform.position;
        UpdateIgnoreCollisions();
        lastGroundedPosition = transform.position;
        lastAirbornePosition = transform.position;
    }

    /// <summary>
    /// Only registers the collider and never adds duplicates. It does not ignore collisions, and
    /// the next UpdateIgnoreCollisions clears the list and drops it.
    /// </summary>
    public void AddLocalCollider( Collider collider )
    {
        if ( CheckLocalColliders( collider ) )
            return;

        localColliders.Add( collider );
    }

    /// <summary>
    /// Removes every copy of the collider, and only if it is present.
    /// </summary>
    public void RemoveLocalCollider( Collider collider )
    {
        if ( CheckLocalColliders( collider ) )
        {
            localColliders.RemoveAll( ( Collider col ) => { return col == collider; } );
        }
    }

    /// <summary>
    /// Toggles all local colliders. Re-enabling rebuilds the ignore pairs, since
    /// UpdateIgnoreCollisions only pairs enabled, active colliders.
    /// </summary>
    public void EnableLocalColliders( bool enabled )
    {
        localColliders.ForEach( c => c.enabled = enabled );
        if ( enabled )
            UpdateIgnoreCollisions();
    }

    public bool CheckLocalColliders( Collider collider )
    {
        return localColliders.Contains( collider );
    }

    /// <summary>
    /// Ignores collisions between the given collider and each enabled, active local collider.
    /// Nothing happens if the given collider itself is disabled or inactive.
    /// </summary>
    public void IgnoreCollisions( Collider collider )
    {
        for ( int i = 0; i < localColliders.Count; i++ )
        {
            if ( !( localColliders[ i ].enabled && localColliders[ i ].gameObject.activeInHierarchy && collider.enabled && collider.gameObject.activeInHierarchy ) )
                continue;
            Physics.IgnoreCollision( localColliders[ i ], collider, true );
        }
    }

    /// <summary>
    /// Gathers every child collider, inactive ones included, then ignores each pair of enabled,
    /// active ones exactly once; 4 such colliders give 6 pairs. Each active collider is also passed
    /// to BlockBabyOstrichUncurl.Ignore, together with whether the character has a ScaleBuff.
    /// </summary>
    public void UpdateIgnoreCollisions()
    {
        JBCharacter character = null;
        bool scaled = false;
        if ( JBCharacter.GetCharacter( this, out character ) )
        {
            scaled = character.HasBuff<ScaleBuff>();
        }

        localColliders.Clear();
        localColliders.AddRange( GetComponentsInChildren<Collider>( true ) );
        for ( int i = 0; i < localColliders.Count; i++ )
        {
            if ( !localColliders[ i ].enabled || !localColliders[ i ].gameObject.activeInHierarchy )
                continue;

            for ( int j = i + 1; j < localColliders.Count; j++ )
            {
                if ( !localColliders[ j ].enabled || !localColliders[ j ].gameObject.activeInHierarchy )
                    continue;

                Physics.IgnoreCollision( localColliders[ i ], localColliders[ j ], true );
            }
            BlockBabyOstrichUncurl.Ignore( localColliders[ i ], scaled );
        }
    }

    #endregion

    #region Callbacks

    /// <summary>
    /// Builds the state tree: Alive holds AirBorne, Grounded and FreeFall, and Dead is a sibling of
    /// Alive. It disables the Rigidbody's own gravity because ApplyGravity adds a scaled force in
    /// the state steps.
    /// </summary>
    void Awake()
    {
        dampScale = 1;
        if ( _rigidbody != null )
            _rigidbody = GetComponent<Rigidbody>();
        body.useGravity = false;
        _colliders = GetComponents<Collider>();
        hsm = new Hsm( "Controller - " + this.name );
        IState root = hsm.Root;

        // Only FreeFall tests for ground and posts Ground. AirBorne reaches the ground by posting
        // Fall once it is descending, which moves it to FreeFall.
        IState alive = root.CreateState( "Alive" );
        IState airBorne = alive.CreateState( "AirBorne" );
        IState grounded = alive.CreateState( "Grounded",
            OnEnterGrounded, OnExitGrounded );
        IState freeFall = alive.CreateState( "FreeFall" );
        IState dead = root.CreateState( "Dead" );

        alive.CreateTransition( Signal.Ground, grounded );
        grounded.CreateTransition( Hsm.Signal.FixedUpdate,
            OnFixedUpdateGrounded );
        grounded.CreateTransition( Signal.Jump, OnJumpGrounded );
        // The guards pick the target: with gravity on, leaving the ground goes to FreeFall and
        // starts the jump grace; with gravity off it goes to AirBorne.
        grounded.CreateTransition( Signal.Fall, freeFall,
            OnFallFromGrounded,
            null,
            () => { return useGravity; } );
        grounded.CreateTransition( Signal.Fall, airBorne,
            null,
            null,
            () => { return !useGravity; } );
        grounded.CreateTransition( Signal.AirBorne, airBorne );

        airBorne.CreateTransition( Hsm.Signal.FixedUpdate,
            OnFixedUpdateAirBorne );
        airBorne.CreateTransition( Signal.Fall, freeFall );

        airBorne.CreateTransition( Signal.Jump,
            OnJumpFreeFall );

        freeFall.CreateTransition( Signal.Ground, grounded );
        freeFall.CreateTransition( Hsm.Signal.FixedUpdate,
             OnFixedUpdateFreeFall );

        freeFall.CreateTransition( Signal.Jump,
            OnJumpFreeFall );

        alive.CreateTransition( Signal.Dead, dead );
        dead.CreateTransition( Signal.Alive, alive );

        if ( _debug )
            hsm.SetVerbose();
        hsm.Start();

        // Needs _graphic assigned. The verlet is detached because DoAlignToSurface places it in
        // world coordinates every step.
        AlignObject();
        if ( alignmentVerlet != null )
            alignmentVerlet.transform.parent = null;
    }

    /// <summary>
    /// Landing restores the full jump count.
    /// </summary>
    private void OnEnterGrounded()
    {
        _jumpCount = this._jumpCountMax;
    }

    private void OnExitGrounded()
    {

    }

    /// <summary>
    /// Ground is tested only while gravity is on. A failed test posts Fall and skips this step's
    /// alignment, damping and gravity; with gravity off, grounds keeps its last value.
    /// </summary>
    private void OnFixedUpdateGrounded()
    {
        lastGroundedPosition = transform.position;
        if ( useGravity )
        {
            if ( !TestGrounded() )
            {
                hsm.Post( Signal.Fall );
                return;
            }
        }

        // Only the first ground collider's friction mode is used. For example, with
        // dynamicFriction 0.4 and damping 0.15, Average gives 0.275, Multiply 0.06, Minimum 0.15
        // and Maximum 0.4.
        float damping = Mathf.Abs( _movementInput.x ) > 0 ? _groundedDamping : _groundedDampingStatic;
        if ( grounds != null && grounds.Count > 0 )
        {
            var material = grounds[ 0 ].sharedMaterial;
            if ( material != null )
            {
                switch ( material.frictionCombine )
                {
                    case PhysicMaterialCombine.Average:
                        damping = ( material.dynamicFriction + damping ) * 0.5f;
                        break;

                    case PhysicMaterialCombine.Minimum:
                        damping = Mathf.Min( material.dynamicFriction, damping );
                        break;

                    case PhysicMaterialCombine.Multiply:
                        damping *= material.dynamicFriction;
                        break;

                    case PhysicMaterialCombine.Maximum:
                        damping = Mathf.Max( material.dynamicFriction, damping );
                        break;
                }
            }
        }

        // Alignment runs first so damping and gravity act on the corrected position and velocity.
        DoAlignToSurface();
        ApplyDamping( damping );
        ApplyGravity();
    }

    /// <summary>
    /// Handled by Grounded, which moves to AirBorne.
    /// </summary>
    public void MakeAirborne()
    {
        hsm.Post( Signal.AirBorne );
    }

    public void SetDead( bool dead )
    {
        hsm.Post( dead ? Signal.Dead : Signal.Alive );
    }

    /// <summary>
    /// Yaw = directionY × directionX × -90 + 180: facing +X upright gives 90, -X gives 270 and a
    /// reset X gives 180. This matches AlignObject's directionX × 90 yaw.
    /// </summary>
    public Quaternion FlatRotation
    {
        get
        {
            return Quaternion.Euler( 0, directionY * directionX * -90f + 180f, 0f );
        }
    }

    /// <summary>
    /// Used in the air states to turn the body back toward flat yaw at _alignmentSpeed.
    /// </summary>
    private void AlignToSurfaceRotation()
    {
        if ( AlignToSurface )
        {
            _rigidbody.rotation = Quaternion.RotateTowards( _rigidbody.rotation, FlatRotation, Time.fixedDeltaTime * _alignmentSpeed );
        }
    }

    /// <summary>
    /// Orders by ascending distance, because RaycastAll returns hits unordered.
    /// </summary>
    int CompareRaycastHits( RaycastHit a, RaycastHit b )
    {
        return a.distance.CompareTo( b.distance );
    }

    /// <summary>
    /// Casts front and back rays along gravity and picks the lower hit as the pivot. It tilts the
    /// transform temporarily, then smooths the result through the verlet structure. The transform
    /// is restored and the result is applied through the Rigidbody, and _surfaceNormal is set for
    /// ApplyInput.
    /// </summary>
    private void DoAlignToSurface()
    {
        if ( AlignToSurface )
        {
            List<RaycastHit> list = null;

            // Down relative to the gravity sign.
            var testDirection = -transform.up * Mathf.Sign(gravityScale);
            testDirection.Normalize();

            RaycastHit? frontHit = null;
            Vector3 frontPosition = transform.position + transform.forward * _alignmentPoint1 + transform.up * _alignmentStartHeight;
            list = new List<RaycastHit>(Physics.RaycastAll(frontPosition, testDirection, _surfaceTestDistance, _groundedMask));
            // Ignored colliders are dropped before RayHit. Triggers are dropped only after it, so
            // triggers still receive OnRayEnter but never count as surface.
            list.RemoveAll(hit => ignoreGroundColliders.Contains(hit.collider));
            list.ForEach(hit => RayHit(hit.collider));
            list.RemoveAll((hit) => hit.collider.isTrigger);
            if (list.Count > 1)
                list.Sort(CompareRaycastHits);

            if (list.Count > 0)
            {
                frontHit = list[0];

                if(_debugSurfaceAlignment)
                    Debug.DrawRay(frontHit.Value.point, frontHit.Value.normal, Color.red, 1f, false);

                // Drives the enter, stay and exit notifications for the front ground.
                ground1 = frontHit.Value.collider;
            }
            else
            {
                ground1 = null;
            }

            RaycastHit? backHit = null;
            Vector3 backPosition = transform.position + transform.forward * _alignmentPoint2 + transform.up * _alignmentStartHeight;
            list = new List<RaycastHit>(Physics.RaycastAll(backPosition, testDirection, _surfaceTestDistance, _groundedMask));
            list.RemoveAll(hit => ignoreGroundColliders.Contains(hit.collider));
            list.ForEach(hit => RayHit(hit.collider));
            list.RemoveAll((hit) => hit.collider.isTrigger);
            if (list.Count > 1)
                list.Sort(CompareRaycastHits);

            if (list.Count > 0)
            {
                backHit = list[0];
                if (_debugSurfaceAlignment)
                    Debug.DrawRay(backHit.Value.point, backHit.Value.normal, Color.red, 1f, false);

                ground2 = backHit.Value.collider;
            }
            else
            {
                ground2 = null;
            }

            if(frontHit != null && backHit != null)
                Debug.DrawLine(frontHit.Value.point, backHit.Value.point, Color.green, 1f, false);

            Vector3 FrontMove = Vector3.zero;
            Vector3 BackMove = Vector3.zero;

            bool FrontCheck = frontHit != null ? frontHit.Value.distance < _surfaceTestDistance : false;
            bool BackCheck = backHit != null ? backHit.Value.distance < _surfaceTestDistance : false;

            Vector3 FrontMoveDistance = Vector3.zero;
            Vector3 BackMoveDistance = Vector3.zero;

            float frontGround = 0f;
            float backGround = 0f;

            bool onSlope = false;
            bool onSlopeStep = false;
            if (FrontCheck || BackCheck)
            {
                if (FrontCheck)
                {
                    // The target point hovers _surfaceAlignmentDistance above the hit. For
                    // example, a hit at y 0 with distance 1 gives y 1, and an origin at y 1.3
                    // gives a move of -0.3.
                    FrontMove = frontHit.Value.point - (testDirection * _surfaceAlignmentDistance);
                    FrontMoveDistance = FrontMove - frontPosition;

                    frontGround = frontHit.Value.point.y;
                }

                if (BackCheck)
                {
                    BackMove = backHit.Value.point - (testDirection * _surfaceAlignmentDistance);
                    BackMoveDistance = BackMove - backPosition;
                    backGround = backHit.Value.point.y;
                }

                // The pose is saved so the temporary transform edits below can be undone before
                // the Rigidbody is moved.
                Vector3 basis = transform.position;
                Quaternion rotationBasis = transform.rotation;
                Vector3 velocityBasis = _rigidbody.velocity;

                Vector3 targetPosition = transform.position;
                Quaternion rotation = transform.rotation;

                RaycastHit? minHit = null;
                RaycastHit? maxHit = null;

                // The front hit becomes the pivot when it is the only hit or is not higher than
                // the back hit; ties go to the front.
                if ((FrontCheck && BackCheck && frontGround <= backGround) || (FrontCheck && !BackCheck))
                {
                    minHit = frontHit.Value;
                    if (backHit != null)
                        maxHit = backHit.Value;

                    // Velocity into the surface loses its normal part, and what is left is scaled
                    // by clamp01(cos − 0.1) / 0.9 between the old and new directions. A cos of 1
                    // keeps everything, 0.5 keeps about 0.44, and 0.1 or less stops the body.
                    if (Vector3.Dot(minHit.Value.normal, _rigidbody.velocity.normalized) < 0)
                    {
                        Vector3 frontSurfaceVelocity = Vector3.Exclude(minHit.Value.normal, _rigidbody.velocity);
                        Vector3 newInertia = frontSurfaceVelocity * Mathf.Clamp01(Vector3.Dot(velocityBasis.normalized, frontSurfaceVelocity.normalized) - .1f) / 0.9f;
                        _rigidbody.velocity = newInertia;
                    }


                    // With both hits, the rotation moves at most fixedDeltaTime × _alignmentSpeed
                    // degrees toward the line between the two target points. The delta is applied
                    // about the pivot hit point so that contact stays in place.
                    if (BackCheck && !onSlope && !onSlopeStep)
                    {
                        Vector3 direction = BackMove - FrontMove;
                        direction.Normalize();
                        transform.position += FrontMoveDistance;
                        rotation = Quaternion.RotateTowards(rotationBasis, Quaternion.LookRotation(direction), Time.fixedDeltaTime * _alignmentSpeed);
                        float angle; Vector3 axis;
                        (rotation * Quaternion.Inverse(rotationBasis)).ToAngleAxis(out angle, out axis);
                        // The pivot turn is skipped when ToAngleAxis returns a non-finite axis or
                        // a NaN angle.
                        if (!float.IsNaN(axis.x) && !float.IsInfinity(axis.x) && !float.IsNaN(angle))
                        {
                            this.transform.RotateAround(minHit.Value.point, axis, angle);
                        }
                        rotation = this.transform.rotation;
                        targetPosition = this.transform.position;
                    }
                    else
                    {
                        // This front-only branch moves the Rigidbody directly and snaps its yaw,
                        // leaving targetPosition and rotation at their starting values.
                        _rigidbody.position += FrontMoveDistance;
                        _rigidbody.rotation = Quaternion.Euler(0f, 90f * directionX, 0f);
                    }
                }
                else if ((FrontCheck && BackCheck && backGround < frontGround) || (!FrontCheck && BackCheck))
                {
                    // Mirrors the front branch with the back hit as pivot. Its fallback only sets
                    // targets instead of moving the body.
                    minHit = backHit.Value;
                    if (frontHit != null)
                        maxHit = frontHit.Value;


                    if (Vector3.Dot(minHit.Value.normal, _rigidbody.velocity.normalized) < 0)
                    {
                        Vector3 backSurfaceVelocity = Vector3.Exclude(minHit.Value.normal, _rigidbody.velocity);
                        Vector3 newInertia = backSurfaceVelocity * Mathf.Clamp01(Vector3.Dot(velocityBasis.normalized, backSurfaceVelocity.normalized) - .1f) / 0.9f;
                        _rigidbody.velocity = newInertia;
                    }


                    if (FrontCheck && !onSlope && !onSlopeStep)
                    {
                        Vector3 direction = BackMove - FrontMove;
                        direction.Normalize();
                        transform.position += BackMoveDistance;
                        rotation = Quaternion.RotateTowards(rotationBasis, Quaternion.LookRotation(direction), Time.fixedDeltaTime * _alignmentSpeed);
                        float angle; Vector3 axis;
                        (rotation * Quaternion.Inverse(rotationBasis)).ToAngleAxis(out angle, out axis);
                        if (!float.IsNaN(axis.x) && !float.IsInfinity(axis.x) && !float.IsNaN(angle))
                        {
                            this.transform.RotateAround(minHit.Value.point, axis, angle);
                        }
                        rotation = this.transform.rotation;
                        targetPosition = this.transform.position;
                    }
                    else
                    {
                        targetPosition = _rigidbody.position + BackMoveDistance;
                        rotation = Quaternion.Euler(0f, 90f * directionX, 0f);
                    }
                }

                // The structure starts from the target position and the tilted rotation, or from
                // FlatRotation once the tilt reaches _maxSurfaceAngle.
                alignmentVerlet.transform.position = targetPosition;
                alignmentVerlet.transform.rotation = transform.rotation;
                if (Mathf.Abs(Quaternion.Angle(FlatRotation, transform.rotation)) < _maxSurfaceAngle)
                    alignmentVerlet.transform.rotation = transform.rotation;
                else
                    alignmentVerlet.transform.rotation = FlatRotation;

                // After integration, point 2 gives the position and the line from point 4 to point
                // 3 gives the facing, with world up.
                alignmentVerlet.Integrate(Time.fixedDeltaTime);
                targetPosition = alignmentVerlet.points[2].pos;
                rotation = Quaternion.LookRotation(alignmentVerlet.points[3].pos - alignmentVerlet.points[4].pos, Vector3.up);

                // Undoes the temporary transform edits so that only the Rigidbody writes below
                // take effect.
                transform.position = basis;
                transform.rotation = rotationBasis;

                if (minHit == null && maxHit == null)
                {
                    _surfaceNormal = Vector3.up;
                }
                else if (minHit == null && maxHit != null)
                {
                    _surfaceNormal = maxHit.Value.normal;
                }
                else if (minHit != null && maxHit == null)
                {
                    _surfaceNormal = minHit.Value.normal;
                }
                else
                {
                    // Both hits average their normals. For example, (0,1,0) and (0.6,0.8,0) give
                    // about (0.316,0.949,0).
                    _surfaceNormal = (maxHit.Value.normal + minHit.Value.normal).normalized;
                }

                Vector3 OffsetMove = targetPosition - basis;
                // Offsets over 0.1 snap the body to the target. Smaller ones keep only the part
                // along the surface normal, minus x, so the body follows the surface height
                // without along-surface drift; for example (0.05,0.02,0) on flat ground becomes
                // (0,0.02,0).
                if (OffsetMove.magnitude > 0.1f)
                {
                    _rigidbody.position = targetPosition;
                    _rigidbody.rotation = rotation;
                }
                else
                {
                    OffsetMove = Vector3.Project(OffsetMove, _surfaceNormal);
                    OffsetMove.x = 0;
                    _rigidbody.position += OffsetMove;
                    _rigidbody.rotation = rotation;
                }
            }
            else
            {
                // With no surface in range, yaw eases back to flat and the normal follows the
                // body's up.
                _rigidbody.rotation = Quaternion.RotateTowards(_rigidbody.rotation, Quaternion.Euler(0f, 90f * directionX, 0f), Time.fixedDeltaTime * _alignmentSpeed);
                _surfaceNormal = transform.up;
            }
        }
        else
        {
            // When alignment is off, a single ray only supplies the nearest non-ignored hit's
            // normal, or up if nothing is hit.
            var hitList = new List<RaycastHit>( Physics.RaycastAll( transform.position +
                transform.forward * _movementGuardTestDistance,
                -Vector3.up * Mathf.Sign( gravityScale ), _surfaceAlignmentDistance, _groundedMask ) );
            hitList.RemoveAll( hit => ignoreGroundColliders.Contains( hit.collider ) );
            hitList.Sort( ( a, b ) => a.distance.CompareTo( b.distance ) );
            if ( hitList.Count > 0 )
            {
                _surfaceNormal = hitList[ 0 ].normal;
            }
            else
            {
                _surfaceNormal = Vector3.up;
            }
        }
    }

    /// <summary>
    /// Gravity is applied first. With gravity on, a falling velocity posts Fall and skips this
    /// step's damping.
    /// </summary>
    private void OnFixedUpdateAirBorne()
    {
        lastAirbornePosition = transform.position;
        ApplyGravity();

        if ( _debug )
        {
            Watch.Value( "velocity", body.velocity.y );
        }

        if ( useGravity )
        {
            // The check uses world y velocity.
            if ( body.velocity.y < 0 )
            {
                hsm.Post( Signal.Fall );
                return;
            }
        }

        ApplyDamping( _airDamping );

        if ( _anim != null )
        {
            // The jump parameter is velocity.y × gravityScale × fixedDeltaTime; for example 5 × 1
            // × 0.02 = 0.1.
            if ( !string.IsNullOrEmpty( _jumpMovementName ) )
                _anim.SetFloat( _jumpMovementName, body.velocity.y * _gravityScale * Time.fixedDeltaTime );
        }

        AlignToSurfaceRotation();
        _surfaceNormal = Vector3.up;
    }

    /// <summary>
    /// Tests for ground every step. Landing posts Ground, whose entry refills the jump count.
    /// </summary>
    private void OnFixedUpdateFreeFall()
    {
        ApplyGravity();
        if ( TestGrounded() )
        {
            hsm.Post( Signal.Ground );
            return;
        }

        ApplyDamping( _airDamping );

        if ( _anim != null )
        {
            if ( !string.IsNullOrEmpty( _jumpMovementName ) )
                _anim.SetFloat( _jumpMovementName, body.velocity.y * _gravityScale * Time.fixedDeltaTime );
        }

        AlignToSurfaceRotation();
        _surfaceNormal = Vector3.up;
    }

    /// <summary>
    /// Delayed spending of a jump, which gives a grace window. With _jumpCountMax 1, a jump within
    /// _jumpGrace after leaving an edge still succeeds and uses the count, so the delayed check
    /// finds 0 and removes nothing. Otherwise the count drops to 0 and air jumps are refused.
    /// </summary>
    private void OnFallFromGrounded()
    {
        BBJuice.NextThink( _jumpGrace, () =>
        {
            if ( _jumpCount > 0 || inWater )
                _jumpCount--;
        } );
    }

    /// <summary>
    /// Posts AirBorne and clears Grounded even if Jump rejects the vector, so the character still
    /// leaves the ground state.
    /// </summary>
    private void OnJumpGrounded()
    {
        hsm.Post( Signal.AirBorne );
        Jump( jumpVector );
        Grounded = false;
    }

    /// <summary>
    /// Shared by AirBorne and FreeFall. In water the count is bypassed, so jumps continue even as
    /// _jumpCount goes below zero.
    /// </summary>
    private void OnJumpFreeFall()
    {
        if ( _jumpCount > 0 || inWater )
        {
            Jump( jumpVector );
        }
    }
    #endregion
    #region Extended Physics Functions

    /// <summary>
    /// Added every fixed step as a force: gravity × scale × mass, so the acceleration equals
    /// gravity times gravityScale.
    /// </summary>
    void ApplyGravity()
    {
        if ( _useGravity )
            body.AddForce( Physics.gravity * _gravityScale * body.mass );
    }

    /// <summary>
    /// Removes a fraction of velocity on the axes the mask allows. For example, damping 0.15 at
    /// 0.02 s removes 0.3% per step. Kinematic bodies are left alone.
    /// </summary>
    void ApplyDamping( float damping )
    {
        if ( !body.isKinematic )
            body.velocity -= Vector3.Scale( _hasTakenInput, body.velocity ) * Mathf.Clamp01( damping * Time.fixedDeltaTime * dampScale );
    }

    /// <summary>
    /// v = sqrt(2·g·h·|scale|) carrying the sign of gravityScale. A height of 4 under -9.81 gives
    /// about 8.86; a negative height yields NaN.
    /// </summary>
    public float CalculateJumpSpeed( float height )
    {
        float sign = Mathf.Sign( _gravityScale );
        return Mathf.Sqrt( height * -2f * Physics.gravity.y * Mathf.Abs( _gravityScale ) ) * sign;
    }

    /// <summary>
    /// Spreads the jump speed over one step as a force. Inside FixedUpdate, Time.deltaTime equals
    /// the fixed step, so 8.86 at 0.02 s with mass 1 gives about 443.
    /// </summary>
    public Vector3 CalculateJumpForce( float height )
    {
        Vector3 force = Vector3.zero;

        force.y = CalculateJumpSpeed( height ) / Time.deltaTime * body.mass;

        if ( _debug )
        {
            Watch.Value( "Jump Velocity", force );
        }

        return force;
    }

    /// <summary>
    /// Same as above, but only makes up the difference from the given current speed.
    /// </summary>
    Vector3 CalculateJumpForce( float height, float currentSpeed )
    {
        Vector3 force = Vector3.zero;

        force.y = ( CalculateJumpSpeed( height ) - currentSpeed ) / Time.deltaTime * body.mass;

        if ( _debug )
        {
            Watch.Value( "Jump Velocity", force );
        }

        return force;
    }
    #endregion
    #region Event Functions

    /// <summary>
    /// Replaces the body's velocity with the jump velocity and spends one jump. It pushes an equal
    /// and opposite force into the ground bodies.
    /// </summary>
    void Jump( Vector3? jump )
    {
        if ( jump != null )
        {
            if ( onJump != null )
                onJump();

            // onJump has already fired by this point. A jump whose y sign opposes the gravity sign
            // is then rejected, and Mathf.Sign(0) is 1, so a zero y counts as positive.
            if ( Mathf.Sign( jump.Value.y ) != Mathf.Sign( gravityScale ) )
            {
                return;
            }
            Grounded = false;
            _jumpCount--;

            Vector3 velocity = body.velocity;
            // The fixed-velocity mode multiplies _jumpVelocity by the components of
            // jump.Value.Sign(). The other mode removes velocity weighted by jump.Value.Abs(),
            // then adds _jumpDistance and the height-derived speed.
            var sign = jump.Value.Sign();
            if ( _useJumpVelocity )
            {
                velocity = _jumpVelocity;
                velocity.x *= sign.x;
                velocity.y *= sign.y;
            }
            else
            {
                velocity -= Vector3.Scale( velocity, jump.Value.Abs() );
                velocity.x += _jumpDistance * sign.x;
                velocity.y += CalculateJumpSpeed( _jumpHeight ) * sign.y;
            }

            hsm.Post( Signal.AirBorne );

            if ( _debug )
            {
                Watch.Value( "Jump Velocity", velocity );
                MessageTicker.Write( "Jump", Color.blue );
            }

            // apply force to what we are currently on
            if ( _applyForceToGround != 0 && grounds != null )
            {
                // grounds still holds the launch surface here, because assigning Grounded does not
                // clear it; only SetGrounded does.
                var bodies = new List<Rigidbody>( grounds.Count );
                for ( int i = 0; i < grounds.Count; i++ )
                {
                    var rigidbody = grounds[ i ].attachedRigidbody;
                    if ( rigidbody != null && !bodies.Contains( rigidbody ) )
                    {
                        bodies.Add( rigidbody );
                    }
                }
                var testPosition = groundedTestPosition;
                for ( int i = 0; i < bodies.Count; i++ )
                {
                    bodies[ i ].AddForceAtPosition( -velocity * body.mass * _applyForceToGround, testPosition );
                }
            }

            // The velocity is replaced outright, not added to.
            body.velocity = velocity;

            if ( onJumped != null )
                onJumped();

            // Cleared so that a later Jump signal cannot replay the same request.
            jumpVector = null;
        }
    }
    /// <summary>
    /// Steps the state machine first. If the PlayerControl singleton is disabled, zero input is
    /// then fed so that forces and Animator parameters settle.
    /// </summary>
    void FixedUpdate()
    {
        hsm.Post( Hsm.Signal.FixedUpdate );
        if ( !Singleton<PlayerControl>.Instance.enabled )
        {
            ApplyInput( Vector3.zero, null );
        }
        lastPosition = transform.position;
    }
    /// <summary>
    /// Drops destroyed bodies, then sums the remaining masses for ApplyInput's force.
    /// </summary>
    void UpdatePushableMass()
    {
        pushable.RemoveAll( p => p == null );
        pushableMass = 0f;
        pushable.ForEach( p => pushableMass += p.mass );
    }

    List<Rigidbody> pushable = new List<Rigidbody>();

    float pushableMass;

    /// <summary>
    /// Bodies are tracked per rigidbody, not per contact. Only non-kinematic ones are added, once
    /// each, so the first exit from any of a body's colliders removes it.
    /// </summary>
    void OnCollisionEnter( Collision collision )
    {
        if ( collision.collider != null && collision.collider.attachedRigidbody != null &&
            !collision.collider.attachedRigidbody.isKinematic &&
            !pushable.Contains( collision.collider.attachedRigidbody ) )
        {
            pushable.Add( collision.collider.attachedRigidbody );
            UpdatePushableMass();
        }
    }

    void OnCollisionExit( Collision collision )
    {
        if ( collision.collider != null && collision.collider.attachedRigidbody != null &&
            !collision.collider.attachedRigidbody.isKinematic &&
            pushable.Contains( collision.collider.attachedRigidbody ) )
        {
            var exitingBody = collision.collider.attachedRigidbody;
            pushable.RemoveAll( p => p == exitingBody );
            UpdatePushableMass();
        }
    }

    #endregion

    /// <summary>
    /// Snaps the root to its facing while keeping the graphic's world rotation, then tweens the
    /// graphic's local rotation over 0.15 s.
    /// </summary>
    public void AlignObject()
    {
        var rotation = _graphic.transform.rotation;
        // Pitch is -180 when directionY is -1 and 0 otherwise. Yaw is directionX × 90.
        transform.eulerAngles = new Vector3( Mathf.Clamp( _directionY, -1, 0 ) * 180f, directionX * 90f, 0f );
        // Restores the graphic's saved world rotation so it doesn't jump when the root snaps; the
        // tween below then turns it smoothly.
        _graphic.transform.rotation = rotation;
        if ( AlignToSurface && directionY >= 0 )
        {
            // While aligned, the graphic settles at zero local rotation. Otherwise its x angle is
            // (directionY × 0.5 − 0.5) × 180, which gives -180 when inverted and 0 when upright.
            BBJuice.RotateTo( _graphic, Vector3.zero, 0.15f,
                BBJuice.Options.TweenQuadInOut().Single( "turn" ).UseLocalSpace() );
        }
        else
        {
            BBJuice.RotateTo( _graphic, new Vector3( ( directionY * 0.5f - 0.5f ) * 180f, directionY * directionX * 180f * 0f, 0f ), 0.15f,
                BBJuice.Options.TweenQuadInOut().Single( "turn" ).UseLocalSpace() );
        }
    }
}
