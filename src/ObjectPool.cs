using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pools of prefab instances. Spawn takes an inactive instance of the prefab when its pool has one
/// and instantiates otherwise; Recycle parks a pooled instance under this object, inactive, and
/// destroys anything that was not spawned from a pool.
/// </summary>
public class ObjectPool : MonoBehaviour
{
    private static ObjectPool _instance;

    private readonly Dictionary<GameObject, List<GameObject>> _pooledObjects = new Dictionary<GameObject, List<GameObject>>();
    private readonly Dictionary<GameObject, GameObject> _spawnedObjects = new Dictionary<GameObject, GameObject>();

    /// <summary>
    /// The pool in the scene, created when there is none.
    /// </summary>
    public static ObjectPool Instance
    {
        get
        {
            if (_instance == null)
                _instance = FindObjectOfType<ObjectPool>() ?? new GameObject("ObjectPool").AddComponent<ObjectPool>();
            return _instance;
        }
    }

    private void Awake()
    {
        // The last pool to wake becomes Instance, replacing one found or made earlier.
        _instance = this;
    }

    public void CreatePool(GameObject prefab, int initialPoolSize)
    {
        // A second call for the same prefab is ignored, whatever its size.
        if (prefab == null || _pooledObjects.ContainsKey(prefab))
            return;

        var list = new List<GameObject>();
        _pooledObjects.Add(prefab, list);
        for (int i = 0; i < initialPoolSize; i++)
        {
            var obj = Instantiate(prefab, transform);
            obj.SetActive(false);
            list.Add(obj);
        }
    }

    /// <summary>
    /// With a parent, position and rotation are local to it.
    /// </summary>
    public GameObject Spawn(GameObject prefab, Transform parent, Vector3 position, Quaternion rotation)
    {
        List<GameObject> list;
        // A prefab with no pool is instantiated and not tracked, so Recycle later destroys it.
        if (!_pooledObjects.TryGetValue(prefab, out list))
        {
            var created = Instantiate(prefab, parent);
            created.transform.localPosition = position;
            created.transform.localRotation = rotation;
            return created;
        }

        GameObject obj = null;
        // Skips parked instances destroyed since they were pooled.
        while (list.Count > 0 && obj == null)
        {
            obj = list[list.Count - 1];
            list.RemoveAt(list.Count - 1);
        }
        if (obj == null)
            obj = Instantiate(prefab);

        obj.transform.SetParent(parent, false);
        obj.transform.localPosition = position;
        obj.transform.localRotation = rotation;
        obj.SetActive(true);
        // Recorded so Recycle knows which pool takes the instance back.
        _spawnedObjects[obj] = prefab;
        return obj;
    }

    public void Recycle(GameObject obj)
    {
        GameObject prefab;
        // Anything not spawned from a pool, including an instance already recycled, is destroyed.
        if (!_spawnedObjects.TryGetValue(obj, out prefab))
        {
            Destroy(obj);
            return;
        }

        _spawnedObjects.Remove(obj);
        _pooledObjects[prefab].Add(obj);
        obj.transform.SetParent(transform, false);
        obj.SetActive(false);
    }
}

public static class ObjectPoolExtensions
{
    public static void CreatePool(this GameObject prefab, int initialPoolSize)
    {
        ObjectPool.Instance.CreatePool(prefab, initialPoolSize);
    }

    public static GameObject Spawn(this GameObject prefab, Transform parent, Vector3 localPosition)
    {
        return ObjectPool.Instance.Spawn(prefab, parent, localPosition, Quaternion.identity);
    }

    public static GameObject Spawn(this GameObject prefab, Vector3 position, Quaternion rotation)
    {
        // No parent, so position and rotation are world values.
        return ObjectPool.Instance.Spawn(prefab, null, position, rotation);
    }

    public static void Recycle(this GameObject obj)
    {
        ObjectPool.Instance.Recycle(obj);
    }

    public static void Recycle<T>(this T component) where T : Component
    {
        ObjectPool.Instance.Recycle(component.gameObject);
    }
}
