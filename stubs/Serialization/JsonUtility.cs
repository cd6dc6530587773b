// Stand-in for Unity's JsonUtility: fields-only JSON (public, not [NonSerialized]) over System.Text.Json.
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    public static class JsonUtility
    {
        static readonly Func<MemberInfo, bool> _isSerialized = m => m is FieldInfo f
            && f.IsPublic && !f.IsDefined(typeof(NonSerializedAttribute));
        static readonly JsonSerializerOptions _compact = MemberJson.Create(_isSerialized, false);
        static readonly JsonSerializerOptions _pretty = MemberJson.Create(_isSerialized, true);

        // Unity returns an empty string for null rather than "null".
        public static string ToJson(object obj, bool prettyPrint) =>
            obj == null ? "" : JsonSerializer.Serialize(obj, obj.GetType(), prettyPrint ? _pretty : _compact);

        public static T FromJson<T>(string json) => MemberJson.Read<T>(json, typeof(T), _compact);

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            using JsonDocument doc = JsonDocument.Parse(json);
            foreach (JsonPropertyInfo field in _compact.GetTypeInfo(objectToOverwrite.GetType()).Properties)
            {
                // Only keys present in the JSON are assigned; other fields keep their current values.
                if (field.Set != null && doc.RootElement.TryGetProperty(field.Name, out JsonElement value))
                {
                    field.Set(objectToOverwrite, value.Deserialize(field.PropertyType, _compact));
                }
            }
        }
    }

    // Shared by JsonUtility and Unity.Serialization.Json: object contracts list exactly the members a predicate accepts.
    internal static class MemberJson
    {
        public static JsonSerializerOptions Create(Func<MemberInfo, bool> include, bool indented) => new JsonSerializerOptions
        {
            TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { info => Restrict(info, include) } },
            WriteIndented = indented,
            NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
        };

        // A bare null gives null/default, which STJ refuses for value types.
        public static T Read<T>(string json, Type type, JsonSerializerOptions options) =>
            json.Trim() != "null" && JsonSerializer.Deserialize(json, type, options) is T value ? value : default;

        static void Restrict(JsonTypeInfo info, Func<MemberInfo, bool> include)
        {
            Type type = info.Type;
            if (info.Kind == JsonTypeInfoKind.Object)
            {
                info.Properties.Clear();
                AddMembers(info, type, include);
                // STJ only builds types with a public parameterless ctor; Unity builds the rest too.
                if (info.CreateObject == null && !type.IsAbstract)
                {
                    bool hasCtor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null;
                    info.CreateObject = () => hasCtor ? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type);
                }
            }
        }

        // Base classes first, one level at a time so each level's private members are seen too.
        static void AddMembers(JsonTypeInfo info, Type type, Func<MemberInfo, bool> include)
        {
            if (type == null || type == typeof(object) || type == typeof(ValueType))
            {
                return;
            }
            AddMembers(info, type.BaseType, include);
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            foreach (FieldInfo f in type.GetFields(flags))
            {
                if (!f.IsInitOnly && include(f))
                {
                    Add(info, f.Name, f.FieldType, f.GetValue, f.SetValue);
                }
            }
            foreach (PropertyInfo p in type.GetProperties(flags))
            {
                if (p.GetMethod != null && p.GetIndexParameters().Length == 0 && include(p))
                {
                    Add(info, p.Name, p.PropertyType, p.GetValue, p.SetMethod == null ? null : p.SetValue);
                }
            }
        }

        // Set receives the boxed instance for structs, so FieldInfo.SetValue mutates the box STJ later unboxes.
        static void Add(JsonTypeInfo info, string name, Type type, Func<object, object> get, Action<object, object> set)
        {
            JsonPropertyInfo property = info.CreateJsonPropertyInfo(type, name);
            property.Get = get;
            property.Set = set;
            info.Properties.Add(property);
        }
    }
}
