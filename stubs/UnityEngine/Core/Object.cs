// Stand-in for Unity's UnityEngine.Object and ScriptableObject (engine host; not rebuilt): name, instance id,
// null once destroyed, Destroy at the end of the frame, Instantiate, Find and DontDestroyOnLoad.
using System;
using System.Collections.Generic;
using System.Threading;
using UnityStandIn;

namespace UnityEngine
{
    public class Object
    {
        private static int s_NextId;
        internal int m_InstanceID;
        internal bool m_Destroyed;
        private string m_Name = string.Empty;

        public Object()
        {
            // Ids here start at 1 and grow by one for each new object. Unity gives objects created
            // at runtime negative instance ids, so code that tests an id's sign behaves
            // differently against this stub.
            m_InstanceID = Interlocked.Increment(ref s_NextId);
        }

        public string name
        {
            get { return GetName(); }
            set { SetName(value); }
        }

        internal virtual string GetName()
        {
            return m_Name;
        }

        internal virtual void SetName(string value)
        {
            m_Name = value ?? string.Empty;
        }

        public int GetInstanceID()
        {
            return m_InstanceID;
        }

        public override string ToString()
        {
            return IsNull(this) ? "null" : name + " (" + GetType().FullName + ")";
        }

        public override int GetHashCode()
        {
            return m_InstanceID;
        }

        public override bool Equals(object other)
        {
            if (other != null && !(other is Object))
            {
                return false;
            }
            return this == (Object)other;
        }

        private static bool IsNull(Object o)
        {
            return o is null || o.m_Destroyed;
        }

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = IsNull(x);
            bool yNull = IsNull(y);
            if (xNull || yNull)
            {
                return xNull && yNull;
            }
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        public static implicit operator bool(Object exists)
        {
            return !IsNull(exists);
        }

        public static void Destroy(Object obj)
        {
            Runtime.QueueDestroy(obj, 0f);
        }

        public static void DestroyImmediate(Object obj)
        {
            Runtime.DestroyNow(obj);
        }

        public static void DestroyObject(Object obj)
        {
            Destroy(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (IsNull(go))
            {
                return;
            }
            if (go.transform.m_Parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            go.m_DontDestroyOnLoad = true;
        }

        public static Object Instantiate(Object original)
        {
            return Cloner.Instantiate(original, null, true);
        }

        public static Object Instantiate(Object original, Transform parent)
        {
            return Cloner.Instantiate(original, parent, false);
        }

        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
        {
            return Cloner.Instantiate(original, parent, instantiateInWorldSpace);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Instantiate((Object)original);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Instantiate((Object)original, parent);
        }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)Instantiate((Object)original, parent, worldPositionStays);
        }

        public static Object[] FindObjectsOfType(Type type)
        {
            var found = new List<Object>();
            foreach (GameObject go in Runtime.GameObjects.ToArray())
            {
                if (go.m_Destroyed || !go.activeInHierarchy)
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    found.Add(go);
                }
                foreach (Component c in go.m_Components)
                {
                    if (type.IsInstanceOfType(c))
                    {
                        found.Add(c);
                    }
                }
            }
            return found.ToArray();
        }

        public static Object FindObjectOfType(Type type)
        {
            Object[] all = FindObjectsOfType(type);
            return all.Length > 0 ? all[0] : null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return Array.ConvertAll(FindObjectsOfType(typeof(T)), o => (T)o);
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Only the Type overload exists here. Unity also has CreateInstance&lt;T&gt;() and
        /// CreateInstance(string).
        /// </summary>
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Runtime.Send(so, Msg.Awake);
            Runtime.Send(so, Msg.OnEnable);
            return so;
        }
    }
}
