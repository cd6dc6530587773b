// Stand-in for UnityEngine.Object: names, hide flags, Unity's "a destroyed object equals null",
// Instantiate, Destroy (at the end of the frame) and the Find calls, which never see prefabs.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        DontSaveInEditor = 4,
        NotEditable = 8,
        DontSaveInBuild = 16,
        DontUnloadUnusedAsset = 32,
        DontSave = 52,
        HideAndDontSave = 61
    }

    public enum FindObjectsInactive
    {
        Exclude,
        Include
    }

    public enum FindObjectsSortMode
    {
        None,
        InstanceID
    }

    public class Object
    {
        private string _name;
        public HideFlags hideFlags;
        internal bool destroyed;

        public virtual string name
        {
            get => _name;
            set => _name = value;
        }

        private static bool Alive(Object o) => !(o is null) && !o.destroyed;

        public static implicit operator bool(Object o) => Alive(o);

        public static bool operator ==(Object a, Object b)
        {
            if (a is null || b is null)
                return !Alive(a) && !Alive(b);
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => other is Object o && this == o;

        public override int GetHashCode() => base.GetHashCode();

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            var source = original as GameObject ?? ((Component)(object)original).gameObject;
            var clone = source.Clone(parent);
            clone.hideFlags = HideFlags.None;
            clone.name = source.name + "(Clone)";
            if (clone.activeInHierarchy)
                clone.SendActivation();
            if (original is GameObject)
                return (T)(object)clone;
            return (T)(object)clone.components[source.components.IndexOf((Component)(object)original)];
        }

        public static void Destroy(Object obj)
        {
            if (Alive(obj))
                Scene.pendingDestroy.Add(obj);
        }

        public static T FindFirstObjectByType<T>() where T : Object
        {
            return FindFirstObjectByType<T>(FindObjectsInactive.Exclude);
        }

        public static T FindFirstObjectByType<T>(FindObjectsInactive findObjectsInactive) where T : Object
        {
            return FindObjectsByType<T>(findObjectsInactive, FindObjectsSortMode.None).FirstOrDefault();
        }

        /// <summary>
        /// sortMode is ignored in this stub, which returns results in the order objects were
        /// created and components were added; Unity sorts by instance ID when InstanceID is asked
        /// for.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode)
            where T : Object
        {
            return Scene.objects
                .Where(go => !go.destroyed && !go.IsAsset &&
                             (findObjectsInactive == FindObjectsInactive.Include || go.activeInHierarchy))
                .SelectMany(go => go.components.OfType<T>())
                .ToArray();
        }
    }

    /// <summary>
    /// What the loaded scene holds: its objects, running coroutines and pending Destroy calls.
    /// </summary>
    internal static class Scene
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();

        internal static void Clear()
        {
            objects.Clear();
            coroutines.Clear();
            pendingDestroy.Clear();
        }

        internal static IEnumerable<MonoBehaviour> LiveBehaviours() =>
            objects.ToArray()
                .Where(go => go.Live)
                .SelectMany(go => go.components.OfType<MonoBehaviour>().ToArray())
                .Where(b => !b.destroyed && b.enabled);

        internal static void ProcessDestroys()
        {
            var pending = pendingDestroy.Distinct().ToArray();
            pendingDestroy.Clear();
            foreach (var obj in pending)
            {
                if (obj.destroyed)
                    continue;
                if (obj is GameObject go)
                {
                    if (go.Live)
                        go.SendDeactivation();
                    foreach (var g in go.Subtree().ToArray())
                    {
                        foreach (var c in g.components.ToArray())
                            DestroyComponent(c, false);
                        g.destroyed = true;
                        objects.Remove(g);
                    }
                    go.transform.parent?.children.Remove(go.transform);
                }
                else
                {
                    DestroyComponent((Component)obj, true);
                }
            }
        }

        private static void DestroyComponent(Component c, bool disable)
        {
            if (c is MonoBehaviour mb)
            {
                if (disable && mb.enabled && mb.gameObject.Live)
                    Messages.Send(mb, "OnDisable");
                mb.StopAllCoroutines();
                if (mb.awoken)
                    Messages.Send(mb, "OnDestroy");
            }
            c.gameObject.components.Remove(c);
            c.destroyed = true;
        }
    }
}
