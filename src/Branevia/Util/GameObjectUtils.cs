using UnityEngine;

namespace Branevia.Util
{
    public static class GameObjectUtils
    {
        /// <summary>
        /// Sets the layer of the object and of every descendant, inactive ones included.
        /// </summary>
        public static void SetLayerRecursive(this GameObject go, int layer)
        {
            go.layer = layer;
            foreach (Transform child in go.transform)
                SetLayerRecursive(child.gameObject, layer);
        }
    }
}
