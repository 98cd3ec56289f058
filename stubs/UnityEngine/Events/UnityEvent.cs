// Stand-in for Unity's UnityEngine.Events (engine host; not rebuilt): UnityAction delegates and UnityEvent listener
// lists (runtime listeners only; they are not copied by Instantiate, as in Unity).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized]
        private List<Delegate> m_Listeners = new List<Delegate>();

        private List<Delegate> Listeners
        {
            get { return m_Listeners ?? (m_Listeners = new List<Delegate>()); }
        }

        internal void Add(Delegate listener)
        {
            if (listener != null)
            {
                Listeners.Add(listener);
            }
        }

        /// <summary>
        /// Only the first listener equal to the argument is removed, so a delegate added twice
        /// stays registered once. Unity's RemoveListener drops every matching runtime listener.
        /// </summary>
        internal void Remove(Delegate listener)
        {
            int i = Listeners.FindIndex(d => d.Equals(listener));
            if (i >= 0)
            {
                Listeners.RemoveAt(i);
            }
        }

        // Listeners added or removed while invoking take effect from the next Invoke.
        internal Delegate[] Snapshot()
        {
            return Listeners.ToArray();
        }

        public void RemoveAllListeners()
        {
            Listeners.Clear();
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call)
        {
            Add(call);
        }

        public void RemoveListener(UnityAction call)
        {
            Remove(call);
        }

        public void Invoke()
        {
            foreach (Delegate d in Snapshot())
            {
                ((UnityAction)d)();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call)
        {
            Add(call);
        }

        public void RemoveListener(UnityAction<T0> call)
        {
            Remove(call);
        }

        public void Invoke(T0 arg0)
        {
            foreach (Delegate d in Snapshot())
            {
                ((UnityAction<T0>)d)(arg0);
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call)
        {
            Add(call);
        }

        public void Invoke(T0 arg0, T1 arg1)
        {
            foreach (Delegate d in Snapshot())
            {
                ((UnityAction<T0, T1>)d)(arg0, arg1);
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2, T3> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2, T3> call)
        {
            Add(call);
        }

        public void Invoke(T0 arg0, T1 arg1, T2 arg2, T3 arg3)
        {
            foreach (Delegate d in Snapshot())
            {
                ((UnityAction<T0, T1, T2, T3>)d)(arg0, arg1, arg2, arg3);
            }
        }
    }
}
