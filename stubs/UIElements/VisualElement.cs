// Stand-in for UI Toolkit's VisualElement: the tree, Q, inline style (display, flex-direction),
// focus, data sources, event callbacks and the scheduler.
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Properties;

namespace UnityEngine.UIElements
{
    public enum DisplayStyle
    {
        Flex,
        None
    }

    public enum FlexDirection
    {
        Column,
        ColumnReverse,
        Row,
        RowReverse
    }

    public class Style
    {
        public DisplayStyle display;
        public FlexDirection flexDirection;
    }

    public class FocusController
    {
        public VisualElement focusedElement { get; internal set; }
    }

    public delegate void EventCallback<in TEventType>(TEventType evt);

    public class NavigationMoveEvent
    {
        public Vector2 move { get; internal set; }
    }

    public class VisualElement
    {
        private readonly List<VisualElement> _children = new List<VisualElement>();
        private readonly List<(Type type, Delegate callback)> _callbacks = new List<(Type, Delegate)>();
        private FocusController _focusController;
        internal readonly List<DataBinding> bindings = new List<DataBinding>();

        public string name { get; set; }
        public VisualElement parent { get; private set; }
        public Style style { get; } = new Style();
        public virtual bool focusable { get; set; }
        public object dataSource { get; set; }
        public PropertyPath dataSourcePath { get; set; }

        public IEnumerable<VisualElement> Children() => _children;

        public void Add(VisualElement child)
        {
            child.parent?._children.Remove(child);
            child.parent = this;
            _children.Add(child);
        }

        internal void Clear()
        {
            foreach (var child in _children)
                child.parent = null;
            _children.Clear();
        }

        internal VisualElement Root => parent is null ? this : parent.Root;

        /// <summary>
        /// Shown: neither it nor an element above it has display None.
        /// </summary>
        internal bool Displayed => style.display != DisplayStyle.None && (parent is null || parent.Displayed);

        /// <summary>
        /// This element and its descendants, parents first.
        /// </summary>
        internal IEnumerable<VisualElement> Descendants()
        {
            yield return this;
            foreach (var child in _children.ToArray())
            foreach (var element in child.Descendants())
                yield return element;
        }

        public T Q<T>(string name = null) where T : VisualElement =>
            Descendants().Skip(1).OfType<T>().FirstOrDefault(e => name == null || e.name == name);

        public VisualElement Q(string name) => Q<VisualElement>(name);

        /// <summary>
        /// One controller per tree, held by its top element, as a panel's is.
        /// </summary>
        public FocusController focusController => Root._focusController ??= new FocusController();

        public void Focus()
        {
            if (focusable)
                focusController.focusedElement = this;
        }

        public void RegisterCallback<TEventType>(EventCallback<TEventType> callback)
        {
            _callbacks.Add((typeof(TEventType), callback));
        }

        /// <summary>
        /// Bubbles up from this element to the root.
        /// </summary>
        internal void SendEvent(object evt)
        {
            for (var element = this; element != null; element = element.parent)
            {
                foreach (var (type, callback) in element._callbacks.ToArray())
                {
                    if (type.IsInstanceOfType(evt))
                        callback.DynamicInvoke(evt);
                }
            }
        }

        public IVisualElementScheduler schedule => new Scheduler();
    }

    public interface IVisualElementScheduler
    {
        IVisualElementScheduledItem Execute(Action timerUpdateEvent);
    }

    public interface IVisualElementScheduledItem
    {
        IVisualElementScheduledItem Every(long intervalMs);
    }

    /// <summary>
    /// Scheduled items run in the player's frame, on unscaled time; a new item runs on the next frame.
    /// </summary>
    internal class Scheduler : IVisualElementScheduler
    {
        internal static readonly List<Item> items = new List<Item>();

        public IVisualElementScheduledItem Execute(Action timerUpdateEvent)
        {
            var item = new Item { action = timerUpdateEvent, due = Time.unscaledTime };
            items.Add(item);
            return item;
        }

        internal static void Run()
        {
            foreach (var item in items.ToArray())
            {
                if (item.due > Time.unscaledTime + 1e-6)
                    continue;
                item.action();
                if (item.interval > 0)
                    item.due += item.interval;
                else
                    items.Remove(item);
            }
        }

        internal class Item : IVisualElementScheduledItem
        {
            internal Action action;
            internal double due;
            internal double interval;

            public IVisualElementScheduledItem Every(long intervalMs)
            {
                interval = intervalMs / 1000.0;
                return this;
            }
        }
    }
}
