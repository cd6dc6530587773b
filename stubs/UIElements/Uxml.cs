// Stand-in for UI Toolkit's VisualTreeAsset: loads a .uxml file in Unity's syntax, for the subset the
// views use (elements by type, name, text, focusable, style, item-template, data bindings).
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace UnityEngine.UIElements
{
    public class VisualTreeAsset : Object
    {
        private XElement _root;
        private string _folder;

        public static VisualTreeAsset Load(string path) => new VisualTreeAsset
        {
            _root = XDocument.Load(path).Root,
            _folder = Path.GetDirectoryName(Path.GetFullPath(path)),
            name = Path.GetFileNameWithoutExtension(path)
        };

        public VisualElement Instantiate()
        {
            // This returns a plain VisualElement named after the file. Unity returns a
            // TemplateContainer.
            var container = new VisualElement { name = name };
            foreach (var child in _root.Elements())
                container.Add(Build(child));
            return container;
        }

        private VisualElement Build(XElement node)
        {
            var typeName = node.Name.LocalName;
            var type = typeof(VisualElement).Assembly.GetType("UnityEngine.UIElements." + typeName) ??
                       AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName)).FirstOrDefault(t => t != null) ??
                       throw new InvalidDataException($"Unknown UXML element {typeName}");
            var element = (VisualElement)Activator.CreateInstance(type);
            foreach (var attribute in node.Attributes())
            {
                var value = attribute.Value;
                switch (attribute.Name.LocalName)
                {
                    case "name":
                        element.name = value;
                        break;
                    case "text":
                        ((TextElement)element).text = value;
                        break;
                    case "focusable":
                        element.focusable = bool.Parse(value);
                        break;
                    case "item-template":
                        ((ListView)element).itemTemplate = Load(Path.Combine(_folder, value));
                        break;
                    case "style":
                        ApplyStyle(element.style, value);
                        break;
                }
            }
            foreach (var child in node.Elements())
            {
                if (child.Name.LocalName == "Bindings")
                {
                    element.bindings.AddRange(child.Elements().Select(b => new DataBinding(
                        (string)b.Attribute("property"),
                        (string)b.Attribute("data-source-path"),
                        (string)b.Attribute("source-to-ui-converters"))));
                }
                else
                {
                    element.Add(Build(child));
                }
            }
            return element;
        }

        private static void ApplyStyle(Style style, string text)
        {
            foreach (var declaration in text.Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = declaration.Split(':');
                var value = parts[1].Trim();
                // Only display and flex-direction are read, and any other declaration is ignored.
                // Unity applies every inline style property.
                switch (parts[0].Trim())
                {
                    case "display":
                        style.display = value == "none" ? DisplayStyle.None : DisplayStyle.Flex;
                        break;
                    case "flex-direction":
                        style.flexDirection = Enum.Parse<FlexDirection>(value.Replace("-", ""), true);
                        break;
                }
            }
        }
    }
}
