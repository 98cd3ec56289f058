// Stand-in for Unity's UnityEngine.Component, Behaviour and MonoBehaviour (engine host; not rebuilt): component
// lookups, enabled state with OnEnable/OnDisable, coroutines and Invoke timers by method name.
using System.Collections;
using UnityStandIn;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;

        public Component()
        {
            m_GameObject = Runtime.Constructing;
        }

        public GameObject gameObject
        {
            get { return m_GameObject; }
        }

        public Transform transform
        {
            get { return m_GameObject?.transform; }
        }

        internal override string GetName()
        {
            return m_GameObject != null ? m_GameObject.name : base.GetName();
        }

        internal override void SetName(string value)
        {
            if (m_GameObject != null)
            {
                m_GameObject.name = value;
            }
            else
            {
                base.SetName(value);
            }
        }

        public T GetComponent<T>()
        {
            return m_GameObject.GetComponent<T>();
        }

        public T[] GetComponents<T>()
        {
            return m_GameObject.GetComponents<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return m_GameObject.GetComponentInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return m_GameObject.GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return m_GameObject.GetComponentsInChildren<T>(includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            return m_GameObject.GetComponentInParent<T>();
        }
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;
        internal bool m_Awoken;
        internal bool m_EnableCalled;
        internal bool m_Started;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value)
                {
                    return;
                }
                m_Enabled = value;
                if (m_GameObject == null || !m_Awoken || m_Destroyed || !m_GameObject.activeInHierarchy)
                {
                    return;
                }
                if (value)
                {
                    Runtime.Awaken(this);
                }
                else
                {
                    Runtime.Disable(this);
                }
            }
        }

        public bool isActiveAndEnabled
        {
            get { return m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy; }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                Debug.LogError("Coroutine couldn't be started because the routine is null.");
                return null;
            }
            if (m_GameObject == null || !m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            Runtime.Coroutines.Add(co);
            Runtime.RunCoroutine(co);
            return co;
        }

        public void StopCoroutine(IEnumerator routine)
        {
            Runtime.StopCoroutines(this, co => co.m_Routine == routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            Runtime.StopCoroutines(this, co => co == routine);
        }

        public void StopAllCoroutines()
        {
            Runtime.StopCoroutines(this, null);
        }

        public void Invoke(string methodName, float time)
        {
            InvokeRepeating(methodName, time, 0f);
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            if (Runtime.FindMethod(GetType(), methodName) == null)
            {
                Debug.LogError("Trying to Invoke method: " + GetType().Name + "." + methodName + " couldn't be called.");
                return;
            }
            Runtime.Invokes.Add(new InvokeTimer { Owner = this, Method = methodName, Due = Time.time + time, Repeat = repeatRate });
        }

        public void CancelInvoke(string methodName)
        {
            Runtime.Invokes.RemoveAll(t => t.Owner == this && t.Method == methodName);
        }
    }
}
