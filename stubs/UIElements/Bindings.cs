// Stand-in for UI Toolkit's data bindings and converter groups: each frame a binding reads its path
// from the nearest data source and writes the element's property, through its converter group.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Unity.Properties;

namespace UnityEngine.UIElements
{
    public class ConverterGroup
    {
        private readonly Dictionary<(Type, Type), Delegate> _converters = new Dictionary<(Type, Type), Delegate>();

        public ConverterGroup(string id)
        {
            this.id = id;
        }

        public string id { get; }

        public void AddConverter<TSource, TDestination>(TypeConverter<TSource, TDestination> converter)
        {
            _converters[(typeof(TSource), typeof(TDestination))] = converter;
        }

        internal bool TryConvert(object value, Type destination, out object result)
        {
            result = null;
            if (value == null || !_converters.TryGetValue((value.GetType(), destination), out var converter))
                return false;
            result = converter.DynamicInvoke(value);
            return true;
        }
    }

    public static class ConverterGroups
    {
        internal static readonly Dictionary<string, ConverterGroup> groups = new Dictionary<string, ConverterGroup>();

        public static void RegisterConverterGroup(ConverterGroup converterGroup)
        {
            groups[converterGroup.id] = converterGroup;
        }
    }

    internal class DataBinding
    {
        private const BindingFlags AnyMember = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        private readonly string _property;
        private readonly string _path;
        private readonly string _converters;

        internal DataBinding(string property, string path, string converters)
        {
            _property = property;
            _path = path;
            _converters = converters;
        }

        /// <summary>
        /// Updates every binding in the tree, parents first, so a ListView's new items bind in the
        /// same pass.
        /// </summary>
        internal static void UpdateAll(VisualElement root)
        {
            foreach (var element in root.Descendants())
            foreach (var binding in element.bindings)
                binding.Update(element);
        }

        private void Update(VisualElement element)
        {
            // The source is the nearest dataSource up the tree; the path joins the dataSourcePath
            // values from there down, then this binding's own.
            var segments = new List<string> { _path };
            var holder = element;
            for (; holder != null; holder = holder.parent)
            {
                segments.Insert(0, holder.dataSourcePath.ToString());
                if (holder.dataSource != null)
                    break;
            }
            if (holder == null)
                return;
            var path = string.Join(".", segments.Where(s => !string.IsNullOrEmpty(s)));
            if (!TryRead(holder.dataSource, path, out var value))
                return;

            var targetPath = _property.Split('.');
            object target = element;
            for (var i = 0; i < targetPath.Length - 1; i++)
                target = Member(target.GetType(), targetPath[i]).GetValue(target);
            var member = Member(target.GetType(), targetPath[^1]);
            var type = member.Type;
            // A value that no converter in the group handles and that is not of the member's type
            // is written as its text when the member is a string, and as null otherwise. Unity
            // instead reports the binding as failed and leaves the element unchanged.
            if (_converters != null && ConverterGroups.groups.TryGetValue(_converters, out var group) &&
                group.TryConvert(value, type, out var converted))
                value = converted;
            else if (value != null && !type.IsInstanceOfType(value))
                value = type == typeof(string) ? value.ToString() : null;
            if (!Equals(member.GetValue(target), value))
                member.SetValue(target, value);
        }

        private static bool TryRead(object source, string path, out object value)
        {
            value = source;
            foreach (var part in path.Split('.', StringSplitOptions.RemoveEmptyEntries))
            {
                var member = value == null ? null : Member(value.GetType(), part);
                if (member == null)
                    return false;
                value = member.GetValue(value);
            }
            return true;
        }

        /// <summary>
        /// A field or property of any access, as Unity.Properties sees [CreateProperty] members.
        /// </summary>
        private static Accessor Member(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var property = t.GetProperty(name, AnyMember | BindingFlags.DeclaredOnly);
                if (property != null)
                    return new Accessor(property.PropertyType, property.GetValue, property.SetValue);
                var field = t.GetField(name, AnyMember | BindingFlags.DeclaredOnly);
                if (field != null)
                    return new Accessor(field.FieldType, field.GetValue, field.SetValue);
            }
            return null;
        }

        private record Accessor(Type Type, Func<object, object> GetValue, Action<object, object> SetValue);
    }
}
