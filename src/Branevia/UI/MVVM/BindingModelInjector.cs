/*
 * Builds, by reflection, the list of bindable members of a type: public instance fields and
 * non-indexed properties, followed recursively into their own types under dotted prefixes. Results
 * are cached per type and sorted by full name on the root call. A static stack of the types in
 * progress stops cycles.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using Branevia.UI.MVVM.Attributes;

namespace Branevia.UI.MVVM
{
    public class BindingModelInjector
    {
        /// <summary>
        /// Holds only the types on the current recursion path, not every type seen, so a type
        /// reached through two members is walked twice; LevelData's two XpData fields each produce
        /// their own children.
        /// </summary>
        private static readonly Stack<Type> _recursedTypes = new Stack<Type>();
        /// <summary>
        /// Matched case-insensitively against the start of the type's full name, so "Unity" also
        /// covers UnityEngine types.
        /// </summary>
        public static readonly string[] DontRecurseNamespacePrefixes = {
            "Unity",
            "System.Collections.Generic.Dictionary",
            "Facebook",
            "System.Action"
        };

        private static readonly Dictionary<Type, ReadOnlyCollection<InjectedPropertyBinding>> _injectedPropertyBindingsCache = new Dictionary<Type, ReadOnlyCollection<InjectedPropertyBinding>>();
        private const BindingFlags _bindingFlags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy;

        public static ReadOnlyCollection<InjectedPropertyBinding> GetInjectedPropertyBindingsForType(Type type)
        {
            ReadOnlyCollection<InjectedPropertyBinding> bindings;

            // Later calls for the same type return the same read-only list without reflecting
            // again.
            if (_injectedPropertyBindingsCache.TryGetValue(type, out bindings))
            {
                return bindings;
            }

            bindings = new ReadOnlyCollection<InjectedPropertyBinding>(GetInjectedPropertyBindingsForType(type, string.Empty, null));
            _injectedPropertyBindingsCache[type] = bindings;

            return bindings;
        }

        private static List<InjectedPropertyBinding> GetInjectedPropertyBindingsForType(Type type, string prefix, List<InjectedPropertyBinding> result)
        {
            bool isRootCall = false;
            if (result == null)
            {
                isRootCall = true;
                result = new List<InjectedPropertyBinding>();
            }

            // A type with a field of its own type adds that field once and does not descend into
            // it again.
            if (type == null || _recursedTypes.Contains(type))
            {
                return result;
            }

            if (DontRecurseNamespacePrefixes.Any(namespacePrefix => type.FullName.StartsWith(namespacePrefix, StringComparison.OrdinalIgnoreCase)))
            {
                return result;
            }

            if (type.GetCustomAttributes(typeof(ExcludeFromBindingAttribute), true).Length > 0)
            {
                return result;
            }

            _recursedTypes.Push(type);

            foreach (FieldInfo field in type.GetFields(_bindingFlags))
            {
                if (field.GetCustomAttributes(typeof(ExcludeFromBindingAttribute), true).Length > 0)
                {
                    continue;
                }

#pragma warning disable 618
                if (field.GetCustomAttributes(typeof(ObsoleteAttribute), true).Length > 0)
#pragma warning restore 618
                {
                    continue;
                }

                // The member is added before its type is checked, so a field whose type is
                // excluded or skipped still appears, only without children.
                result.Add(new InjectedPropertyBinding(field, prefix));

                // Example: a string field Name adds "Name" here, and the walk into System.String
                // then adds its non-indexed Length property under the prefix "Name.".
                GetInjectedPropertyBindingsForType(field.FieldType, prefix + field.Name + ".", result);
            }

            foreach (PropertyInfo propertyInfo in type.GetProperties(_bindingFlags))
            {
                // Indexers such as String's Chars need arguments to read, so they are left out.
                if (propertyInfo.GetIndexParameters().Length > 0)
                {
                    continue;
                }

                if (propertyInfo.GetCustomAttributes(typeof(ExcludeFromBindingAttribute), true).Length > 0)
                {
                    continue;
                }

#pragma warning disable 618
                if (propertyInfo.GetCustomAttributes(typeof(ObsoleteAttribute), true).Length > 0)
#pragma warning restore 618
                {
                    continue;
                }

                result.Add(new InjectedPropertyBinding(propertyInfo, prefix));

                GetInjectedPropertyBindingsForType(propertyInfo.PropertyType, prefix + propertyInfo.Name + ".", result);
            }

            _recursedTypes.Pop();

            if (isRootCall)
            {
                // Sort to guarantee the lists are in the same order on all devices/platforms/compilers/etc
                // This might take a bit of time, but it's only called once for each unique binding type
                result = result.OrderBy(x => x.FullName).ToList();
            }

            return result;
        }
    }
}
