// Stand-in for Unity's Transform and RectTransform (UnityEngine): the hierarchy, positions and
// scales. Every rotation is the identity, so a world position is the parent's position plus the
// local position scaled by the parent's lossy scale.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform _parent;
        internal readonly List<Transform> _children = new List<Transform>();

        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;

        public Transform parent
        {
            get { return _parent; }
            set { SetParent(value); }
        }

        public Vector3 position
        {
            get { return _parent == null ? localPosition : _parent.position + Vector3.Scale(_parent.lossyScale, localPosition); }
            set { localPosition = _parent == null ? value : Divide(value - _parent.position, _parent.lossyScale); }
        }

        public Vector3 lossyScale => _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale);

        public int childCount => _children.Count;

        public Transform GetChild(int index) => _children[index];

        public void SetParent(Transform parent)
        {
            SetParent(parent, true);
        }

        /// <summary>
        /// An object that becomes active or inactive in the hierarchy by the move gets OnEnable or
        /// OnDisable, as in Unity.
        /// </summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (ReferenceEquals(parent, _parent)) return;
            var wasActive = gameObject.activeInHierarchy;
            var worldPosition = position;
            var worldScale = lossyScale;
            if (_parent != null) _parent._children.Remove(this);
            _parent = parent;
            if (parent != null) parent._children.Add(this);
            if (worldPositionStays)
            {
                position = worldPosition;
                localScale = parent == null ? worldScale : Divide(worldScale, parent.lossyScale);
            }
            Engine.ActivationChanged(gameObject, wasActive);
        }

        public void DetachChildren()
        {
            foreach (var child in _children.ToArray())
            {
                child.SetParent(null);
            }
        }

        /// <summary>
        /// Enumerates a snapshot of the children, so the loop body may change the hierarchy.
        /// </summary>
        public IEnumerator GetEnumerator() => _children.ToArray().GetEnumerator();

        private static Vector3 Divide(Vector3 a, Vector3 b) =>
            new Vector3(b.x != 0 ? a.x / b.x : a.x, b.y != 0 ? a.y / b.y : a.y, b.z != 0 ? a.z / b.z : a.z);
    }

    /// <summary>
    /// UI positions are screen pixels: the anchored position is the local position and the pivot
    /// is the centre.
    /// </summary>
    public class RectTransform : Transform
    {
        public Vector2 sizeDelta = new Vector2(100, 100);

        public Vector2 anchoredPosition
        {
            get { return localPosition; }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }

        /// <summary>
        /// Fills bottom-left, top-left, top-right, bottom-right.
        /// </summary>
        public void GetWorldCorners(Vector3[] corners)
        {
            var center = position;
            var scale = lossyScale;
            var half = new Vector3(sizeDelta.x * scale.x / 2f, sizeDelta.y * scale.y / 2f);
            corners[0] = new Vector3(center.x - half.x, center.y - half.y, center.z);
            corners[1] = new Vector3(center.x - half.x, center.y + half.y, center.z);
            corners[2] = new Vector3(center.x + half.x, center.y + half.y, center.z);
            corners[3] = new Vector3(center.x + half.x, center.y - half.y, center.z);
        }
    }
}
