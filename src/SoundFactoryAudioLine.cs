using UnityEngine;

/// <summary>
/// Sound factory audio line.
/// </summary>
public class SoundFactoryAudioLine : MonoBehaviour 
{
    /// <summary>
    /// The world point1.
    /// </summary>
    public Vector3 worldPoint1 ;

    /// <summary>
    /// The world point2.
    /// </summary>
    public Vector3 worldPoint2 ;

    /// <summary>
    /// The sound prototype.
    /// </summary>
    [SoundPrototype]
    [SerializeField]
    string _soundPrototype ;

    /// <summary>
    /// The loop.
    /// </summary>
    public bool loop ;

    /// <summary>
    /// The play on start.
    /// </summary>
    public bool playOnStart ;

    /// <summary>
    /// The handle.
    /// </summary>
    SoundFactoryHandle _handle = null ;

    /// <summary>
    /// Accessor for the sound prototype
    /// </summary>
    public string SoundPrototype
    {
        // The setter also starts playback, so setting it again restarts with the new prototype.
        get { return _soundPrototype ; }
        set {

            // Lose any current handle
            if ( _handle != null ) {
                // The old handle is removed first, so two sounds never follow one line.
                _handle.Remove () ;
                _handle = null ;
            }

            _soundPrototype = value ;

            // Prefetch places the sound at the listener; SetTransform then moves it onto this
            // object.
            _handle = SoundFactory.Prefetch ( _soundPrototype ).SetTransform ( transform ) ;

            if ( loop )  _handle.PlayLoop () ; 
            else _handle.Play () ;
        }
    }

    /// <summary>
    /// Gets or sets the volume of the current sound
    /// </summary>
    /// <value>The volume.</value>
    public float Volume
    {
        // A handle whose sound was recycled reads as 0 volume.
        get { return _handle != null && _handle.Valid () ? _handle.instance.Volume : 0.0f ; }
        set { if ( _handle != null ) _handle.SetVolume ( value ) ; }
    }

    /// <summary>
    /// Initialize Play on Start
    /// </summary>
    void Start () 
    {
        // Goes through the setter to start playback; without playOnStart nothing plays until
        // SoundPrototype is set.
        if ( playOnStart ) SoundPrototype = _soundPrototype ;
    }

    // a linking a sound prototype point to specific world points
    // Update means the handle can be recreated by the factory but we still
    // precesss the position update logic
    void Update () 
    {
        // Moves the sound each frame to the point on the segment nearest the listener, clamped to
        // the ends, so it sounds like a line source.
        if ( SoundFactory.Listener != null && _handle != null && _handle.Valid () )
            _handle.instance.transform.position = bbMath.LinePointIntersectionClamped ( worldPoint1 , worldPoint2 , SoundFactory.Listener.transform.position ) ;
    }
}
