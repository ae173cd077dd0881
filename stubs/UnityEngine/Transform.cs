/*
 * Stand-in for the Unity engine (not the engine itself): the transform hierarchy. Positions add up
 * along the parent chain; there is no renderer, so rotation and scale are kept but not composed.
 */
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent { get => parentTransform; set => SetParent(value, true); }
        public Transform root { get { Transform t = this; while (t.parentTransform != null) t = t.parentTransform; return t; } }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        public Vector3 position
        {
            // Unlike Unity, the parent's rotation and scale are not applied: the world position is
            // only the sum of the local positions up the chain.
            get => parentTransform == null ? localPosition : parentTransform.position + localPosition;
            set => localPosition = parentTransform == null ? value : value - parentTransform.position;
        }
        public Quaternion rotation
        {
            get => parentTransform == null ? localRotation : parentTransform.rotation * localRotation;
            // Unlike Unity, which turns a world rotation into one relative to the parent, the
            // value is stored as the local rotation as it is.
            set => localRotation = value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 forward
        {
            get => rotation * Vector3.forward;
            set
            {
                Vector3 f = value.normalized;
                rotation = Quaternion.Euler(-(float)System.Math.Asin(f.y) * Mathf.Rad2Deg, (float)System.Math.Atan2(f.x, f.z) * Mathf.Rad2Deg, 0f);
            }
        }
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public void SetParent(Transform newParent) => SetParent(newParent, true);
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (newParent == parentTransform) return;
            Vector3 world = position;
            bool wasActive = gameObject.activeInHierarchy;
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays) position = world;
            Engine.OnActiveChanged(gameObject, wasActive);
        }

        /// <summary>
        /// A root gives 0 here, where Unity gives its index among the scene's root objects;
        /// SetSiblingIndex below likewise leaves a root where it is, where Unity reorders it.
        /// </summary>
        public int GetSiblingIndex() => parentTransform == null ? 0 : parentTransform.children.IndexOf(this);
        public void SetSiblingIndex(int index)
        {
            if (parentTransform == null) return;
            List<Transform> list = parentTransform.children;
            list.Remove(this);
            list.Insert(Mathf.Clamp(index, 0, list.Count), this);
        }
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
        public void SetAsFirstSibling() => SetSiblingIndex(0);

        public Transform Find(string childName)
        {
            // Only direct children with exactly that name match; Unity's Find also follows paths
            // such as a/b.
            foreach (Transform child in children) if (child.name == childName) return child;
            return null;
        }
        public bool IsChildOf(Transform other)
        {
            for (Transform t = this; t != null; t = t.parentTransform) if (t == other) return true;
            return false;
        }

        internal virtual void CopyFrom(Transform other)
        {
            localPosition = other.localPosition;
            localRotation = other.localRotation;
            localScale = other.localScale;
        }

        /// <summary>Takes other's place in the hierarchy (a RectTransform replacing a Transform).</summary>
        internal void Replace(Transform other)
        {
            CopyFrom(other);
            parentTransform = other.parentTransform;
            if (parentTransform != null) parentTransform.children[parentTransform.children.IndexOf(other)] = this;
            children.AddRange(other.children);
            foreach (Transform child in children) child.parentTransform = this;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        public Vector2 anchoredPosition
        {
            // This is always the local x and y here; in Unity the two differ once the anchors are
            // not at the parent's pivot.
            get => new Vector2(localPosition.x, localPosition.y);
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }

        // Without a layout pass the size is the size delta, plus the parent's size where stretched.
        public Rect rect
        {
            get
            {
                Vector2 size = sizeDelta;
                if (parent is RectTransform p)
                {
                    Vector2 parentSize = p.rect.size;
                    size += new Vector2((anchorMax.x - anchorMin.x) * parentSize.x, (anchorMax.y - anchorMin.y) * parentSize.y);
                }
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        public Vector2 offsetMin
        {
            get => anchoredPosition - sizeDelta * pivot;
            set
            {
                Vector2 offset = value - offsetMin;
                sizeDelta -= offset;
                anchoredPosition += offset * (Vector2.one - pivot);
            }
        }
        public Vector2 offsetMax
        {
            get => anchoredPosition + sizeDelta * (Vector2.one - pivot);
            set
            {
                Vector2 offset = value - offsetMax;
                sizeDelta += offset;
                anchoredPosition += offset * pivot;
            }
        }

        /// <summary>Bottom-left, top-left, top-right, bottom-right, in world space.</summary>
        public void GetWorldCorners(Vector3[] corners)
        {
            Rect r = rect;
            Vector2[] local = { new Vector2(r.xMin, r.yMin), new Vector2(r.xMin, r.yMax), new Vector2(r.xMax, r.yMax), new Vector2(r.xMax, r.yMin) };
            // Unlike Unity, scale is left out when the corners are placed.
            for (int i = 0; i < 4; i++) corners[i] = position + rotation * new Vector3(local[i].x, local[i].y, 0f);
        }

        public enum Axis { Horizontal = 0, Vertical = 1 }
        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Vector2 d = sizeDelta;
            float parentSize = parent is RectTransform p ? (axis == Axis.Horizontal ? p.rect.width * (anchorMax.x - anchorMin.x) : p.rect.height * (anchorMax.y - anchorMin.y)) : 0f;
            if (axis == Axis.Horizontal) d.x = size - parentSize; else d.y = size - parentSize;
            sizeDelta = d;
        }

        internal override void CopyFrom(Transform other)
        {
            base.CopyFrom(other);
            if (other is RectTransform r)
            {
                anchorMin = r.anchorMin; anchorMax = r.anchorMax; pivot = r.pivot; sizeDelta = r.sizeDelta;
            }
        }
    }
}
