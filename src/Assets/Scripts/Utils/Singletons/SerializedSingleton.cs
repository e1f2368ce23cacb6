using AlreNor.Services.MetaGame.Data;
using UnityEngine;

/// <summary>
/// Lazily looks for an existing component and, if none exists, creates one on a new GameObject that
/// survives scene loads.
/// </summary>
public class SerializedSingleton<T> : Sirenix.OdinInspector.SerializedMonoBehaviour where T : Sirenix.OdinInspector.SerializedMonoBehaviour
{
    private static T _instance;
    private static object _lock = new object();

    /// <summary>
    /// Access singleton instance.
    /// </summary>
    public static T Instance
    {
        get
        {
            // After quit this returns null instead of creating an object that would outlive play
            // mode.
            if (applicationIsQuitting)
            {
                Debug.LogWarning("[SerializedSingleton] Instance '" + typeof(T) +
                    "' already destroyed on application quit." +
                    " Won't create again - returning null.");
                return null;
            }

            lock (_lock)
            {
                if (_instance == null)
                {
                    _instance = (T)FindObjectOfType(typeof(T));

                    // With duplicates it logs and returns the first one found, leaving the others
                    // in place.
                    if (FindObjectsOfType(typeof(T)).Length > 1)
                    {
                        Debug.LogError("[SerializedSingleton] Something went really wrong " +
                            "  - there should never be more than 1 SerializedSingleton! " +
                            "Reopenning the scene might fix it.");
                        return _instance;
                    }

                    if (_instance == null)
                    {
                        GameObject singleton = new GameObject();
                        _instance = singleton.AddComponent<T>();
                        singleton.name = "~" + typeof(T).ToString();

                        DontDestroyOnLoad(singleton);

                        Debug.Log("[SerializedSingleton] An instance of " + typeof(T) +
                            " is needed in the scene, so '" + singleton +
                            "' was created with DontDestroyOnLoad.");
                    }
                    else
                    {
                        Debug.Log("[SerializedSingleton] Using instance already created: " +
                            _instance.gameObject.name);
                    }
                }

                return _instance;
            }
        }
    }

    private static bool applicationIsQuitting = false;
    /// <summary>
    /// When Unity quits, it destroys objects in a random order.
    /// In principle, a Singleton is only destroyed when application quits.
    /// If any script calls Instance after it have been destroyed, 
    ///   it will create a buggy ghost object that will stay on the Editor scene
    ///   even after stopping playing the Application. Really bad!
    /// So, this was made to be sure we're not creating that buggy ghost object.
    /// </summary>
    private void OnApplicationQuit()
    {
        applicationIsQuitting = true;
    }
    private void Awake()
    {
        // Reading Instance already runs the scene lookup, which finds this object. The assignment
        // only happens when the getter returns null, e.g. during quit.
        if (Instance == null)
        {
            _instance = this as T;
        }
    }
}
