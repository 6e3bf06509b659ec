using System;
using System.Reflection;

namespace Branevia.Utilities {
    public static class EventUtilities {
        public static Delegate[] GetInvocationList(string eventName, object obj) {
            bool success;
            Delegate[] eventHandlers = TryGetInvocationList(eventName, obj, out success);
            if (success) {
                return eventHandlers;
            } else {
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// success is true when a delegate field exists, even if no handlers are attached, in which
        /// case null is returned.
        /// </summary>
        public static Delegate[] TryGetInvocationList(string eventName, object obj, out bool success) {
            success = false;
            if (obj == null) {
                throw new ArgumentNullException("obj");
            }
            if (eventName == null) {
                throw new ArgumentNullException("eventName");
            }

            FieldInfo field = GetField(eventName, obj.GetType());
            if (field == null) {
                return null;
            }
            success = true;
            var eventHandlers = field.GetValue(obj) as MulticastDelegate;
            if (eventHandlers == null) {
                return null;
            }
            return eventHandlers.GetInvocationList();
        }

        public static bool ClearInvocationList(string eventName, object obj) {
            if (obj == null) {
                throw new ArgumentNullException("obj");
            }
            if (eventName == null) {
                throw new ArgumentNullException("eventName");
            }

            FieldInfo field = GetField(eventName, obj.GetType());
            if (field == null) {
                return false;
            }

            // Replaces the handlers with an empty Action. SetValue throws if the field's delegate
            // type is not Action.
            Action c = () => { };
            field.SetValue(obj,c);
            return (true);
        }

        private static FieldInfo GetField(string eventName, Type type) {
            // Events declared on base classes are not found, because FlattenHierarchy does not
            // reach private fields of base types.
            FieldInfo field = type.GetField(eventName, BindingFlags.Instance |
                                                     BindingFlags.Public |
                                                     BindingFlags.NonPublic |
                                                     BindingFlags.FlattenHierarchy);
            if (field == null) {
                return null;
            }

            // Now check if this is really an event field and not some other
            // private field.
            if (field.FieldType == typeof(MulticastDelegate)) {
                return field;
            }
            if (field.FieldType.IsSubclassOf(typeof(MulticastDelegate))) {
                return field;
            }
            // not an event field
            return null;
        }
    }
}
