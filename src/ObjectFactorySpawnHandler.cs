using UnityEngine ;
using System ;

/// <summary>
/// Chainable wrapper around a fetched instance. Each setter returns this, and on an invalid handle
/// it only logs through Valid and does nothing.
/// </summary>
public class ObjectFactorySpawnHandler
{
    public ObjectFactorySpawnHandler (string name , ObjectFactoryInstance instance) 
    {
        this.name = name ;
        this.instance = instance ;

        // Transform and gameObject stay null when the instance is missing; every setter checks
        // Valid first, so it never touches them.
        if ( this.Valid ) 
        {
            transform = instance.transform ;
            gameObject = instance.gameObject ;
        }
    }

    /// <summary>
    /// The handled name.
    /// </summary>
    public string name { get ; private set ; }
    /// <summary>
    /// The handled instance
    /// </summary>
    public ObjectFactoryInstance instance { get ; private set ; }


    public Transform transform { get ; private set ; }
    public GameObject gameObject { get ; private set ; }

    /// <summary>
    /// Gets a value indicating whether this <see cref="ObjectFactorySpawnHandler"/> is valid.
    /// </summary>
    /// 
    /// <value><c>true</c> if valid; otherwise, <c>false</c>.</value>
    public bool Valid { 
        get { 
            // Each call on an invalid handle logs this warning again, except while the app is
            // closing.
            if ( instance == null && ! ObjectFactory.AppClosing ) Debug.LogWarning (string.Format ("'{0}' refers to an invalid object factory prototype" , name)) ;
            return instance != null ; 
        }
    }

    /// <summary>
    /// Sets the transform's name 
    /// </summary>
    /// <returns>The name.</returns>
    /// <param name="name">Name.</param>
    public ObjectFactorySpawnHandler Name (string name) 
    {
        if ( ! Valid ) return this ;

        transform.name = name ;
        return this ;
    }

    /// <summary>
    /// Sets the object's parent transform - works like Transform.parent
    /// </summary>
    /// <returns>The parent.</returns>
    /// <param name="parent">Parent.</param>
    public ObjectFactorySpawnHandler Parent (Transform parent = null) {

        return Parent ( parent , false ) ;
    }

    /// <summary>
    /// Sets the object's parent transform - with an option to preserve local scale
    /// </summary>
    /// <returns>The parent.</returns>
    /// <param name="parent">Parent.</param>
    /// <param name="preserveLocalScale">If set to <c>true</c> preserve local scale.</param>
    public ObjectFactorySpawnHandler Parent (Transform parent , bool preserveLocalScale) 
    {
        if ( ! Valid ) return this ;

        // Keeps localScale as it was before re-parenting; assigning transform.parent alone keeps
        // world scale, so local scale changes under a scaled parent.
        if ( preserveLocalScale ) {
            Vector3 localScale = transform.localScale ;
            transform.parent = parent ;
            transform.localScale = localScale ;
        } else 
            transform.parent = parent ;

        return this ;
    }

    /// <summary>
    /// Sets the object's parent using a MonoBehaviour/Component - convenience function
    /// </summary>
    /// <returns>The parent.</returns>
    /// <param name="parentComponent">Parent component.</param>
    public ObjectFactorySpawnHandler Parent (Component parentComponent) 
    {
        return Parent ( parentComponent , false ) ;
    }

    /// <summary>
    /// Sets the object's parent using a MonoBehaviour/Component - convenience function
    /// </summary>
    /// <returns>The parent.</returns>
    /// <param name="parentComponent">Parent component.</param>
    public ObjectFactorySpawnHandler Parent (Component parentComponent , bool preserveLocalScale) 
    {
        // parentComponent is dereferenced here, so a null component throws instead of returning
        // the handle.
        return Parent ( parentComponent.transform , preserveLocalScale ) ;
    }

    public ObjectFactorySpawnHandler LocalPosition (Vector3 position) 
    {
        if ( ! Valid ) return this ;

        transform.localPosition = position ;
        return this ;
    }

    public ObjectFactorySpawnHandler LocalRotation (Quaternion rotation) 
    {
        if ( ! Valid ) return this ;

        transform.localRotation = rotation ;
        return this ;
    }

    public ObjectFactorySpawnHandler LocalScale (Vector3 scale)
    {
        if ( ! Valid ) return this ;

        transform.localScale = scale ;
        return this ;
    }

    public ObjectFactorySpawnHandler Position (Vector3 position) 
    {
        if ( ! Valid ) return this ;

        transform.position = position ;
        return this ;
    }

    public ObjectFactorySpawnHandler Rotation (Quaternion rotation) 
    {
        if ( ! Valid ) return this ;

        transform.rotation = rotation ;
        return this ;
    }

    /// <summary>
    /// Each call checks Valid, so an invalid handle logs three warnings here.
    /// </summary>
    public ObjectFactorySpawnHandler Identity () 
    {
        Rotation (Quaternion.identity) ;
        Position (Vector3.zero) ;
        LocalScale (Vector3.one) ;

        return this ;
    }

    public ObjectFactorySpawnHandler LocalIdentity () 
    {
        LocalRotation (Quaternion.identity) ;
        LocalPosition (Vector3.zero) ;
        LocalScale (Vector3.one) ;

        return this ;
    }

    public ObjectFactorySpawnHandler LookAtVector ( Vector3 vector ) 
    {
        if ( ! Valid ) return this ;

        transform.rotation = Quaternion.LookRotation (vector) ;

        return this ;
    }

    public ObjectFactorySpawnHandler LookAtVector ( Vector3 vector , Vector3 up ) 
    {
        if ( ! Valid ) return this ;

        transform.rotation = Quaternion.LookRotation (vector,up) ;

        return this ;
    }

    public ObjectFactorySpawnHandler LookAt ( Vector3 position ) 
    {
        if ( ! Valid ) return this ;

        // The direction is from the current world position, so Position should be set first when
        // chaining.
        transform.rotation = Quaternion.LookRotation (position - transform.position) ;

        return this ;
    }

    public ObjectFactorySpawnHandler LookAt ( Vector3 position , Vector3 up ) 
    {
        if ( ! Valid ) return this ;

        transform.rotation = Quaternion.LookRotation (position - transform.position, up) ;

        return this ;
    }

    public ObjectFactorySpawnHandler LookAt ( Transform target ) 
    {
        if ( ! Valid ) return this ;

        transform.LookAt ( target ) ;

        return this ;
    }

    public ObjectFactorySpawnHandler LookAt ( Transform target , Vector3 up ) 
    {
        if ( ! Valid ) return this ;

        transform.LookAt ( target , up ) ;

        return this ;
    }

    /// <summary>
    /// Gets the component attached to the handled object factory instance
    /// </summary>
    /// <returns>The component.</returns>
    /// <typeparam name="T">Component type we're looking for.</typeparam>
    public T GetComponent<T> () where T : Component 
    {
        if ( ! Valid ) return null ;

        // Returns null both for an invalid handle and for a missing component.
        return instance.GetComponent <T>() ;
    }

    /// <summary>
    /// Action can be used to configure a spawnable prior to possing it off (doesn't return a monobehaviour).
    /// </summary>
    /// <returns>The action.</returns>
    /// <param name="action">Action.</param>
    public ObjectFactorySpawnHandler Action ( Action<ObjectFactoryInstance> action ) 
    {
        // Runs even when the handle is invalid, so the action can receive a null instance.
        if ( action != null ) 
            action ( instance ) ;

        return this ;
    }

    /// <summary>
    /// Object Factory Action Delegate - for configuring prefabs
    /// </summary>
    public delegate void ObjectFactoryAction <T> (T component) where T : Component ;

    /// <summary>
    /// Action can be used to configure a spawnable prior to possing it off (returns a monobehaviour).
    /// </summary>
    /// <returns>The action.</returns>
    /// <param name="action">Action.</param>
    /// 
    /// <typeparam name="COMPONENT">THE TYPE OF COMPONENT FOR THE ACTION</typeparam>
    public ObjectFactorySpawnHandler Action <COMPONENT> ( ObjectFactoryAction<COMPONENT> action ) where COMPONENT : Component 
    {
        COMPONENT monobehaviour = GetComponent<COMPONENT> () ;

        // Skipped silently when the component is not on the root object; GetComponent here does
        // not search children.
        if ( monobehaviour != null && action != null ) 
            action ( monobehaviour ) ;

        return this ;
    }

    /// <summary>
    /// Spawns the object handled by this handler.
    /// </summary>
    /// <returns>The spawn.</returns>
    public ObjectFactorySpawnHandler Spawn () 
    {
        if ( ! Valid ) return this ;

        // Activate only notifies spawnables the first time it moves into Spawned, so calling Spawn
        // twice is harmless.
        instance.Activate () ;

        return this ;
    }

    /// <summary>
    /// Convenience function (implicitly) for converting the instance into a game object
    /// </summary>
    /// <returns>The game object.</returns>
    /// <param name="handler">Handler.</param>
    static public implicit operator GameObject (ObjectFactorySpawnHandler handler ) 
    {
        // The conversion throws when the handler itself is null; only a missing instance gives
        // null.
        return handler.Valid ? handler.gameObject : null;
    }

    /// <summary>
    /// Convenience function (implicitly) for converting the instance into an object factory instance
    /// </summary>
    /// <returns>The factory instance.</returns>
    /// <param name="handler">Handler.</param>
    static public implicit operator ObjectFactoryInstance (ObjectFactorySpawnHandler handler ) 
    {
        // Same as above: a null handler throws, a handler with a missing instance gives null.
        return handler.Valid ? handler.instance : null;
    }
}

/// <summary>
/// Property attribute marking a field as a reference to an object factory prototype.
/// </summary>
public class ObjectFactoryPrototypeReference : PropertyAttribute { }
