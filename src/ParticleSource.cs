/*
 * Emits particles into a Unity ParticleSystem from a chosen shape, with this component deciding
 * when and where each particle appears. While enabled, each UpdateSystem call advances a cycle
 * clock over duration, fires bursts whose times fall inside the step, turns a per-second rate into
 * whole particles and adds particles along the emitter's path. Each particle gets a local position
 * and velocity from the applyShape delegate, which the shape setter picks, and is then placed
 * through _matrix, built from direction and offset. Rate emission and Emit seed UnityEngine.Random
 * from the component's own _seed and restore the global state afterwards. OnEnable rebuilds the
 * delegate and the matrix from serialized fields.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[AddComponentMenu("Effects/Particle Source")]
public class ParticleSource : MonoBehaviour {

    public delegate void ShapeFunction ( out Vector3 position, out Vector3 velocity );
    public static readonly float nintyMax = 90f - Mathf.Epsilon;

    #region Naming
    /// <summary>
    /// Prototype name used to spawn the particle system when none is assigned.
    /// </summary>
    public string systemPrototype;
    
    public ParticleSystem system;

    [SerializeField]
    private ParticleSourceShape _shape;
    /// <summary>
    /// The source shape from which the particles are emitted.
    /// </summary>
    public ParticleSourceShape shape {
        get { return _shape; }
        set {
            _shape = value;
            // The delegate is not serialized, so Validate assigns shape again on enable to rebuild
            // it; a value outside the five listed cases leaves applyShape unchanged.
            switch(_shape) {
                case ParticleSourceShape.Sphere : applyShape = ShapeSphere; break;
                case ParticleSourceShape.Hemisphere : applyShape = ShapeHemisphere; break;
                case ParticleSourceShape.Cone : applyShape = ShapeCone; break;
                case ParticleSourceShape.Box : applyShape = ShapeBox; break;
                case ParticleSourceShape.Point : applyShape = ShapePoint; break;
            }
        }
    }

[SerializeField] private bool _emissionEnabled = true;

    /// <summary>
    /// En/Disables particle emission.
    /// </summary>
    public bool emissionEnabled {
        get { return _emissionEnabled; }
        set { 
            _emissionEnabled = value;
            // Re-enabling restarts the cycle clock at zero, as Start does.
            if( _emissionEnabled ) 
                _simulationTime = _lastTime = 0; 
        }
    }

    public int seed = 12345;
    public bool randomizeSeed = false;
    public bool prewarmOnStart = false;
    public float duration = 5f;
    public bool looping = true;
    public ParticleSourceFloatControl emission = 30f;
    /// <summary>
    /// Particles per unit of distance the emitter moves in one update, spread along its path; zero
    /// turns this off.
    /// </summary>
    public float emissionByDistance = 0f;
    public bool emissionByVolume = false;
    public List<ParticleSourceBurst> bursts = new List<ParticleSourceBurst>() ;
    public bool debugEmission = false;
    public bool useUnscaledTime = false;

    [SerializeField]
    private int _direction = 0;
    /// <summary>
    /// The particle emission direction - horizontal (0), vertical (1) or perpendicular (2).
    /// </summary>
    public int direction {
        get { return _direction; }
        set { 
            _direction = value;
            AssignMatrix();
        }
    }

    /// <summary>
    /// The generated particle emission matrix (internal)
    /// </summary>
    public Matrix4x4 matrix {
        get { return _matrix; }
    }
    
    /// <summary>
    /// The particle source's current volume estimate.
    /// </summary>
    public float Volume {
        get {
            Vector3 scale = transform.lossyScale;
            // Scale enters as one factor, the largest lossy axis, not per axis.
            switch(_shape) {
                case ParticleSourceShape.Sphere:
                    return 4.71238898f * radius * radius * Mathf.Max( scale.x, scale.y, scale.z );
                case ParticleSourceShape.Hemisphere:
                    return 2.35619449f * radius * radius * Mathf.Max( scale.x, scale.y, scale.z );
                case ParticleSourceShape.Cone:
                    // cone frustum volume 
                    float baseDiameter = radius * 2f;
                    float endDiameter = EndRadius * 2f;
                    // Example: radius 1, angle 0 and depth 5 make both diameters 2, so
                    // pi*5/12*(4+4+4) = 5*pi, the volume of a cylinder of radius 1 and depth 5.
                    return ( ( Mathf.PI * depth ) / 12 * ( baseDiameter*baseDiameter + baseDiameter*endDiameter + endDiameter*endDiameter ) ) * Mathf.Max( scale.x, scale.y, scale.z );
                case ParticleSourceShape.Box:
                    return size.x * size.y * size.z * Mathf.Max( scale.x, scale.y, scale.z );
                case ParticleSourceShape.Point:
                    // A point counts as volume 1, so by-volume counts stay unscaled.
                    return 1;
                default: return 0f;
            }
        }
    }

    /// <summary>
    /// Shapes emit along local +Z. Direction 0 turns +Z toward +X, 1 turns it toward +Y and 2 keeps
    /// it. The offset translation is multiplied in after the rotation, so the offset itself is not
    /// rotated.
    /// </summary>
    private void AssignMatrix() {
        switch(direction) {
            case 0: _matrix = Matrix4x4.TRS( Vector3.zero, Quaternion.Euler( 0f, 90f, 0f ), Vector3.one ); break;
            case 1: _matrix = Matrix4x4.TRS( Vector3.zero, Quaternion.Euler( -90f, 0f, 0f ), Vector3.one ); break;
            case 2: _matrix = Matrix4x4.identity; break;
        }
        _matrix = Matrix4x4.TRS( offset, Quaternion.identity, Vector3.one ) * _matrix;
    }

    public ParticleSourceColorControl startColor = Color.white;
    public Vector3 size = Vector3.one;
    public float radius = 1f;
    public float angle = 25f;
    public float depth = 5f;

    /// <summary>
    /// The movement offset.
    /// </summary>
    public Vector3 offset {
        get { return _offset; }
        set {
            _offset = value;
            AssignMatrix();
        }
    }
    /// <summary>
    /// The movement offset.
    /// </summary>
    public Vector3 _offset = Vector3.zero;

    public ParticleSourceEmitType emitFrom = ParticleSourceEmitType.Base;
    public bool emitFromShell = false;

    [Range(-1f, 1f)]
    public float velocityFromSurface = 1f;

    public Vector3 localDirection;
    public Vector3 worldDirection;

    [Range(0f, 1f)]
    public float randomDirection = 0f;
    public float inheritVelocity = 0f;

    public ParticleSourceFloatControl startLifetime = 5f;
    public ParticleSourceFloatControl startSpeed = 5f;
    public ParticleSourceFloatControl startSize = 1f;
    /// <summary>
    /// Chooses how source scale multiplies particle size in Spawn: negative ignores scale, 0 to 2
    /// take one localScale axis, 3 and 4 average the local or lossy axes, and 5 and 6 take the
    /// largest lossy axis.
    /// </summary>
    public int inheritSourceScale = -1;
    public ParticleSourceFloatControl startRotation = 0f;
    
    /// <summary>
    /// Running random state for this source, read back from UnityEngine.Random after each seeded
    /// batch so the next batch continues the same sequence.
    /// </summary>
    int _seed;
    float _accumulator = 0;
    float _simulationTime = 0;
    float _normalizedTime;
    float _lastTime = 0;
    Vector3 _lastPosition;
    /// <summary>
    /// _deltaPosition is the previous position minus the current one, and _velocity is that divided
    /// by the frame time, so both point against the emitter's motion.
    /// </summary>
    Vector3 _velocity;
    Matrix4x4 _matrix;
    Vector3 _deltaPosition;
    Transform _systemTransform;
	#endregion

    void Start() {
        // The int product of instance ID and millisecond wraps on overflow, and it is zero
        // whenever the millisecond is zero.
        if(randomizeSeed) seed = GetInstanceID() * System.DateTime.Now.Millisecond;

        _seed = seed;

        if(emissionEnabled) _simulationTime = 0;
        if(prewarmOnStart) Prewarm();
    }

    void Awake() {
        if( system==null && !string.IsNullOrEmpty( systemPrototype ) ) {
            system = ObjectFactory.Prefetch( systemPrototype ).Identity().Spawn().GetComponent<ParticleSystem>();
        }
    }

    protected virtual void OnEnable() {
        // Setting _lastPosition to the current position first makes the next delta zero, so a
        // freshly enabled source inherits no velocity.
        _lastPosition = localPosition;
        GetLastPosition( 1f );
        Validate();
    }

    void Update() {
        UpdateSystem( Time.deltaTime );
        // Outside play mode the system is stepped by hand so that the emission can be previewed.
        if( !Application.isPlaying && system!=null )
            system.Simulate( 0.01f, true );
    }

    /// <summary>
    /// Simulates the particles as if they were emitted ahead of time (result of 'duration'*100% process).
    /// </summary>
    public void Prewarm() {
        // The current particles are saved and the system is emptied, so the prewarm run starts
        // from nothing and the saved particles are appended after it.
        var oldParticles = new ParticleSystem.Particle[ system.particleCount ];
        system.GetParticles( oldParticles );
        system.SetParticles( oldParticles, 0 );

        // Steps by fixedDeltaTime until the longest start lifetime has passed; for example,
        // lifetime 5 at 0.02 gives 250 steps, each running UpdateSystem and the system.
        for(float i=0; i<startLifetime.MaxValue; i+=Time.fixedDeltaTime) 
            Simulate( Time.fixedDeltaTime, true ); 

        ParticleSystem.Particle[] newParticles = new ParticleSystem.Particle[ system.particleCount ];
        system.GetParticles(newParticles);

        newParticles = newParticles.Concat( oldParticles );

        system.SetParticles( newParticles, newParticles.Length );
    }

    public void UpdateSystem(float deltaTime) {
        GetLastPosition( deltaTime );   // recording the position of the emitter does not depend on the actual progess (e.g. Paused etc)

        if(!emissionEnabled || system==null) return;

        _simulationTime += deltaTime;
        if( looping ) {
            if(_simulationTime > duration) {
                // Wrap example: duration 5, _lastTime 4.9 and a step to 5.1 give restDeltaTime
                // 0.2, _simulationTime 0.1 and _lastTime -0.1, so a burst at time 0 still falls
                // inside the window.
                float restDeltaTime = _simulationTime - _lastTime;
                _simulationTime = _simulationTime % duration;
                _lastTime = _simulationTime - restDeltaTime;
            }
        }
        else {
            // A non-looping source jumps to the end in one update, firing every burst from
            // _lastTime up to duration at once, and is disabled at the end of that same update.
            _simulationTime = duration;
        }

        _normalizedTime = _simulationTime / duration;

        for(int i=0;i<bursts.Count;i++) if( bursts[i].time>=_lastTime && bursts[i].time<_simulationTime ) Emit( bursts[i].particlesCount );
        _lastTime = _simulationTime;

        emission.time = _normalizedTime;
        startLifetime.time = _normalizedTime;
        startSpeed.time = _normalizedTime;
        startSize.time = _normalizedTime;
        startRotation.time = _normalizedTime;
        startColor.time = _normalizedTime;
        
        if(emission > 0) {
            
            if(emissionByVolume) _accumulator += emission * deltaTime * Volume;
            else _accumulator += emission * deltaTime;

            // Example: emission 30 over a 0.05 second step adds 1.5, so one particle spawns and
            // 0.5 carries over; the next step reaches 2.0 and spawns two.
            if(_accumulator >= 1) {
                int toEmit = Mathf.FloorToInt( _accumulator );
                _accumulator = _accumulator % 1;

                // The global random state is swapped for this source's own and then restored, so
                // this source's sequence and other code's sequences do not disturb each other.
                int previousRandState = UnityEngine.Random.seed;
                UnityEngine.Random.seed = _seed;

                for(int i=0; i<toEmit; i++)
                    Spawn();
                
                _seed = UnityEngine.Random.seed;

                UnityEngine.Random.seed = previousRandState;
            }
        }
        
        if(emissionByDistance>0) {
            float distance = _deltaPosition.magnitude;
            float toEmit = Mathf.Floor( distance * emissionByDistance );
            if(toEmit > 0) {
                if(emissionByVolume) toEmit *= Volume;
                // Points run from the current position (t = 0) back toward the previous one,
                // because _deltaPosition is previous minus current. Example: moving 2 units with
                // emissionByDistance 3 gives 6, an interval of 1/6, and up to seven points
                // including both ends.
                float interval = 1f / toEmit;
                for(float t=0; t<=1f; t+=interval)
                    Spawn( _localPosition + _deltaPosition * t );
            }
        }
        
        if(!looping) emissionEnabled = false;
    }
    
    void Spawn() {
        Spawn( transform.position );
    }
    
    void Spawn(Vector3 worldPosition) {
        // Nothing is emitted before a shape delegate exists, as happens before Validate runs.
        if(applyShape == null) return;
        Vector3 position;
        Vector3 velocity;
        applyShape.Invoke( out position, out velocity );
        position = _matrix.MultiplyPoint( position );
        // The shape point is rotated and offset by _matrix, then rotated and scaled by the source
        // transform. Subtracting transform.position drops the transform's translation, so
        // worldPosition supplies the location instead.
        position = transform.TransformPoint( position ) - transform.position;	// remove the offsetted source position
        position += worldPosition;

        // For a Local-space system, position and velocity are re-expressed relative to the
        // system's transform.
        if (system.simulationSpace == ParticleSystemSimulationSpace.Local) {
            velocity = system.transform.InverseTransformDirection( velocity );
            position = system.transform.InverseTransformPoint( position );
        }

        float safeScaleMultiplier = 1;
        
        if(inheritSourceScale==6) {
            Vector3 scale = transform.lossyScale;
            safeScaleMultiplier = Mathf.Max( scale.x, scale.y, scale.z );
        }
        else
        if(inheritSourceScale==5) {
            Vector3 scale = transform.lossyScale;
            safeScaleMultiplier = Mathf.Max( scale.x, scale.y, scale.z );
        }
        else
        if(inheritSourceScale==4) {
            Vector3 scale = transform.lossyScale;
            safeScaleMultiplier = (scale.x + scale.y + scale.z) / 3;
        }
        else
        if(inheritSourceScale==3) {
            Vector3 scale = transform.localScale;
            safeScaleMultiplier = (scale.x + scale.y + scale.z) / 3;
        }
        else
        if(inheritSourceScale>=0) {
            Vector3 scale = transform.localScale;
            // Indexes 0 to 2 select x, y or z of localScale.
            safeScaleMultiplier = scale[inheritSourceScale];
        }
        
        if(debugEmission) Debug.DrawRay( position, velocity.normalized, Color.blue, 1 );

        ParticleSystem.Particle particleOptions = new ParticleSystem.Particle();
        particleOptions.position = position;
        // Because _velocity points against the motion, subtracting it adds the emitter's movement:
        // moving +1 on x in 0.5 seconds with inheritVelocity 0.5 adds (1,0,0).
        particleOptions.velocity = velocity - _velocity * inheritVelocity;
        
        particleOptions.size = startSize * safeScaleMultiplier;
        particleOptions.startLifetime = startLifetime;
        particleOptions.lifetime = startLifetime;
        
        particleOptions.color = (Color)startColor;
        particleOptions.rotation = startRotation;
        particleOptions.axisOfRotation = UnityEngine.Random.onUnitSphere;
        particleOptions.randomSeed = (uint)UnityEngine.Random.Range(int.MinValue, int.MaxValue);
        particleOptions.angularVelocity = UnityEngine.Random.Range(-1f, 1f);
        
        system.Emit (particleOptions);
    }

    private void Validate() {
        // Assigning each backing field to its own property runs the setters, which rebuild
        // applyShape and _matrix.
        shape = _shape;
        direction = _direction;
        offset = _offset;
    }

    // position of the emitter updates every frame, while the latest position is preserved to calculate the notional velocity 
    private void GetLastPosition(float deltaTime) {    
        _deltaPosition = _lastPosition - localPosition;
        _velocity = _deltaPosition / deltaTime;
        _lastPosition = localPosition;
    }
    private Vector3 localPosition {
        get {
            // Computed at most once per frame and only when a system exists; otherwise the cached
            // value is returned, which is zero until the first computation.
            if( localPositionFrame!=Time.frameCount && system!=null ) {
                if( system.simulationSpace == ParticleSystemSimulationSpace.Local ) _localPosition = systemTransform.InverseTransformPoint( transform.position );
                else _localPosition = transform.position;
                localPositionFrame = Time.frameCount;
            }
            return _localPosition;
        }
    }
    public Transform systemTransform {
        get {
            if( _systemTransform == null )
                _systemTransform = system.transform;
            return _systemTransform;
        }
    }

    /// <summary>
    /// Updates the particle System manually. No other simulation (time) must be used. Also, the manual simulation overrides Unity's built-in simulation completely. 
    /// </summary>
    /// <param name="deltaTime">Delta time for simulation.</param>
    /// <param name="updateParticleSource">En/Disables automated particle system update.</param>
    public ParticleSystem Simulate( float deltaTime, bool updateParticleSource ) {
        // Returns system even when it is null; with updateParticleSource false, only this source's
        // emission advances.
        if( system!=null ) {
            UpdateSystem( deltaTime );
            if( updateParticleSource ) system.Simulate( deltaTime, withChildren: true, restart: false );	// Must update System like this, so the simulation is fixed (not time dependable)
        }
        return system;
    }
    
    #region API - Player
    
    int localPositionFrame;
    Vector3 _localPosition;
    #endregion

    /// <summary>
    /// Emit particles immediately.
    /// </summary>
    public void Emit() {
        Emit( emission, emissionByVolume );  
    }
    /// <summary>
    /// Emit particles immediately.
    /// </summary>
    /// <param name="count">Number of particles (volume % for volume emission).</param>
    public void Emit(float count) {
        Emit( transform.position, count, false );
    }
    /// <summary>
    /// Emit particles immediately.
    /// </summary>
    /// <param name="count">Number of particles (volume % for volume emission).</param>
    /// <param name="byVolume">If set to <c>true</c> by volume.</param>
    public void Emit(float count, bool byVolume) {
        Emit( transform.position, count, byVolume );
    }
    /// <summary>
    /// Emit particles at specified position immediately.
    /// </summary>
    /// <param name="worldPosition">Emission world position.</param>
    /// <param name="count">Number of particles (volume % for volume emission).</param>
    /// <param name="byVolume">If set to <c>true</c> by volume.</param>
    public void Emit(Vector3 worldPosition, float count, bool byVolume) {
        if(system==null) {
            Debug.LogWarning(string.Format("Cannot Emit particles from {0}, 'system' is null", name));
            return;
        }
        
        int previousRandState = UnityEngine.Random.seed;

        UnityEngine.Random.seed = _seed;
        
        int particleCount = 0;
        // Example: count 2.3 gives 3 by rounding up, while a by-volume count of 0.5 with volume 7
        // gives 3 by truncating 3.5; a zero volume falls back to rounding up.
        if( byVolume && Volume > 0 ) particleCount = (int)( count * Volume );
        else particleCount = Mathf.CeilToInt(count);

        for(int i=0; i<particleCount; i++)
            Spawn( worldPosition );

        _seed = UnityEngine.Random.seed;

        UnityEngine.Random.seed = previousRandState;
    }
    #region Shapes

    void ShapeCone( out Vector3 position, out Vector3 velocity ) {
        Vector3 p = Vector3.zero;
        float theta = UnityEngine.Random.Range( -1f, 1f ) * Mathf.PI;	// circle
        float endRadius = this.EndRadius;
        float d = endRadius - radius;
        // r is the ratio of the far-end radius to the base radius; d is how much the radius grows
        // over the cone's depth.
        float r = endRadius / radius;
        position = Vector3.zero;
        if(emitFrom==ParticleSourceEmitType.BaseShell) {
            p.x = Mathf.Sin( theta );
            p.y = Mathf.Cos( theta );
            p.z = 0;
            position = p * radius;
        }
        else
        if(emitFrom==ParticleSourceEmitType.Base) {
            p.x = Mathf.Sin( theta ) * UnityEngine.Random.value;
            p.y = Mathf.Cos( theta ) * UnityEngine.Random.value;
            position = p * radius;
        }
        else
        if(emitFrom==ParticleSourceEmitType.Volume) {
            float lerp = UnityEngine.Random.value;
            p.x = Mathf.Sin( theta ) * UnityEngine.Random.value;
            p.y = Mathf.Cos( theta ) * UnityEngine.Random.value;
            p.z = 0;
            position = bbMath.Lerp( p*r + Vector3.forward * depth, p, lerp ) * radius;
            // lerp 0 puts the point at the far end (z = depth) and lerp 1 at the base (z = 0); the
            // z from the interpolation is overwritten.
            position.z = depth * ( 1 - lerp );
        }
        else
        if(emitFrom==ParticleSourceEmitType.VolumeShell) {
            float lerp = UnityEngine.Random.value;
            p.x = Mathf.Sin( theta );
            p.y = Mathf.Cos( theta );
            p.z = 0;
            position = bbMath.Lerp( p*r + Vector3.forward * depth, p, lerp ) * radius;
            position.z = depth * ( 1 - lerp );
        }
        
        // The velocity leans outward by the radius growth: radius 1, angle 45 and depth 5 give
        // EndRadius 6 and d 5, so a rim point (1,0) moves along (5,0,5), matching the 45 degree
        // angle.
        p.x *= d;
        p.y *= d;
        p.z = depth;
        
        velocity = ProcessVelocity( p );
    }
    void ShapeSphere( out Vector3 position, out Vector3 velocity ) {
        Vector3 p = UnityEngine.Random.onUnitSphere;
        // Inside the shape, the distance from the centre is radius times a uniform random value,
        // so interior points gather toward the centre.
        if(emitFromShell) position = p * radius;
        else position = p * radius * UnityEngine.Random.value;
        velocity = ProcessVelocity(p);
    }
    void ShapeHemisphere( out Vector3 position, out Vector3 velocity ) {
        Vector3 p = UnityEngine.Random.onUnitSphere;
        // Folding z to positive keeps both the position and the outward direction in the +Z half.
        p.z = Mathf.Abs( p.z );
        
        if(emitFromShell) position = p * radius;
        else position = p * radius * UnityEngine.Random.value;
        
        velocity = ProcessVelocity(p);
    }
    void ShapeBox( out Vector3 position, out Vector3 velocity ) {
        Vector3 p = new Vector3 (
            UnityEngine.Random.Range(-1f, 1f),
            UnityEngine.Random.Range(-1f, 1f),
            UnityEngine.Random.Range(-1f, 1f)
        );

        if( emitFromShell ) {
            // One random axis is pushed to -1 or +1, which puts the point on a random face of the
            // cube.
            p[ UnityEngine.Random.Range(0,3) ] = Mathf.Sign( UnityEngine.Random.value > 0.5f ? -1 : 1 );	// random side of a cube
        }

        position = Vector3.Scale( p*0.5f, size );

        velocity = ProcessVelocity(p);
    }

    void ShapePoint( out Vector3 position, out Vector3 velocity ) {
        Vector3 p = UnityEngine.Random.onUnitSphere;
        position = Vector3.zero;
        velocity = ProcessVelocity(p);
    }

    /// <summary>
    /// Sums the world direction, the local direction and the weighted surface and random vectors,
    /// then keeps only the direction, so the speed equals startSpeed unless the sum is zero, which
    /// gives no velocity.
    /// </summary>
    Vector3 ProcessVelocity( Vector3 vector ) {
        Vector3 velocity = worldDirection;
        velocity += transform.TransformDirection( localDirection );
        if(velocityFromSurface>0) velocity += transform.TransformDirection( vector ) * velocityFromSurface;
        if(randomDirection>0) velocity += UnityEngine.Random.onUnitSphere * randomDirection;
        return ( velocity.normalized * startSpeed );
    }
    #endregion

    /// <summary>
    /// The radius at the far end of the cone.
    /// </summary>
    public float EndRadius {
        // Example: radius 1, angle 25 and depth 5 give 1 + tan(25 degrees) * 5, about 3.33.
        get { return radius + Mathf.Tan( Mathf.Min( angle, ParticleSource.nintyMax ) * Mathf.Deg2Rad ) * depth; }
    }
    
    ShapeFunction applyShape;
}
