/*
 * Finds every loaded component of a type, or every GameObject, including inactive ones, through
 * Resources.FindObjectsOfTypeAll, and drops objects whose hide flags equal one of two values.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Utilities
{
    public class GameObjectTools {

        public static IEnumerable<T> FindObjectsOfTypeIncludeDisabled<T>() where T : Component {
            return (Resources.FindObjectsOfTypeAll(typeof(T)) as T[]).Where(obj => {
                // The flags are compared for equality, so only objects whose flags are exactly
                // NotEditable or exactly HideAndDontSave are skipped; any other combination of
                // flags is kept.
                if (obj.gameObject.hideFlags == HideFlags.NotEditable || obj.gameObject.hideFlags == HideFlags.HideAndDontSave)
                    return false;
                return true;
            });
        }

        public static IEnumerable<GameObject> GetAllGameObjectsIncludeDisabled() {
            return (Resources.FindObjectsOfTypeAll(typeof(GameObject)) as GameObject[]).Where(obj => {
                if (obj.hideFlags == HideFlags.NotEditable || obj.gameObject.hideFlags == HideFlags.HideAndDontSave)
                    return false;
                return true;
            });
        }
    }
}
