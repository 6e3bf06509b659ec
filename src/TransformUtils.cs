using Branevia.Util;
using UnityEngine;

public static class TransformUtils
{
    /// <summary>
    /// Parents child keeping its local position, rotation and scale, so an instantiated model sits
    /// on the parent as it sat in its prefab.
    /// </summary>
    public static void SetParent(Transform child, Transform parent)
    {
        child.SetParent(parent, false);
    }

    public static void ChangeLayersRecursively(Transform root, int layer)
    {
        root.gameObject.SetLayerRecursive(layer);
    }
}
