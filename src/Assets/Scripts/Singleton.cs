using UnityEngine;
using Sirenix.OdinInspector;

//QUALCHE SUGGERIMENTO QUA: https://wiki.unity3d.com/index.php/Singleton
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour {
    static object _lock = new object();
    static bool applicationIsQuitting = false;
    private static T _instance;


    public static T Instance {
        get {
            // After OnApplicationQuit this returns null, so objects torn down during shutdown
            // never create a fresh instance.
            if (applicationIsQuitting) {
                Debug.LogWarning("[Singleton] Instance '" + typeof(T) +
                    "' already destroyed on application quit." +
                    " Won't create again - returning null.");
                return null;
            }

            lock(_lock) {
                if (_instance == null || _instance.gameObject == null || _instance.gameObject.IsDestroyed()) {
                    _instance = (T) FindObjectOfType(typeof(T));

                    // When duplicates exist, the first one found is returned as is and nothing is
                    // created.
                    if(FindObjectsOfType(typeof(T)).Length > 1) {          
                        return _instance;
                    }
                    
                    // If none is in the scene, a new persistent object is created and kept across
                    // scene loads.
                    if (_instance == null) {
                        GameObject singleton = new GameObject();
                        _instance = singleton.AddComponent<T>();
                        singleton.name = "~" + typeof(T).ToString();

                        DontDestroyOnLoad(singleton);
                    }
                }
                
                return _instance;
            }
        }
    }

    public void OnDestroy() {
    }

    private void OnApplicationQuit() {
        applicationIsQuitting = true;
    }

    private void Awake() {
        if(Instance == null) {
            _instance = this as T;
        }
    }
}
