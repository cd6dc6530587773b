// Stand-in for Unity's Unity.Serialization package: JSON of public fields plus [CreateProperty] members, and a binary
// form that is simply those UTF-8 JSON bytes.
using System;
using System.Reflection;
using System.Text;
using System.Text.Json;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Properties;
using UnityEngine;

namespace Unity.Serialization
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class DontSerializeAttribute : Attribute { }
}

namespace Unity.Serialization.Json
{
    public struct JsonSerializationParameters
    {
        public bool Minified;
        // Ignored: it only trims Unity's own JSON dialect, which this stand-in never writes.
        public bool Simplified;
        public Type SerializedType;
    }

    public static class JsonSerialization
    {
        static readonly Func<MemberInfo, bool> _isSerialized = m => !m.IsDefined(typeof(DontSerializeAttribute))
            && (m.IsDefined(typeof(CreatePropertyAttribute)) || m is FieldInfo { IsPublic: true });
        static readonly JsonSerializerOptions _compact = MemberJson.Create(_isSerialized, false);
        static readonly JsonSerializerOptions _pretty = MemberJson.Create(_isSerialized, true);

        // Callers often pass values typed as object, so the runtime type decides the members when none is given.
        public static string ToJson<T>(T value, JsonSerializationParameters parameters = default) =>
            JsonSerializer.Serialize(value, parameters.SerializedType ?? value?.GetType() ?? typeof(T),
                parameters.Minified ? _compact : _pretty);

        public static T FromJson<T>(string json, JsonSerializationParameters parameters = default) =>
            MemberJson.Read<T>(json, parameters.SerializedType ?? typeof(T), _compact);
    }
}

namespace Unity.Serialization.Binary
{
    public static unsafe class BinarySerialization
    {
        public static void ToBinary<T>(UnsafeAppendBuffer* buffer, T value)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(Json.JsonSerialization.ToJson(value, new Json.JsonSerializationParameters { Minified = true }));
            fixed (byte* ptr = bytes)
            {
                buffer->Add(ptr, bytes.Length);
            }
        }

        // Consumes everything left in the reader.
        public static T FromBinary<T>(UnsafeAppendBuffer.Reader* reader)
        {
            string json = Encoding.UTF8.GetString(reader->Ptr + reader->Offset, reader->Size - reader->Offset);
            reader->Offset = reader->Size;
            return Json.JsonSerialization.FromJson<T>(json);
        }
    }
}
