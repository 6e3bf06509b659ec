/*
 * A bool becomes SUCCESS or FAILED; Cast does a direct cast that throws on a type mismatch, while
 * As returns null instead.
 */
using UnityEngine;

namespace Branevia.HorizonChase.Assets.Scripts.Utils
{
    public static class BoolExtensions
    {
        public static string Pretty(this bool val)
        {
            return val ? "SUCCESS" : "FAILED";
        }

        public static T Cast<T>(this object val)
        {
            return (T) val;
        }

        public static T As<T>(this object val) where T : class
        {
            return val as T;
        }
    }
}
