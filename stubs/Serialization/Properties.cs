// Stand-in for Unity's Unity.Properties package: only the attribute, path and converter delegate the game uses.
using System;

namespace Unity.Properties
{
    // Marks a field or property (of any access) as a member Unity.Serialization writes.
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class CreatePropertyAttribute : Attribute { }

    public readonly struct PropertyPath
    {
        readonly string _path;

        // null is allowed and means the empty path.
        public PropertyPath(string path) => _path = path;
        public override string ToString() => _path ?? "";
    }

    public delegate TDestination TypeConverter<TSource, TDestination>(ref TSource value);
}
