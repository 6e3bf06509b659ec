/*
 * Hierarchy helpers. GetPath builds a slash-separated name path from a node up to a root. The
 * GetSame overloads pass that path to Transform.Find to locate the matching object under another
 * root, such as a copy of the original hierarchy. FindInParents looks for a component on a
 * transform and then on each of its ancestors.
 */
using UnityEngine;

namespace Branevia.Utilities
{
    public class TransformTools : MonoBehaviour
    {
        /// <summary>
        /// Get a path based on hierchary object and object name.
        /// e.g. /Bed/round_table_02/round_table_02
        /// </summary>
        public static string GetPath(Component p_node, Component p_root = null)
        {
            string path = p_node.transform.name;

            // Recursion stops when the parent is the root, so the root's own name is left out:
            // root R with child A and grandchild B gives "A/B". With a null root it climbs to the
            // top object, whose name starts the path. p_node must sit below p_root.
            if (p_node.transform.parent == p_root)
            {
                return path;
            }

            return GetPath(p_node.transform.parent, p_root) + "/" + path;
        }

        public static T GetSame<T>(Component p_root, Component p_originalRoot, T p_original) where T : Component
        {
            // The path is relative to the original root and Find resolves it relative to p_root,
            // so a matching object must exist there before GetComponent is called on the result.
            return
                p_root.transform.Find(GetPath(p_original, p_originalRoot == null ? null : p_originalRoot.transform))
                .GetComponent<T>();
        }

        public static T GetSame<T>(GameObject p_root, GameObject p_originalRoot, T p_original) where T : Component
        {
            return p_root.transform
                .Find(GetPath(p_original, p_originalRoot.transform))
                .GetComponent<T>();
        }

        public static GameObject GetSame(GameObject p_root, GameObject p_originalRoot, GameObject p_original)
        {
            return
                p_root.transform
                .Find(GetPath(p_original.transform, p_originalRoot.transform))
                .gameObject;
        }

        public static T FindInParents<T>(Transform p_object) where T : Component
        {
            // The transform itself is checked first, then each parent in turn, and the first match
            // wins; null comes back once the top of the hierarchy has been passed.
            if (p_object == null) return null;
 
            var comp = p_object.GetComponent<T>();;

            if (comp != null)
                return comp;
     
            if (p_object.parent == null)
                return null;
     
            return FindInParents<T>(p_object.parent);
        }
    }
}
