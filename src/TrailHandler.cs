using UnityEngine ;
using System.Collections ;

/// <summary>
/// Trail handler, addendum 3.7+
/// </summary>
public class TrailHandler : MonoBehaviour , ISpawnable 
{
    /// <summary>
    /// The autoinitialize.
    /// </summary>
    public bool autoinitialize = true ;

    /// <summary>
    /// The trail object - auto-grabbed
    /// </summary>
    public TrailRenderer trail ;

    /// <summary>
    /// The base time.
    /// </summary>
    public float baseTrailTime ;

    /// <summary>
    /// The auto recycle.
    /// </summary>
    public bool autorecycle ;

    /// <summary>
    /// The last position.
    /// </summary>
    Vector3 _lastPosition ;

    /// <summary>
    /// Unity Awake
    /// </summary>
    void Awake () 
    {
        // Cache the trail if it wasn't set
        if ( trail == null ) 
            trail = GetComponent<TrailRenderer> () ;

        // Setup position initializations if appropriate    
        if ( trail != null && autoinitialize ) 
        {
            // Cache the trail time so we can restore it later
            if ( baseTrailTime <= 0.0f )
                baseTrailTime = trail.time ;

            // Store the autodestruct value and then turn it off
            // AS it will destroy the trail on first spawn only
            autorecycle = trail.autodestruct ;
            // Autodestruct is turned off and its value is kept in autorecycle, so the stationary
            // check in Update recycles instead of destroying the pooled object.
            trail.autodestruct = false ;

        } else
            // Otherwise just disable ourselves
            enabled = false ;
    }

    /// <summary>
    /// Called when this object is spawned (pulled from the pot)
    /// </summary>
    public void OnSpawn () 
    {
        // We have some strange behaviours with trail prefetch - so this class was built:
        //
        // 1. We zero the time of the trail
        // 2. Using our coroutine we then re-set it's time in 1 frame
        //
        // This so far has proven fairly effective in preventing the trail from materialising in its
        // newest position (i.e., residual graphical information is removed)

        // Store last position as identity, so a recycle can occur when it is moved
        _lastPosition = transform.position ;

        // Clear trail
        trail.time = 0.0f ;

        // Activate it next frame
        StartCoroutine ( ActivateTrail () ) ;
    }

    /// <summary>
    /// Called when this object is recycled (placed back into the pot) - only called if object was 'fetched'
    /// </summary>
    public void OnRecycle () {}

    /// <summary>
    /// Activates the trail's next frame
    /// </summary>
    IEnumerator ActivateTrail () 
    {
        // Waits one frame while time is zero, so trail points left from the last use are gone
        // before the trail shows again.
        yield return null ;

        // Gives back the time captured in Awake, or the time set in the inspector.
        trail.time = baseTrailTime ;
    }

    /// <summary>
    /// Unity Update
    /// </summary>
    void Update () 
    {
        // Recycles as soon as the object stays still for one frame, since the position is compared
        // with the last frame.
        if ( autorecycle && transform.position == _lastPosition )
            ObjectFactory.Recycle ( gameObject ) ;

        // Store last position as identity, so a recycle can occur when it is moved
        _lastPosition = transform.position ;
    } 
}
