/*
 * Per-type singleton base: the first instance stores its T component and survives scene loads,
 * while any later one destroys its whole GameObject. Subclasses overriding Awake must call base.
 */
using UnityEngine;

public class SingletonBehaviour<T> : MonoBehaviour where T : MonoBehaviour {
    private static T _instance;

    public static T Instance { get { return _instance; } }

    protected virtual void Awake() {
        if (_instance != null) {
            Destroy(gameObject);
        }

        if (_instance == null) {
            _instance = GetComponent<T>();
            DontDestroyOnLoad(gameObject);
        }
    }
}
