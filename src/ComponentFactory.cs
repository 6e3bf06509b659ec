/*
 * Returns the first loaded component of type T found in the scene, or, when asked, creates one on
 * a new GameObject named after T.
 */
using UnityEngine;

public class ComponentFactory<T> where T : MonoBehaviour
{
    public static T Get(Transform p_parent, bool p_create)
    {
        T component = (T)GameObject.FindObjectOfType(typeof(T));

        // With p_create false the result is null when none exists. The parent is only applied to a
        // newly created object.
        if (component != null || p_create == false)
        {
            return component;
        }

        //Create a new game object
        GameObject go = new GameObject(typeof(T).Name);
        //Add the component
        component = go.AddComponent<T>();

        //Do we want to parent it to somewhere?
        if (p_parent != null)
        {
            go.transform.parent = p_parent;
        }

        return component;
    }

    public static T Get(Transform p_parent)
    {
        return ComponentFactory<T>.Get(p_parent, true);
    }

    /// <summary>
    /// Never creates, so it returns null when no T exists.
    /// </summary>
    public static T Get()
    {
        return ComponentFactory<T>.Get(null, false);
    }

    /// <summary>
    /// Searches only parent and its children, parent included, rather than the whole scene.
    /// </summary>
    public static T GetInHierarchy(Transform parent)
    {
        return parent.GetComponentInChildren<T>();
    }
}
