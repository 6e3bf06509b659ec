// Stand-in for UnityEngine's JsonUtility and ISerializationCallbackReceiver (engine API), applying the engine's serialization rules over Newtonsoft.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }

    /// <summary>
    /// The engine's rules: public and [SerializeField] instance fields (not static, readonly or [NonSerialized]; no properties) of
    /// primitive, string, enum (as int), [Serializable] class/struct, engine struct, 1-D array or List of those (no nested collections).
    /// Engine object references are written as {"instanceID":n} and read back as the live object with that id.
    /// Strings, arrays and lists are never null after reading.
    /// </summary>
    public static class JsonUtility
    {
        static readonly JsonSerializer Serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new EngineRules(), ObjectCreationHandling = ObjectCreationHandling.Replace,
            NullValueHandling = NullValueHandling.Ignore, ReferenceLoopHandling = ReferenceLoopHandling.Ignore
        });

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var text = new StringWriter(CultureInfo.InvariantCulture);
            using (var writer = new JsonTextWriter(text) { Formatting = prettyPrint ? Formatting.Indented : Formatting.None, Indentation = 4 })
                Serializer.Serialize(writer, obj);
            return text.ToString();
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (typeof(Object).IsAssignableFrom(type))
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            return Parse(json, reader => Serializer.Deserialize(reader, type));
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
            if (string.IsNullOrEmpty(json)) return;
            Parse(json, reader => { Serializer.Populate(reader, objectToOverwrite); return null; });
        }

        static object Parse(string json, Func<JsonReader, object> read)
        {
            try { using (var reader = new JsonTextReader(new StringReader(json))) return read(reader); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
        }

        static readonly Assembly Engine = typeof(Object).Assembly;

        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        static bool IsCollection(Type t) => t.IsArray || IsList(t);
        static Type ElementOf(Type t) => t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];

        static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive) return t != typeof(IntPtr) && t != typeof(UIntPtr);
            if (t == typeof(string) || t.IsEnum || typeof(Object).IsAssignableFrom(t)) return true;
            if (IsCollection(t)) return (!t.IsArray || t.GetArrayRank() == 1) && !IsCollection(ElementOf(t)) && IsSerializable(ElementOf(t));
            if (t.IsAbstract || t.IsInterface || t.IsGenericTypeDefinition || typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.Assembly == Engine) return t.IsValueType || t.IsDefined(typeof(SerializableAttribute), false);
            return t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace ?? "").StartsWith("System");
        }

        /// <summary>Serialized fields, base class first; the engine's own object classes contribute none.</summary>
        static IEnumerable<FieldInfo> Fields(Type t)
        {
            var chain = new List<Type>();
            for (var c = t; c != null && c != typeof(object) && !(c.Assembly == Engine && typeof(Object).IsAssignableFrom(c)); c = c.BaseType) chain.Insert(0, c);
            return chain.SelectMany(c => c.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Where(f => !f.IsInitOnly && (f.Attributes & FieldAttributes.NotSerialized) == 0 && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && IsSerializable(f.FieldType))
                .GroupBy(f => f.Name).Select(g => g.Last());
        }

        static object Empty(Type t) => t == typeof(string) ? "" : t.IsArray ? Array.CreateInstance(t.GetElementType(), 0) : IsList(t) ? Activator.CreateInstance(t) : null;

        static object Create(Type t) =>
            t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);

        sealed class EngineRules : DefaultContractResolver
        {
            protected override JsonContract CreateContract(Type t) =>
                t.IsPrimitive || t == typeof(string) || t.IsEnum || IsCollection(t) || t == typeof(object) || Nullable.GetUnderlyingType(t) != null
                    ? base.CreateContract(t) : CreateObjectContract(t);

            protected override List<MemberInfo> GetSerializableMembers(Type t) => Fields(t).Cast<MemberInfo>().ToList();

            protected override JsonObjectContract CreateObjectContract(Type t)
            {
                var contract = base.CreateObjectContract(t);
                contract.OverrideCreator = null;
                contract.DefaultCreator = () => Create(t);
                contract.DefaultCreatorNonPublic = false;
                if (typeof(ISerializationCallbackReceiver).IsAssignableFrom(t))
                {
                    contract.OnSerializingCallbacks.Add((o, _) => ((ISerializationCallbackReceiver)o).OnBeforeSerialize());
                    contract.OnDeserializedCallbacks.Insert(0, (o, _) => ((ISerializationCallbackReceiver)o).OnAfterDeserialize());
                }
                var fields = Fields(t).Where(f => Empty(f.FieldType) != null).ToArray();
                if (fields.Length > 0)
                    contract.OnDeserializedCallbacks.Insert(0, (o, _) => { foreach (var f in fields) if (f.GetValue(o) == null) f.SetValue(o, Empty(f.FieldType)); });
                return contract;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var field = (FieldInfo)member;
                var property = base.CreateProperty(member, memberSerialization);
                property.PropertyName = field.Name;
                property.Readable = property.Writable = true;
                property.Ignored = false;
                property.ValueProvider = new FieldValue(field);
                if (typeof(Object).IsAssignableFrom(field.FieldType)) property.Converter = References;
                else if (IsCollection(field.FieldType) && typeof(Object).IsAssignableFrom(ElementOf(field.FieldType))) property.ItemConverter = References;
                return property;
            }
        }

        sealed class FieldValue : IValueProvider
        {
            readonly FieldInfo _field;
            public FieldValue(FieldInfo field) { _field = field; }
            public object GetValue(object target) => _field.GetValue(target) ?? Empty(_field.FieldType);
            public void SetValue(object target, object value) => _field.SetValue(target, value);
        }

        static readonly ReferenceConverter References = new ReferenceConverter();

        /// <summary>Engine object references as instance ids, the way the engine writes them; an id reads back as the live object.</summary>
        sealed class ReferenceConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType) => typeof(Object).IsAssignableFrom(objectType);

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                writer.WriteStartObject();
                writer.WritePropertyName("instanceID");
                writer.WriteValue(value is Object obj && obj != null ? obj.GetInstanceID() : 0);
                writer.WriteEndObject();
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                var token = JToken.Load(reader);
                if (token.Type == JTokenType.String) return Resources.Load((string)token, objectType); // an asset reference by its Resources path
                int id = token.Type == JTokenType.Object ? (int?)token["instanceID"] ?? 0 : 0;
                return Object.s_Live.TryGetValue(id, out var obj) && obj != null && objectType.IsInstanceOfType(obj) ? obj : null;
            }
        }
    }
}
