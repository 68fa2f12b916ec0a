using UnityEngine ;
using System ;
using System.Collections.Generic ;

/// <summary>
/// Object factory instance.
/// InternalComponent for ObjectFactoryInstance
/// </summary>
[AddComponentMenu("DorreFen Toolkit/Object Factory/Internal (here be dragons)/Object Factory Instance")]
public class ObjectFactoryInstance : MonoBehaviour
{
    /// <summary>
    /// Component allocated time
    /// </summary>
    [NonSerialized]
    public float                        timeOfBirth         ;

    /// <summary>
    /// This instance prototype
    /// </summary>
    [NonSerialized]
    public ObjectFactory.ObjectFactoryPrototype prototype   ;

    /// <summary>
    /// Prototype Source
    /// </summary>
    [NonSerialized]
    public ObjectFactory            source              ;

    /// <summary>
    /// Current category
    /// </summary>
    [NonSerialized]
    public string                   category            ;
    /// <summary>
    /// Global prototype count
    /// </summary>
    [NonSerialized]
    public int                      count               ;

    /// <summary>
    /// The debug for this instance
    /// </summary>
    [SerializeField]
    private bool                    _debug              ;

    /// <summary>
    /// Holds the current state
    /// </summary>
    private ObjectFactoryInstanceState 
                                    _state          ;

    // Cache list of ISpawnables
    private List<ISpawnable>        spawnables = null;

    /// <summary>
    /// Marks this instance as changed so its spawnables are gathered again
    /// </summary>
    /// <param name="gameObject">Game object.</param>
    static public void MarkAsChanged (GameObject gameObject )
    {
        // Null in, nothing done; a GameObject without an ObjectFactoryInstance is left alone too.
        if ( gameObject == null ) return ;

        ObjectFactoryInstance instance = gameObject.GetComponent<ObjectFactoryInstance> () ;

        if ( instance != null )
            instance.spawnables = null ;
    }

    /// <summary>
    /// Marks this instance as changed so its spawnables are gathered again
    /// </summary>
    /// <param name="component">Component.</param>
    static public void MarkAsChanged (Component component )
    {
        if ( component == null ) return ;

        ObjectFactoryInstance instance = component.GetComponent<ObjectFactoryInstance> () ;

        if ( instance != null )
            instance.spawnables = null ;
    }

    /// <summary>
    /// Gets or sets the state of this instance.
    /// </summary>
    /// <value>The state.</value>
    public ObjectFactoryInstanceState state {
        get { return _state ; }
        set { 
            _state = value ;

            if ( _debug ) 
                Debug.Log (string.Format ("{0} [ {1} : {2} ]" , prototype.name , state , count )) ; 
        }
    }

    /// <summary>
    /// Gets the time in seconds of since this object was last activated
    /// </summary>
    /// <value>The age.</value>
    public float Age 
    {
        get { return Time.time - timeOfBirth ; }
    }

    /// <summary>
    /// Unity Awake.
    /// </summary>
    void Awake () 
    {
        // Builds the spawnable cache as soon as the component exists, before any Activate or
        // Recycle.
        ForceUpdateSpawnables () ;
    }

    /// <summary>
    /// Forces the update of the factory's spawnables
    /// </summary>
    void ForceUpdateSpawnables ()
    {
        spawnables = null ;
        UpdateSpawnables () ;
    }

    /// <summary>
    /// Updates the factory's spawnables
    /// </summary>
    void UpdateSpawnables ()
    {
        // An empty list is rebuilt as well as a null one, so a hierarchy that had no ISpawnables
        // gets searched again on every call.
        if ( spawnables == null || spawnables.Count == 0 ) 
        {
           // The primary source of the error was enabling a prototype that was a terrain, it would then 
           // register that it was modified and would then attempt to call GetComponentsInChildren<ISpawnable>()
           // on this terrain object, which would throw that pesky exception
           //
           // The second point of error is coming from Prefetch
           if ( spawnables == null )
               spawnables = new List<ISpawnable> () ;

            // The includeInactive flag of true is needed because pooled objects are inactive;
            // without it nothing would be found while pooled.
            this.GetComponentsInChildren<ISpawnable>(true,spawnables) ;
        }

        // Drops entries whose components were destroyed, so the OnSpawn and OnRecycle loops never
        // call into a destroyed object.
        if ( spawnables != null )
            spawnables.RemoveAll ( s => s == null ) ; 
    }

    /// <summary>
    /// Used to test for application destruction
    /// </summary>
    static bool appClosing = false ;

    /// <summary>
    /// Unity Application is closing
    /// </summary>
    void OnApplicationQuit () 
    {
        // Static, so once any instance sees quit, every later OnDestroy skips depooling.
        appClosing = true ;
    }

    /// <summary>
    /// We're going out of scope, auto remove from oject factory
    /// Gets automatically called the scene is switched
    /// </summary>
    void OnDestroy ()
    {
        // During shutdown the factory may already be gone, so depooling is skipped when either
        // quit flag is set.
        if ( ! appClosing && ! ObjectFactory.AppClosing )     // Sanity check for destroy when application is shutting down 
            ObjectFactory.Depool ( this ) ;   
    }

    /// <summary>
    /// Internal method called from objectfactory to mark instance state
    /// </summary>
    public void Fetched () 
    {
        state = ObjectFactoryInstanceState.Fetched ;
    }

    /// <summary>
    /// Internal method called from object factory that activates this component
    /// </summary>
    public void Activate () 
    {
        // Be sure to activate the object, and also up the child count
        gameObject.SetActive ( true ) ;

        // Update the list of spawnables
        UpdateSpawnables () ;

        // We do notify the components that they are spawning until they come out of the pot
        // Sanity check - in case the children weren't totally recycled
        if ( state != ObjectFactoryInstanceState.Spawned ) 
        {
            // The state is set before OnSpawn runs, so a handler that reads state sees Spawned.
            state = ObjectFactoryInstanceState.Spawned ;

            // OnSpawn fires only on the change into Spawned; a second Activate on a spawned object
            // neither notifies again nor resets timeOfBirth.
            for ( int i = 0 ; i < spawnables.Count ; i++ )
                spawnables[i].OnSpawn () ;

            // Update our birth time stamp
            timeOfBirth = UnityEngine.Time.time ;
        }
    }

    /// <summary>
    /// Order matters: timed recycle is cancelled first so it cannot fire on an object already back
    /// in the pool.
    /// </summary>
    public void Recycle ()
    {
        // Stop compromise timer
        ObjectFactory.RemoveFromTimedRecycler ( gameObject ) ;

        // Update the list of spawnables
        UpdateSpawnables () ;

        // An Instantiated object is only hidden: no Pooled state, no OnRecycle and no
        // re-parenting.
        if ( state == ObjectFactoryInstanceState.Instantiated )
        {
            gameObject.SetActive ( false ) ;
            return ;
        }

        // Change the state
        state = ObjectFactoryInstanceState.Pooled ;

        // OnRecycle runs while the object is still active and under its old parent, so handlers
        // can still reach the scene hierarchy.
        for ( int i = 0 ; i < spawnables.Count ; i++ )
            spawnables[i].OnRecycle () ;

        // Only re-parent if we have a prototype source
        // Objects created on the fly generally won't have a prototype.
        if ( prototype != null )
        {
            // Moves the object back under its prototype's container at local origin, ready for the
            // next fetch.
            transform.parent = prototype.container ;
            transform.localPosition = Vector3.zero ;
        }

        // Deactivation comes last so the OnRecycle handlers ran on a live object.
        gameObject.SetActive ( false ) ;
    }
}
