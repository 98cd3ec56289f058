// Stand-in for Unity's UnityEngine.Transform (engine host; not rebuilt): hierarchy, sibling order and plain
// position/rotation/scale maths.
using System.Collections;
using System.Collections.Generic;
using UnityStandIn;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();
        internal Vector3 m_LocalPosition;
        internal Quaternion m_LocalRotation = Quaternion.identity;
        internal Vector3 m_LocalScale = Vector3.one;

        protected Transform()
        {
        }

        public Vector3 localPosition
        {
            get { return GetLocalPosition(); }
            set { SetLocalPosition(value); }
        }

        internal virtual Vector3 GetLocalPosition()
        {
            return m_LocalPosition;
        }

        internal virtual void SetLocalPosition(Vector3 value)
        {
            m_LocalPosition = value;
        }

        public Quaternion localRotation
        {
            get { return m_LocalRotation; }
            set { m_LocalRotation = value; }
        }

        public Vector3 localScale
        {
            get { return m_LocalScale; }
            set { m_LocalScale = value; }
        }

        public Vector3 localEulerAngles
        {
            get { return m_LocalRotation.eulerAngles; }
            set { m_LocalRotation = Quaternion.Euler(value); }
        }

        public Vector3 position
        {
            get { return m_Parent == null ? localPosition : m_Parent.TransformPoint(localPosition); }
            set { localPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
            set { m_LocalRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
        }

        public Vector3 lossyScale
        {
            get { return m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale); }
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 p = localPosition + m_LocalRotation * Vector3.Scale(m_LocalScale, point);
            return m_Parent == null ? p : m_Parent.TransformPoint(p);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 p = m_Parent == null ? point : m_Parent.InverseTransformPoint(point);
            return Divide(Quaternion.Inverse(m_LocalRotation) * (p - localPosition), m_LocalScale);
        }

        private static Vector3 Divide(Vector3 v, Vector3 s)
        {
            return new Vector3(s.x == 0f ? 0f : v.x / s.x, s.y == 0f ? 0f : v.y / s.y, s.z == 0f ? 0f : v.z / s.z);
        }

        public Transform parent
        {
            get { return m_Parent; }
        }

        public int childCount
        {
            get { return m_Children.Count; }
        }

        public Transform GetChild(int index)
        {
            return m_Children[index];
        }

        public IEnumerator GetEnumerator()
        {
            return m_Children.ToArray().GetEnumerator();
        }

        public bool IsChildOf(Transform parent)
        {
            for (Transform t = this; t != null; t = t.m_Parent)
            {
                if (t == parent)
                {
                    return true;
                }
            }
            return false;
        }

        public void SetParent(Transform p)
        {
            SetParent(p, true);
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent != null && parent.IsChildOf(this))
            {
                Debug.LogError("Cannot set the parent of '" + name + "' to one of its own children.");
                return;
            }
            if (parent != m_Parent)
            {
                SetParentCore(parent, worldPositionStays);
            }
        }

        internal void SetParentCore(Transform parent, bool worldPositionStays)
        {
            bool wasActive = m_GameObject.activeInHierarchy;
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            Transform old = m_Parent;
            old?.m_Children.Remove(this);
            m_Parent = parent;
            parent?.m_Children.Add(this);
            if (worldPositionStays)
            {
                rotation = worldRotation;
                m_LocalScale = parent == null ? worldScale : Divide(worldScale, parent.lossyScale);
                position = worldPosition;
            }
            OnHierarchyChanged();
            Runtime.SendToObject(m_GameObject, Msg.OnTransformParentChanged);
            if (old != null)
            {
                Runtime.SendToObject(old.m_GameObject, Msg.OnTransformChildrenChanged);
            }
            if (parent != null)
            {
                Runtime.SendToObject(parent.m_GameObject, Msg.OnTransformChildrenChanged);
            }
            bool nowActive = m_GameObject.activeInHierarchy;
            if (!wasActive && nowActive)
            {
                Runtime.Activate(m_GameObject);
            }
            else if (wasActive && !nowActive)
            {
                Runtime.Deactivate(m_GameObject);
            }
        }

        internal virtual void OnHierarchyChanged()
        {
        }

        internal virtual void CopyLocalFrom(Transform source)
        {
            m_LocalRotation = source.m_LocalRotation;
            m_LocalScale = source.m_LocalScale;
            m_LocalPosition = source.m_LocalPosition;
        }

        private List<Transform> Siblings()
        {
            if (m_Parent != null)
            {
                return m_Parent.m_Children;
            }
            var roots = new List<Transform>();
            foreach (GameObject go in Runtime.GameObjects)
            {
                if (go.transform.m_Parent == null)
                {
                    roots.Add(go.transform);
                }
            }
            return roots;
        }

        public int GetSiblingIndex()
        {
            return Siblings().IndexOf(this);
        }

        /// <summary>
        /// A root transform (no parent) returns at once in this stub, so its order among the scene
        /// roots never changes. Unity reorders root objects too.
        /// </summary>
        public void SetSiblingIndex(int index)
        {
            if (m_Parent == null)
            {
                return;
            }
            List<Transform> list = m_Parent.m_Children;
            int current = list.IndexOf(this);
            if (index < 0)
            {
                index = 0;
            }
            if (index > list.Count - 1)
            {
                index = list.Count - 1;
            }
            if (current == index)
            {
                return;
            }
            list.RemoveAt(current);
            list.Insert(index, this);
            Runtime.SendToObject(m_Parent.m_GameObject, Msg.OnTransformChildrenChanged);
        }

        public void SetAsFirstSibling()
        {
            SetSiblingIndex(0);
        }

        public void SetAsLastSibling()
        {
            SetSiblingIndex(int.MaxValue);
        }
    }
}
