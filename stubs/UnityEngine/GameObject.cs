// Stand-in for UnityEngine.GameObject: components, activation (Awake once, OnEnable, OnDisable) and
// the hierarchy clone that Object.Instantiate makes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private bool _activeSelf = true;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            Attach(transform);
            Scene.objects.Add(this);
        }

        public Transform transform { get; }

        public bool activeSelf => _activeSelf;

        public bool activeInHierarchy => _activeSelf && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// A prefab: it, or an object above it, is flagged DontSave. It gets no messages and is never found.
        /// </summary>
        internal bool IsAsset => hideFlags.HasFlag(HideFlags.DontSave) ||
                                 (!(transform.parent is null) && transform.parent.gameObject.IsAsset);

        /// <summary>
        /// In the scene and active: its behaviours get messages.
        /// </summary>
        internal bool Live => !destroyed && activeInHierarchy && !IsAsset;

        private void Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
        }

        public T AddComponent<T>() where T : Component
        {
            var component = (T)Activator.CreateInstance(typeof(T), true);
            Attach(component);
            if (component is MonoBehaviour behaviour && Live)
                behaviour.Activate();
            return component;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public T GetComponentInChildren<T>()
        {
            var own = GetComponent<T>();
            if (own != null)
                return own;
            foreach (var child in transform.children)
            {
                if (!child.gameObject.activeInHierarchy)
                    continue;
                var found = child.gameObject.GetComponentInChildren<T>();
                if (found != null)
                    return found;
            }
            return default;
        }

        public void SetActive(bool value)
        {
            if (_activeSelf == value)
                return;
            var wasActive = activeInHierarchy;
            if (wasActive && !value && !IsAsset)
                SendDeactivation();
            _activeSelf = value;
            if (!wasActive && Live)
                SendActivation();
        }

        internal IEnumerable<GameObject> Subtree()
        {
            yield return this;
            foreach (var child in transform.children.ToArray())
            foreach (var go in child.gameObject.Subtree())
                yield return go;
        }

        private IEnumerable<MonoBehaviour> ActiveBehaviours() =>
            Subtree().Where(go => go.activeInHierarchy).SelectMany(go => go.components.OfType<MonoBehaviour>().ToArray());

        internal void SendActivation()
        {
            foreach (var behaviour in ActiveBehaviours().ToArray())
                behaviour.Activate();
        }

        /// <summary>
        /// Sent while the subtree is still active: OnDisable to enabled behaviours, and every
        /// coroutine of theirs stops.
        /// </summary>
        internal void SendDeactivation()
        {
            foreach (var behaviour in ActiveBehaviours().ToArray())
            {
                if (behaviour.enabled)
                    Messages.Send(behaviour, "OnDisable");
                behaviour.StopAllCoroutines();
            }
        }

        /// <summary>
        /// Copies this hierarchy under parent: each component memberwise, pointed at its clone.
        /// No messages are sent here; Instantiate sends them once the whole clone exists.
        /// </summary>
        internal GameObject Clone(Transform parent)
        {
            var clone = new GameObject(name) { hideFlags = hideFlags, _activeSelf = _activeSelf };
            clone.transform.SetParent(parent, false);
            clone.transform.localPosition = transform.localPosition;
            clone.transform.localScale = transform.localScale;
            clone.transform.eulerAngles = transform.eulerAngles;
            foreach (var component in components.Where(c => !(c is Transform)))
                clone.Attach(component.CloneFor(clone));
            foreach (var child in transform.children.ToArray())
                child.gameObject.Clone(clone.transform);
            return clone;
        }
    }
}
