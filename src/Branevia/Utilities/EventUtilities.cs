/*
 * Reflection helpers that find the delegate field behind an event by name and then read or clear
 * its handlers. GetField checks the type and then each base type for an instance field with that
 * name whose type is a delegate. TryGetInvocationList and ClearInvocationList build on GetField,
 * and GetInvocationList turns a failed lookup into InvalidOperationException.
 */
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
            // success records only that the field was found. An event with no subscribers still
            // reports success but returns null, so callers must check the array as well as the
            // flag.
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

            // Removes all handlers by setting the delegate field to null, which works for any
            // delegate type.
            field.SetValue(obj, null);
            // false comes only from a failed field lookup; null arguments throw instead of
            // returning false.
            return (true);
        }

        private static FieldInfo GetField(string eventName, Type type) {
            // FlattenHierarchy does not reach private fields of base types, so each base type
            // is searched in turn.
            FieldInfo field = null;
            // The loop stops at the first type that has a field with the name, so a field in a
            // derived class hides a same-named field in a base class.
            for (Type t = type; field == null && t != null; t = t.BaseType)
                field = t.GetField(eventName, BindingFlags.Instance |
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
            // This covers concrete delegate types such as Action or EventHandler, which derive
            // from MulticastDelegate. If the first field found has any other type, the result is
            // null and no base class is searched further.
            if (field.FieldType.IsSubclassOf(typeof(MulticastDelegate))) {
                return field;
            }
            // not an event field
            return null;
        }
    }
}
