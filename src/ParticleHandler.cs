using UnityEngine ;
using System.Collections ;

/// <summary>
/// Particle handler addendum for object factory 3.7+ This script when attached to the root of an
/// 'Object Factory Prototype' will ensure that when particle system is placed and activated, ALL
/// particle systems on the node hieararchy are reseeded and restarted.
/// </summary>
[AddComponentMenu("DorreFen Toolkit/Object Factory/Handlers/ParticleHandler")]
public class ParticleHandler : MonoBehaviour , ISpawnable
{
    /// <summary>
    /// Disable all loops in sub-systems
    /// </summary>
    public bool disableLoops ;

    /// <summary>
    /// Disable emission of main system
    /// </summary>
    public bool disableEmission ;

    /// <summary>
    /// The main particle system.
    /// </summary>
    public ParticleSystem mainSystem ;

    /// <summary>
    /// Whether to replace the seed on restart
    /// </summary>
    public bool reseedOnSpawn = true ;

    /// <summary>
    /// The seed.
    /// </summary>
    public int seed = 12345 ;

    /// <summary>
    /// Automatic recycle occurs when the main particle system stops
    /// </summary>
    [Label ("Auto-Recycle" , "Recycle automatically then the main particle system stops.")]
    public bool autoRecycle = true ;

    /// <summary>
    /// child systems
    /// </summary>
    ParticleSystem [] systems ;

    /// <summary>
    /// Unity Enable
    /// </summary>
    void OnEnable () 
    {
        // Falls back to the first ParticleSystem in the hierarchy, itself included, when none was
        // assigned.
        if ( mainSystem == null ) mainSystem = GetComponentInChildren<ParticleSystem> () ;
    }

    /// <summary>
    /// Unity Reset - sets the main system
    /// </summary>
    void Reset () 
    {
        // Inspector Reset: always overwrites mainSystem with the first system found.
        mainSystem = GetComponentInChildren<ParticleSystem> () ;
    }

    /// <summary>
    /// Called when this object is spawned (pulled from the pot)
    /// </summary>
    /// 
    public void OnSpawn () 
    {
        // A destroyed component compares equal to null in Unity, so this guards calls that reach a
        // handler after destruction.
        if ( this == null ) return ;

        systems = GetComponentsInChildren<ParticleSystem> () ;

        // If we have systems, we want to reseed them and restart them
        if ( systems != null ) 
        {
            // Re-seed the particle systems so they don't look 'cloned'
            // BUT -- i'm not 100% sure you can call this without the system being started up first
            // Thus this object tests for a mainSystem being supplied, and calls start from there....
            if ( reseedOnSpawn ) {
                // Seed is time times seed, cast to uint, e.g. 2.5 s times 12345 gives 30862. All
                // child systems get the same seed in one call.
                foreach ( var system in systems ) system.randomSeed = (uint) ( Time.realtimeSinceStartup * seed ) ;
            } else {
                // Without reseeding every spawn uses the same seed, so repeats look identical.
                foreach ( var system in systems ) system.randomSeed = (uint) seed ;
            }

            // Disable loops if asked to do so
            if ( disableLoops ) 
                foreach ( var system in systems ) system.loop = false ;
        }

        // Removing emission was added so you can attach a particle system such as an aura to a
        // unit (prefetch from pool).  The important aspect to this setting is that when you do
        // prefetch and attach to the unit, you probably want this false otherwise you'll see
        // particles from the prefetch position on screen.
        // - However - we only set this to false if the main system is provided
        if ( mainSystem != null ) 
        {
            // Clear the main system first
            mainSystem.Clear (true) ;

            // disableEmission overrides 
            mainSystem.enableEmission = ! disableEmission ;

            // Restart the systems
            mainSystem.time = 0.0f ;
            // Play(true) also starts child systems, restarting the whole hierarchy from time zero.
            mainSystem.Play ( true ) ;
        }

        // Automatically recycle once the main system stops
        if ( autoRecycle && gameObject.activeInHierarchy ) StartCoroutine ( Recycle () ) ;
    }

    /// <summary>
    /// Recycle after duration 
    /// </summary>
    IEnumerator Recycle () 
    {
        // Waits one full duration first, then polls every 0.1 s until no particles are left in the
        // hierarchy. Assumes mainSystem is not null. A looping main system never stops being
        // alive, so it is never recycled.
        yield return new WaitForSeconds ( mainSystem.duration ) ;
        while ( mainSystem.IsAlive ( true ) ) yield return new WaitForSeconds ( 0.1f ) ;

        // Runs only if the object stays active; a coroutine stops when the object is deactivated,
        // so a manual recycle cancels it.
        ObjectFactory.Recycle ( gameObject ) ;
    }

    /// <summary>
    /// Called when this object is recycled (placed back into the pot) - only called if object was 'fetched'
    /// </summary>
    public void OnRecycle () {}
}
