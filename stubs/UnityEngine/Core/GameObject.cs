// Stand-in for Unity's UnityEngine.GameObject (engine host; not rebuilt): components, activation and lookups by
// assignability (interfaces included).
using System;
using System.Collections.Generic;
using UnityStandIn;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;
        internal bool m_DontDestroyOnLoad;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, false)
        {
        }

        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (Type t in components)
            {
                AddComponent(t);
            }
        }

        internal GameObject(string name, bool rect)
        {
            this.name = name;
            AddComponentCore(rect ? typeof(RectTransform) : typeof(Transform), false);
            Runtime.GameObjects.Add(this);
        }

        public Transform transform
        {
            get { return (Transform)m_Components[0]; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public bool activeSelf
        {
            get { return m_ActiveSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = transform; t != null; t = t.m_Parent)
                {
                    if (!t.m_GameObject.m_ActiveSelf)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value || m_Destroyed)
            {
                return;
            }
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            bool now = activeInHierarchy;
            if (!was && now)
            {
                Runtime.Activate(this);
            }
            else if (was && !now)
            {
                Runtime.Deactivate(this);
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            return AddComponentCore(componentType, true);
        }

        internal Component AddComponentCore(Type type, bool wake)
        {
            // Asking for a Transform when one exists returns that transform, whereas Unity logs an
            // error and returns null. A RectTransform request on a plain Transform swaps it out,
            // as Unity does.
            if (typeof(Transform).IsAssignableFrom(type) && m_Components.Count > 0)
            {
                if (type == typeof(RectTransform) && !(transform is RectTransform))
                {
                    return ReplaceTransform();
                }
                return transform;
            }
            // Clones get exactly the original's components, so requirements are only added for new components.
            foreach (RequireComponent req in wake ? type.GetCustomAttributes(typeof(RequireComponent), true) : Array.Empty<object>())
            {
                Type needed = req.m_Type0;
                if (needed != null && !needed.IsAbstract && GetComponent(needed) == null)
                {
                    AddComponentCore(needed, wake);
                }
            }
            Component c = Create(type);
            m_Components.Add(c);
            Runtime.Register(c);
            if (wake && c is Behaviour b && activeInHierarchy)
            {
                Runtime.Awaken(b);
            }
            return c;
        }

        private Component Create(Type type)
        {
            GameObject previous = Runtime.Constructing;
            Runtime.Constructing = this;
            try
            {
                var c = (Component)Activator.CreateInstance(type, true);
                c.m_GameObject = this;
                return c;
            }
            finally
            {
                Runtime.Constructing = previous;
            }
        }

        private Component ReplaceTransform()
        {
            Transform old = transform;
            var rt = (RectTransform)Create(typeof(RectTransform));
            rt.m_Parent = old.m_Parent;
            if (old.m_Parent != null)
            {
                old.m_Parent.m_Children[old.m_Parent.m_Children.IndexOf(old)] = rt;
            }
            rt.CopyLocalFrom(old);
            rt.m_Children.AddRange(old.m_Children);
            foreach (Transform child in rt.m_Children)
            {
                child.m_Parent = rt;
            }
            old.m_Destroyed = true;
            m_Components[0] = rt;
            return rt;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
            {
                if (type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            GetComponents(list);
            return list.ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            Collect(this, typeof(T), results);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        }

        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            foreach (GameObject go in Runtime.Tree(this, false))
            {
                if (includeInactive || go.activeInHierarchy)
                {
                    Component c = go.GetComponent(type);
                    if (c != null)
                    {
                        return c;
                    }
                }
            }
            return null;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            GetComponentsInChildren(includeInactive, list);
            return list.ToArray();
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            foreach (GameObject go in Runtime.Tree(this, !includeInactive))
            {
                if (includeInactive || go.activeInHierarchy)
                {
                    Collect(go, typeof(T), results);
                }
            }
        }

        public T GetComponentInParent<T>()
        {
            return (T)(object)GetComponentInParent(typeof(T));
        }

        public Component GetComponentInParent(Type type)
        {
            for (Transform t = transform; t != null; t = t.m_Parent)
            {
                if (t.m_GameObject.activeInHierarchy)
                {
                    Component c = t.m_GameObject.GetComponent(type);
                    if (c != null)
                    {
                        return c;
                    }
                }
            }
            return null;
        }

        private static void Collect<T>(GameObject go, Type type, List<T> results)
        {
            foreach (Component c in go.m_Components)
            {
                if (type.IsInstanceOfType(c))
                {
                    results.Add((T)(object)c);
                }
            }
        }
    }
}
