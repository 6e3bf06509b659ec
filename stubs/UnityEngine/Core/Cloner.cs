// Stand-in for the engine's object cloning behind UnityEngine.Object.Instantiate (engine API).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

namespace UnityEngine
{
    /// <summary>
    /// Copies what the engine serializes. Game classes: public and [SerializeField] fields (not static, readonly or [NonSerialized])
    /// of serializable types: primitives, enums, strings, engine objects, [Serializable] classes and structs, arrays and List&lt;T&gt;
    /// of those, copied deep. The engine's own classes (Material, Camera, RectTransform...): all their fields, delegates aside.
    /// References to objects inside the cloned hierarchy point to the clone's counterparts; others are kept.
    /// </summary>
    internal static class Cloner
    {
        static readonly Assembly Engine = typeof(Object).Assembly, CoreLib = typeof(object).Assembly;

        internal static Object Clone(Object original, Transform parent, bool worldPositionStays)
        {
            if ((object)original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                var copy = (Object)Create(original.GetType());
                map[original] = copy;
                CopyFields(original, copy, map);
                copy.name = original.name + "(Clone)";
                copy.hideFlags = original.hideFlags;
                if (copy is ScriptableObject so) PlayerLoop.WakeAsset(so);
                return copy;
            }

            GameObject root;
            var previous = SceneManager.s_Target;
            SceneManager.s_Target = SceneManager.s_Assets;
            try { root = CopyTree(source, map); }
            finally { SceneManager.s_Target = previous; }
            foreach (var pair in new List<KeyValuePair<object, object>>(map))
                if (pair.Key is Component c) CopyFields(c, pair.Value, map);
            foreach (var copy in map.Values)
                if (copy is Animator animator) animator.runtimeAnimatorController = animator.runtimeAnimatorController; // its graph joins the frames
            root.name = source.name + "(Clone)";

            Transform to = root.transform, from = source.transform;
            if (parent != null)
            {
                if (worldPositionStays) { to.m_LocalPosition = from.position; to.m_LocalRotation = from.rotation; to.m_LocalScale = from.lossyScale; }
                to.SetParent(parent, worldPositionStays);
            }
            else
            {
                to.m_LocalPosition = from.position;
                to.m_LocalRotation = from.rotation;
                SceneManager.Move(root, SceneManager.CreationTarget);
            }
            return original is GameObject ? root : (Object)map[original];
        }

        /// <summary>The objects and components, made outside every scene so that no message runs before the fields are copied.</summary>
        static GameObject CopyTree(GameObject source, Dictionary<object, object> map)
        {
            var from = source.transform;
            var go = new GameObject(source.name, from.GetType()) { layer = source.layer, tag = source.tag, hideFlags = source.hideFlags };
            go.m_ActiveSelf = source.m_ActiveSelf;
            var to = go.transform;
            to.m_LocalPosition = from.m_LocalPosition; to.m_LocalRotation = from.m_LocalRotation; to.m_LocalScale = from.m_LocalScale;
            map[source] = go;
            map[from] = to;
            for (int i = 1; i < source.m_Components.Count; i++)
            {
                var c = (Component)Create(source.m_Components[i].GetType());
                go.Attach(c);
                map[source.m_Components[i]] = c;
            }
            foreach (var child in from.m_Children) CopyTree(child.gameObject, map).transform.SetParent(to, false);
            return go;
        }

        static object Create(Type type)
        {
            if (type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(type, true);
            var o = RuntimeHelpers.GetUninitializedObject(type);
            (o as Object)?.Register();
            return o;
        }

        static bool IsBase(Type t) => t == typeof(object) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour)
            || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject) || t == typeof(Transform);

        static void CopyFields(object source, object copy, Dictionary<object, object> map)
        {
            (source as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            for (var t = source.GetType(); t != null && !IsBase(t); t = t.BaseType)
            {
                bool engine = t.Assembly == Engine;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // An event's listeners on objects of the clone stand for the engine's persistent ones: the clone's own get them.
                    if (engine && f.GetValue(source) is List<Delegate> calls)
                        foreach (var d in calls)
                            if (d.Target != null && map.TryGetValue(d.Target, out var target)) ((List<Delegate>)f.GetValue(copy)).Add(Delegate.CreateDelegate(d.GetType(), target, d.Method));
                    if (engine ? HoldsDelegates(f.FieldType)
                        : f.IsInitOnly || f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || !Serializable(f.FieldType)) continue;
                    f.SetValue(copy, CopyValue(f.GetValue(source), map));
                }
            }
            if (source is Behaviour b) ((Behaviour)copy).m_Enabled = b.m_Enabled;
            (copy as ISerializationCallbackReceiver)?.OnAfterDeserialize();
        }

        /// <summary>
        /// What the engine's serializer gives a new script object: every serialized array, List&lt;T&gt; and [Serializable] class field
        /// left null becomes empty (classes nested up to the engine's depth limit).
        /// </summary>
        internal static void FillSerialized(object target, int depth = 0)
        {
            for (var t = target.GetType(); t != null && !IsBase(t) && t.Assembly != Engine; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || !Serializable(f.FieldType)
                        || f.FieldType.IsValueType || f.FieldType == typeof(string) || typeof(Object).IsAssignableFrom(f.FieldType) || f.GetValue(target) != null) continue;
                    if (f.FieldType.IsArray) f.SetValue(target, Array.CreateInstance(f.FieldType.GetElementType(), 0));
                    else if (IsList(f.FieldType)) f.SetValue(target, Activator.CreateInstance(f.FieldType));
                    else if (depth < 7 && f.FieldType.GetConstructor(Type.EmptyTypes) != null)
                    {
                        var value = Activator.CreateInstance(f.FieldType);
                        FillSerialized(value, depth + 1);
                        f.SetValue(target, value);
                    }
                }
        }

        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        static Type Element(Type t) => t.IsArray ? t.GetElementType() : IsList(t) ? t.GetGenericArguments()[0] : null;
        static bool HoldsDelegates(Type t) => typeof(Delegate).IsAssignableFrom(t) || (Element(t) != null && typeof(Delegate).IsAssignableFrom(Element(t)));

        static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            var element = Element(t);
            if (element != null) return (!t.IsArray || t.GetArrayRank() == 1) && Element(element) == null && Serializable(element);
            if (t.IsAbstract || t.IsInterface || t.ContainsGenericParameters || typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.Assembly == Engine) return t.IsValueType || t.IsDefined(typeof(SerializableAttribute), false);
            return t.Assembly != CoreLib && t.IsDefined(typeof(SerializableAttribute), false);
        }

        static object CopyValue(object value, Dictionary<object, object> map)
        {
            // A struct is returned as it stands, so arrays, lists and class objects in its fields
            // stay shared with the original, unlike Unity, where the clone's serialized struct
            // gets its own.
            if (value == null || value is string || value.GetType().IsValueType || value is Delegate) return value;
            if (map.TryGetValue(value, out var mapped)) return mapped;
            if (value is Object) return value;
            var type = value.GetType();
            if (value is Array array)
            {
                var copy = Array.CreateInstance(type.GetElementType(), array.Length);
                map[value] = copy;
                for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map), i);
                return copy;
            }
            if (value is IList list && IsList(type))
            {
                var copy = (IList)Activator.CreateInstance(type);
                map[value] = copy;
                foreach (var item in list) copy.Add(CopyValue(item, map));
                return copy;
            }
            if (value is IDictionary dictionary && type.IsGenericType)
            {
                var copy = (IDictionary)Activator.CreateInstance(type);
                map[value] = copy;
                foreach (DictionaryEntry e in dictionary) copy[CopyValue(e.Key, map)] = CopyValue(e.Value, map);
                return copy;
            }
            if (type.Assembly == CoreLib) return value;
            var obj = Create(type);
            // Recording the copy keeps one class object that two fields share as one object in the
            // clone, unlike Unity, whose serializer stores such objects inline and gives each
            // field its own copy.
            map[value] = obj;
            CopyFields(value, obj, map);
            return obj;
        }
    }
}
