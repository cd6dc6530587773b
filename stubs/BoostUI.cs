// Stand-in for BoostUI, a small screen library that no registry serves: screens found and bound by
// [ElementName], shown and hidden with events around it, and a coroutine runner.
using System;
using System.Collections;
using System.Reflection;
using UnityEngine;
using UnityEngine.UIElements;

namespace BoostUI
{
    /// <summary>
    /// On a screen class: its root element's name. On a property: the element to bind, by the
    /// given name or else the property's own name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property)]
    public class ElementNameAttribute : Attribute
    {
        public ElementNameAttribute(string name = null)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public class UIScreenOptions
    {
        public UIDocument Document { get; set; }
    }

    public class UIScreen
    {
        public UIScreen(UIScreenOptions options)
        {
            var rootName = GetType().GetCustomAttribute<ElementNameAttribute>().Name;
            ScreenRootElement = options.Document.rootVisualElement.Q(rootName) ??
                                throw new ArgumentException($"No screen root element named {rootName}");
            foreach (var property in GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                var attribute = property.GetCustomAttribute<ElementNameAttribute>();
                if (attribute == null)
                    continue;
                var elementName = attribute.Name ?? property.Name;
                var element = ScreenRootElement.Q(elementName) ??
                              throw new ArgumentException($"No element named {elementName} under {rootName}");
                property.SetValue(this, element);
            }
            ScreenRootElement.style.display = DisplayStyle.None;
        }

        public VisualElement ScreenRootElement { get; }

        public event EventHandler OnBeforeShowEvent;
        public event EventHandler OnAfterShowEvent;
        public event EventHandler OnBeforeHideEvent;

        public void Show()
        {
            OnBeforeShowEvent?.Invoke(this, EventArgs.Empty);
            ScreenRootElement.style.display = DisplayStyle.Flex;
            OnAfterShowEvent?.Invoke(this, EventArgs.Empty);
        }

        public void Hide()
        {
            OnBeforeHideEvent?.Invoke(this, EventArgs.Empty);
            ScreenRootElement.style.display = DisplayStyle.None;
        }
    }

    /// <summary>
    /// Runs coroutines for plain classes on the MonoBehaviour given to Initialize.
    /// </summary>
    public static class Coroutines
    {
        private static MonoBehaviour _runner;

        public static void Initialize(MonoBehaviour runner)
        {
            _runner = runner;
        }

        public static Coroutine StartCoroutine(IEnumerator routine) => _runner.StartCoroutine(routine);
    }
}
