// Stand-in for UI Toolkit's controls (Label, Button, TextField, ListView) and UIDocument.
using System;
using System.Collections;

namespace UnityEngine.UIElements
{
    public class TextElement : VisualElement
    {
        public string text { get; set; }
    }

    public class Label : TextElement
    {
    }

    public class Button : TextElement
    {
        public override bool focusable { get; set; } = true;

        public event Action clicked;

        internal void Click() => clicked?.Invoke();
    }

    public class TextSelection
    {
        public Color cursorColor { get; set; } = Color.white;
    }

    public class TextField : VisualElement
    {
        public override bool focusable { get; set; } = true;
        public string value { get; set; } = "";
        public TextSelection textSelection { get; } = new TextSelection();
    }

    public class ListView : VisualElement
    {
        private IList _itemsSource;

        internal VisualTreeAsset itemTemplate;

        /// <summary>
        /// Setting it rebuilds the items: one per element from the item template, that element as
        /// the item's dataSource.
        /// </summary>
        public IList itemsSource
        {
            get => _itemsSource;
            set
            {
                _itemsSource = value;
                Clear();
                if (value == null || itemTemplate == null)
                    return;
                // Every element gets its own item, built at once, and no item is reused. Unity's
                // ListView virtualizes, building and recycling only the rows in view.
                foreach (var element in value)
                {
                    var item = itemTemplate.Instantiate();
                    item.dataSource = element;
                    Add(item);
                }
            }
        }
    }

    public class UIDocument : MonoBehaviour
    {
        private VisualElement _root;

        public VisualTreeAsset visualTreeAsset;

        public VisualElement rootVisualElement => _root ??= visualTreeAsset.Instantiate();
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class UxmlElementAttribute : Attribute
    {
    }
}
