// Stand-in for UnityEngine.Transform: parent and children, local and world position (translation
// only), localScale, and a plain z rotation for the cell animation.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform _parent;

        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;
        public Vector3 eulerAngles { get; set; }

        public Transform parent
        {
            get => _parent;
            set => SetParent(value, true);
        }

        public Vector3 position
        {
            get => _parent is null ? localPosition : _parent.position + localPosition;
            set => localPosition = _parent is null ? value : value - _parent.position;
        }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            var world = position;
            _parent?.children.Remove(this);
            _parent = newParent;
            _parent?.children.Add(this);
            if (worldPositionStays)
                position = world;
        }

        public void Rotate(float xAngle, float yAngle, float zAngle)
        {
            eulerAngles += new Vector3(xAngle, yAngle, zAngle);
        }

        /// <summary>
        /// Enumerates a snapshot, so a loop may destroy or move children.
        /// </summary>
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }
}
