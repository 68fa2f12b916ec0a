using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Wraps up a class, used for manager instances.
/// </summary>
public class GlobalObject<T> : MonoBehaviour where T : UnityEngine.MonoBehaviour
{
    private static T _instance;

    /// <summary>
    /// Public access to the instance, kicks off initialization if needed.
    /// </summary>
    public static T Instance
    {
        get
        {
            GlobalObject<T>.Initialize();
            return GlobalObject<T>._instance;
        }
    }

    /// <summary>
    /// Makes sure we have an instance available.
    /// </summary>
    public static void Initialize()
    {
        if(GlobalObject<T>._instance == null && Application.isPlaying)
        {
            // Takes the first live component of type T already in any loaded scene before falling
            // back to a prefab.
            GlobalObject<T>._instance = (T)FindObjectOfType(typeof(T));
            
            if(GlobalObject<T>._instance == null)
            {
                if(!string.IsNullOrEmpty(GlobalObject<T>.ResourceName))
                {
                    // The prefab must sit in a Resources folder under exactly the type's name,
                    // since ResourceName is typeof(T).Name.
                    GameObject prefab = (GameObject)Resources.Load(GlobalObject<T>.ResourceName);

                    if (prefab != null)
                    {
                        GameObject container = (GameObject)GameObject.Instantiate(prefab);
                        // If the prefab has no T component this leaves the instance null, and the
                        // next access will try to load and instantiate again.
                        GlobalObject<T>._instance = container.GetComponent<T>();
                    }
                    else
                    {
                        Debug.LogWarning(string.Format("Resource '{0}' cannot be found in a resource folder", GlobalObject<T>.ResourceName, typeof(T).Name));    
                    }
                }
            }
        }
        else if(!Application.isPlaying)
        {
            // Outside play mode the prefab asset itself is used without instantiating, so its
            // component answers editor-time reads.
            GameObject prefab = (GameObject)Resources.Load(GlobalObject<T>.ResourceName);

            if(prefab != null)
            {
                GlobalObject<T>._instance = prefab.GetComponent<T>();
            }
            else
            {
                Debug.LogWarning(string.Format("Can't load {0}, check console for details.", typeof(T).Name));
            }
        }
    }

    /// <summary>
    /// What's the name of our game object for resources?
    /// </summary>
    public static string ResourceName
    {
        get
        {
            return typeof(T).Name;
        }
    }

    /// <summary>
    /// Does this object need to be created if we can't find or load it?
    /// </summary>
    public static bool AutoCreate
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// Does what it says on the tin.
    /// </summary>
    public static bool AutoDestroy
    {
        get
        {
            return true;
        }
    }

    void ValidateInstance()
    {

        // This is the case where we were loaded from script, somehow, probably through resources.
        if (GlobalObject<T>._instance == null)
        {
            // Covers an instance created from script before any lookup ran, so the first awake
            // object claims the slot.
            GlobalObject<T>._instance = this as T;
        }
        // This is when two instances of the object exists in the scene simultaneously, show a warning.
        else if (GlobalObject<T>._instance != this)
        {
            Debug.LogError(string.Format("Multiple instances of class {0} exists in the scene. Make sure there is only one.", typeof(T).Name));

            if (GlobalObject<T>.AutoDestroy)
            {
                // Destroys only this component, not its GameObject, which stays alive under
                // DontDestroyOnLoad.
                Destroy(this);
            }
        }
    }

    /// <summary>
    /// Override must call base for validation.
    /// </summary>
    protected virtual void Awake()
    {
        DontDestroyOnLoad(this.gameObject);
        ValidateInstance();
    }

    /// <summary>
    /// Override must call base for validation. This is for when our global resides below a root on the scene.
    /// </summary>
    protected virtual void OnLevelWasLoaded(int level)
    {
        // Rechecks after a scene load, when a second copy from the new scene may exist alongside
        // the persistent one.
        ValidateInstance();
    }
}
