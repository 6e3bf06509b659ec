// Stand-in for UnityEngine's Transform and RectTransform (engine API): hierarchy with local and world pose; RectTransform as layout data.
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Vector3 m_LocalPosition;
        internal Quaternion m_LocalRotation = Quaternion.identity;
        internal Vector3 m_LocalScale = Vector3.one;
        internal Transform m_Parent;
        internal List<Transform> m_Children = new List<Transform>();

        protected internal Transform() { }

        public Vector3 localPosition { get { return m_LocalPosition; } set { m_LocalPosition = value; } }
        public Quaternion localRotation { get { return m_LocalRotation; } set { m_LocalRotation = Quaternion.Normalize(value); } }
        public Vector3 localScale { get { return m_LocalScale; } set { m_LocalScale = value; } }
        public Vector3 localEulerAngles { get { return m_LocalRotation.eulerAngles; } set { m_LocalRotation = Quaternion.Euler(value); } }

        public Vector3 position
        {
            get { return m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition); }
            set { m_LocalPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
            set { m_LocalRotation = Quaternion.Normalize(m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value); }
        }

        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }

        /// <summary>The product of the scales up the hierarchy (as the engine, exact only without skew).</summary>
        public Vector3 lossyScale
        {
            get
            {
                var s = m_LocalScale;
                for (var p = m_Parent; p != null; p = p.m_Parent) s = Vector3.Scale(s, p.m_LocalScale);
                return s;
            }
        }

        public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public Vector3 TransformPoint(Vector3 position)
        {
            for (var t = this; t != null; t = t.m_Parent) position = t.m_LocalPosition + t.m_LocalRotation * Vector3.Scale(t.m_LocalScale, position);
            return position;
        }

        public Vector3 InverseTransformPoint(Vector3 position)
        {
            if (m_Parent != null) position = m_Parent.InverseTransformPoint(position);
            return Divide(Quaternion.Inverse(m_LocalRotation) * (position - m_LocalPosition), m_LocalScale);
        }

        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;

        static Vector3 Divide(Vector3 a, Vector3 b) => new Vector3(b.x == 0f ? 0f : a.x / b.x, b.y == 0f ? 0f : a.y / b.y, b.z == 0f ? 0f : a.z / b.z);

        public void LookAt(Transform target) { if (target != null) LookAt(target.position, Vector3.up); }

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            var direction = worldPosition - position;
            if (direction != Vector3.zero) rotation = Quaternion.LookRotation(direction, worldUp);
        }

        /// <summary>Rotations in local space, as the engine's default Space.Self.</summary>
        public void Rotate(Vector3 eulers) => localRotation = m_LocalRotation * Quaternion.Euler(eulers);
        public void Rotate(Vector3 axis, float angle) => localRotation = m_LocalRotation * Quaternion.AngleAxis(angle, axis);

        /// <summary>Setting the parent keeps the world pose, as SetParent(p, true).</summary>
        public Transform parent { get { return m_Parent; } set { SetParent(value, true); } }

        public void SetParent(Transform parent) => SetParent(parent, true);

        /// <summary>The object joins the parent's scene (or stays in its own as a root); OnEnable/OnDisable follow the change of activity.</summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (ReferenceEquals(parent, m_Parent)) return;
            for (var p = parent; p != null; p = p.m_Parent)
                if (p == this) { Debug.LogError("Cannot set the parent of '" + name + "' to itself or one of its children."); return; }
            Vector3 worldPosition = position, worldScale = lossyScale;
            Quaternion worldRotation = rotation;
            var go = gameObject;
            bool wasActive = go.activeInHierarchy;
            Siblings.Remove(this);
            m_Parent = parent;
            if (parent != null) SetScene(this, parent.gameObject.m_Scene);
            Siblings.Add(this);
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                m_LocalScale = parent == null ? worldScale : Divide(worldScale, parent.lossyScale);
            }
            PlayerLoop.ActivationChanged(go, wasActive);
        }

        internal static void SetScene(Transform t, SceneData scene)
        {
            t.gameObject.m_Scene = scene;
            foreach (var child in t.m_Children) SetScene(child, scene);
        }

        /// <summary>The parent's children, or the roots of the scene.</summary>
        List<Transform> Siblings => m_Parent != null ? m_Parent.m_Children : gameObject.m_Scene.roots;

        public int GetSiblingIndex() => Siblings.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            var siblings = Siblings;
            siblings.Remove(this);
            siblings.Insert(Mathf.Clamp(index, 0, siblings.Count), this);
        }

        public void SetAsLastSibling() { var siblings = Siblings; siblings.Remove(this); siblings.Add(this); }

        public int childCount => m_Children.Count;
        public Transform GetChild(int index) => m_Children[index];

        /// <summary>A child by name, or a path of names separated by '/' (empty parts, as after a trailing '/', are skipped); inactive children included.</summary>
        public Transform Find(string n)
        {
            var current = this;
            foreach (var part in n.Split('/', System.StringSplitOptions.RemoveEmptyEntries))
            {
                current = current.m_Children.Find(c => c.gameObject.name == part);
                if (current == null) return null;
            }
            return current;
        }

        public bool IsChildOf(Transform parent)
        {
            for (var t = this; t != null; t = t.m_Parent) if (ReferenceEquals(t, parent)) return true;
            return false;
        }

        /// <summary>Over the children as they are when the loop starts.</summary>
        public IEnumerator GetEnumerator() => m_Children.ToArray().GetEnumerator();

        /// <summary>Puts another Transform (a RectTransform) in this one's place: same pose, parent, children and sibling index.</summary>
        internal void ReplaceWith(Transform other)
        {
            other.m_LocalPosition = m_LocalPosition; other.m_LocalRotation = m_LocalRotation; other.m_LocalScale = m_LocalScale;
            other.m_Parent = m_Parent; other.m_Children = m_Children; other.m_GameObject = m_GameObject;
            foreach (var child in m_Children) child.m_Parent = other;
            var siblings = Siblings;
            siblings[siblings.IndexOf(this)] = other;
            m_GameObject.m_Components[0] = other;
            m_Children = new List<Transform>();
            MarkDestroyed();
        }
    }

    /// <summary>Anchors, pivot and size as data; the position is the Transform's, so anchoredPosition and localPosition agree.</summary>
    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal = 0, Vertical = 1 }

        Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f), m_AnchorMax = new Vector2(0.5f, 0.5f), m_Pivot = new Vector2(0.5f, 0.5f);
        Vector2 m_SizeDelta = new Vector2(100f, 100f);

        public Vector2 anchorMin { get { return m_AnchorMin; } set { var a = anchoredPosition; Resize(() => m_AnchorMin = value); anchoredPosition = a; } }
        public Vector2 anchorMax { get { return m_AnchorMax; } set { var a = anchoredPosition; Resize(() => m_AnchorMax = value); anchoredPosition = a; } }
        public Vector2 sizeDelta { get { return m_SizeDelta; } set { Resize(() => m_SizeDelta = value); } }

        /// <summary>The pivot's position relative to the anchors' reference point in the parent's rect.</summary>
        public Vector2 anchoredPosition
        {
            get { var r = AnchorReference(); return new Vector2(m_LocalPosition.x - r.x, m_LocalPosition.y - r.y); }
            set { var r = AnchorReference(); m_LocalPosition = new Vector3(r.x + value.x, r.y + value.y, m_LocalPosition.z); }
        }

        public Rect rect
        {
            get
            {
                var parent = ParentRect();
                float w = m_SizeDelta.x + parent.width * (m_AnchorMax.x - m_AnchorMin.x), h = m_SizeDelta.y + parent.height * (m_AnchorMax.y - m_AnchorMin.y);
                return new Rect(-m_Pivot.x * w, -m_Pivot.y * h, w, h);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            var parent = ParentRect();
            var s = m_SizeDelta;
            if (axis == Axis.Horizontal) s.x = size - parent.width * (m_AnchorMax.x - m_AnchorMin.x);
            else s.y = size - parent.height * (m_AnchorMax.y - m_AnchorMin.y);
            sizeDelta = s;
        }

        Rect ParentRect() => m_Parent is RectTransform p ? p.rect : new Rect(0f, 0f, 0f, 0f);

        Vector2 AnchorReference()
        {
            var pr = ParentRect();
            return new Vector2(pr.x + pr.width * (m_AnchorMin.x + (m_AnchorMax.x - m_AnchorMin.x) * m_Pivot.x),
                               pr.y + pr.height * (m_AnchorMin.y + (m_AnchorMax.y - m_AnchorMin.y) * m_Pivot.y));
        }

        /// <summary>A change of size keeps the anchored positions of the RectTransforms below, as the engine's layout does.</summary>
        void Resize(System.Action change)
        {
            var below = new List<KeyValuePair<RectTransform, Vector2>>();
            CollectBelow(this, below);
            change();
            foreach (var pair in below) pair.Key.anchoredPosition = pair.Value;
        }

        static void CollectBelow(Transform t, List<KeyValuePair<RectTransform, Vector2>> into)
        {
            foreach (var child in t.m_Children)
            {
                if (child is RectTransform rt) into.Add(new KeyValuePair<RectTransform, Vector2>(rt, rt.anchoredPosition));
                CollectBelow(child, into);
            }
        }
    }
}
