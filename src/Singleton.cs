using UnityEngine;

// Note that when destroying Singleton objects OnDestroy() will be called twice
// if we don't implement the _appClosing bool

public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    // Using _appClosing to avoid duplicate singletons that may be caused by
    // OnDestroy being called twice and causing a new object to be created
    private static bool _appClosing = false;

    private static T _instance;

    public static T Instance
    {
        get
        {
            // Unity's overloaded null check also treats a destroyed component as missing, so a
            // scene copy is searched for before a new one is created.
            if (_instance == null)
            {
                _instance = FindObjectOfType<T>();

                if (_instance == null)
                {
                    // Once any instance has been destroyed, access returns null instead of
                    // spawning a new object during teardown.
                    if (_appClosing)
                        return null;

                    GameObject obj = new GameObject(typeof(T).ToString());
                    _instance = obj.AddComponent<T>();

                    DontDestroyOnLoad(_instance);
                }
            }

            return _instance;
        }
    }

    void OnDestroy()
    {
        _appClosing = true;
    }
}
