// Stand-in for the Unity engine core (engine host; not rebuilt): object registry, Unity messages by reflection,
// activation, destruction, coroutines and Invoke timers used by the frame loop in Engine.Step.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace UnityStandIn
{
    /// <summary>
    /// Only the messages listed here are ever looked up or sent, whereas Unity also sends others
    /// such as OnApplicationFocus.
    /// </summary>
    internal enum Msg
    {
        Awake,
        OnEnable,
        Start,
        Update,
        LateUpdate,
        FixedUpdate,
        OnDisable,
        OnDestroy,
        OnGUI,
        OnApplicationQuit,
        OnRectTransformDimensionsChange,
        OnTransformParentChanged,
        OnTransformChildrenChanged,
        Count
    }

    internal sealed class InvokeTimer
    {
        internal MonoBehaviour Owner;
        internal string Method;
        internal float Due;
        internal float Repeat;
    }

    internal static class Runtime
    {
        internal static readonly List<GameObject> GameObjects = new List<GameObject>();
        internal static readonly List<Behaviour> Behaviours = new List<Behaviour>();
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        internal static readonly List<InvokeTimer> Invokes = new List<InvokeTimer>();
        internal static readonly List<KeyValuePair<UnityEngine.Object, float>> DestroyQueue = new List<KeyValuePair<UnityEngine.Object, float>>();
        internal static int FrameIndex = 1;
        internal static bool InFrame;

        [ThreadStatic]
        internal static GameObject Constructing;

        private static readonly Dictionary<Type, MethodInfo[]> s_Messages = new Dictionary<Type, MethodInfo[]>();
        private static readonly Type[] s_CoreTypes = { typeof(MonoBehaviour), typeof(Behaviour), typeof(Component), typeof(ScriptableObject), typeof(UnityEngine.Object), typeof(object) };

        internal static int FrameStamp
        {
            get { return InFrame ? FrameIndex : FrameIndex - 1; }
        }

        internal static void Clear()
        {
            foreach (GameObject go in GameObjects.ToArray())
            {
                if (!go.m_Destroyed && go.transform.m_Parent == null)
                {
                    DestroyNow(go);
                }
            }
            GameObjects.Clear();
            Behaviours.Clear();
            Coroutines.Clear();
            Invokes.Clear();
            DestroyQueue.Clear();
            FrameIndex = 1;
        }

        // Unity messages: methods found by name (private ones included) up the class hierarchy.
        internal static MethodInfo FindMethod(Type type, string name)
        {
            for (Type t = type; t != null && Array.IndexOf(s_CoreTypes, t) < 0; t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null)
                {
                    return m;
                }
            }
            return null;
        }

        internal static bool Has(UnityEngine.Object target, Msg msg)
        {
            return Messages(target.GetType())[(int)msg] != null;
        }

        private static MethodInfo[] Messages(Type type)
        {
            lock (s_Messages)
            {
                if (!s_Messages.TryGetValue(type, out MethodInfo[] list))
                {
                    list = new MethodInfo[(int)Msg.Count];
                    for (int i = 0; i < list.Length; i++)
                    {
                        list[i] = FindMethod(type, ((Msg)i).ToString());
                    }
                    s_Messages[type] = list;
                }
                return list;
            }
        }

        internal static void Send(UnityEngine.Object target, Msg msg)
        {
            MethodInfo m = Messages(target.GetType())[(int)msg];
            if (m == null)
            {
                return;
            }
            object result = Call(target, m);
            if (msg == Msg.Start && result is IEnumerator routine && target is MonoBehaviour mb)
            {
                mb.StartCoroutine(routine);
            }
        }

        internal static object Call(object target, MethodInfo m)
        {
            try
            {
                return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return null;
            }
        }

        internal static void Register(Component c)
        {
            if (c is Behaviour b)
            {
                Behaviours.Add(b);
            }
        }

        // Awake (once) and OnEnable for each behaviour of a GameObject that just became active in the hierarchy.
        internal static void Awaken(Behaviour b)
        {
            if (b.m_Destroyed || !b.m_GameObject.activeInHierarchy)
            {
                return;
            }
            if (!b.m_Awoken)
            {
                b.m_Awoken = true;
                Send(b, Msg.Awake);
            }
            if (b.m_Enabled && !b.m_EnableCalled && !b.m_Destroyed && b.m_GameObject.activeInHierarchy)
            {
                b.m_EnableCalled = true;
                Send(b, Msg.OnEnable);
            }
        }

        internal static void Disable(Behaviour b)
        {
            if (b.m_EnableCalled)
            {
                b.m_EnableCalled = false;
                Send(b, Msg.OnDisable);
            }
        }

        internal static void Activate(GameObject root)
        {
            foreach (Behaviour b in BehavioursIn(Tree(root, true)))
            {
                Awaken(b);
            }
        }

        internal static void Deactivate(GameObject root)
        {
            foreach (Behaviour b in BehavioursIn(Tree(root, true)))
            {
                Disable(b);
                if (b is MonoBehaviour mb)
                {
                    StopCoroutines(mb, null);
                }
            }
        }

        // The behaviours of each GameObject, its component list read when the walk reaches it.
        private static IEnumerable<Behaviour> BehavioursIn(List<GameObject> tree)
        {
            foreach (GameObject go in tree)
            {
                foreach (Component c in go.m_Components.ToArray())
                {
                    if (c is Behaviour b)
                    {
                        yield return b;
                    }
                }
            }
        }

        // The GameObject and its descendants in pre-order; activeOnly skips subtrees whose own flag is off
        // (the root is always included).
        internal static List<GameObject> Tree(GameObject root, bool activeOnly)
        {
            var list = new List<GameObject>();
            AddTree(root, list, activeOnly, true);
            return list;
        }

        private static void AddTree(GameObject go, List<GameObject> list, bool activeOnly, bool isRoot)
        {
            if (!isRoot && activeOnly && !go.m_ActiveSelf)
            {
                return;
            }
            list.Add(go);
            foreach (Transform child in go.transform.m_Children.ToArray())
            {
                AddTree(child.m_GameObject, list, activeOnly, false);
            }
        }

        internal static void SendToObject(GameObject go, Msg msg)
        {
            if (go == null || go.m_Destroyed || !go.activeInHierarchy)
            {
                return;
            }
            foreach (Component c in go.m_Components.ToArray())
            {
                if (c is Behaviour b && b.m_Awoken && !b.m_Destroyed && Has(b, msg))
                {
                    Send(b, msg);
                }
            }
        }

        internal static void RunStarts()
        {
            for (int pass = 0; pass < 100; pass++)
            {
                bool any = false;
                foreach (Behaviour b in Behaviours.ToArray())
                {
                    if (!b.m_Started && b.m_Awoken && b.m_Enabled && !b.m_Destroyed && b.m_GameObject.activeInHierarchy)
                    {
                        b.m_Started = true;
                        any = true;
                        Send(b, Msg.Start);
                    }
                }
                if (!any)
                {
                    return;
                }
            }
        }

        internal static void Broadcast(Msg msg, bool startedOnly)
        {
            foreach (Behaviour b in Behaviours.ToArray())
            {
                if (Has(b, msg) && (b.m_Started || !startedOnly) && b.m_Awoken && b.m_Enabled && !b.m_Destroyed && b.m_GameObject.activeInHierarchy)
                {
                    Send(b, msg);
                }
            }
        }

        /// <summary>
        /// OnGUI is called only for events queued through InputHost, so a frame without queued
        /// events gets no OnGUI call; Unity also calls it for the layout and repaint events of
        /// every frame.
        /// </summary>
        internal static void DeliverGuiEvents(List<UnityEngine.Event> events)
        {
            foreach (UnityEngine.Event e in events)
            {
                UnityEngine.Event.current = e;
                try
                {
                    Broadcast(Msg.OnGUI, false);
                }
                finally
                {
                    UnityEngine.Event.current = null;
                }
            }
        }

        // ---- destruction ----

        internal static void QueueDestroy(UnityEngine.Object obj, float delay)
        {
            if (obj is null || obj.m_Destroyed)
            {
                return;
            }
            DestroyQueue.Add(new KeyValuePair<UnityEngine.Object, float>(obj, delay > 0f ? Time.time + delay : float.NegativeInfinity));
        }

        internal static void ProcessDestroyQueue()
        {
            for (int pass = 0; pass < 100 && DestroyQueue.Count > 0; pass++)
            {
                var due = new List<UnityEngine.Object>();
                for (int i = 0; i < DestroyQueue.Count; i++)
                {
                    if (DestroyQueue[i].Value <= Time.time)
                    {
                        due.Add(DestroyQueue[i].Key);
                        DestroyQueue.RemoveAt(i--);
                    }
                }
                if (due.Count == 0)
                {
                    return;
                }
                foreach (UnityEngine.Object obj in due)
                {
                    DestroyNow(obj);
                }
            }
        }

        internal static void DestroyNow(UnityEngine.Object obj)
        {
            if (obj is null || obj.m_Destroyed)
            {
                return;
            }
            switch (obj)
            {
                case GameObject go:
                    DestroyGameObject(go);
                    break;
                case Transform t:
                    Debug.LogError("Can't destroy Transform component of '" + t.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
                    break;
                case Component c:
                    DestroyComponent(c);
                    break;
                case ScriptableObject so:
                    Send(so, Msg.OnDisable);
                    Send(so, Msg.OnDestroy);
                    so.m_Destroyed = true;
                    break;
                default:
                    obj.m_Destroyed = true;
                    break;
            }
        }

        private static void DestroyGameObject(GameObject root)
        {
            List<GameObject> tree = Tree(root, false);
            foreach (Behaviour b in BehavioursIn(tree))
            {
                Disable(b);
            }
            foreach (Behaviour b in BehavioursIn(tree))
            {
                if (b.m_Awoken && !b.m_Destroyed)
                {
                    Send(b, Msg.OnDestroy);
                }
            }
            Transform parent = root.transform.m_Parent;
            if (parent != null)
            {
                parent.m_Children.Remove(root.transform);
                root.transform.m_Parent = null;
                SendToObject(parent.m_GameObject, Msg.OnTransformChildrenChanged);
            }
            foreach (GameObject go in tree)
            {
                go.m_Destroyed = true;
                GameObjects.Remove(go);
                foreach (Component c in go.m_Components)
                {
                    Forget(c);
                }
            }
        }

        private static void DestroyComponent(Component c)
        {
            if (c is Behaviour b)
            {
                Disable(b);
                if (b.m_Awoken && !b.m_Destroyed)
                {
                    Send(b, Msg.OnDestroy);
                }
            }
            c.m_GameObject?.m_Components.Remove(c);
            Forget(c);
        }

        private static void Forget(Component c)
        {
            c.m_Destroyed = true;
            if (c is Behaviour b)
            {
                Behaviours.Remove(b);
            }
            if (c is MonoBehaviour mb)
            {
                StopCoroutines(mb, null);
                Invokes.RemoveAll(t => t.Owner == mb);
            }
        }

        // ---- coroutines ----

        internal static void RunCoroutine(Coroutine co)
        {
            while (!co.m_Done)
            {
                IEnumerator top = co.m_Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(co);
                    return;
                }
                if (co.m_Done)
                {
                    return;
                }
                if (!moved)
                {
                    co.m_Stack.Pop();
                    if (co.m_Stack.Count == 0)
                    {
                        Finish(co);
                        foreach (Coroutine waiter in Coroutines.ToArray())
                        {
                            if (!waiter.m_Done && waiter.m_Wait == Coroutine.WaitKind.Coroutine && waiter.m_WaitObject == co)
                            {
                                RunCoroutine(waiter);
                            }
                        }
                        return;
                    }
                    continue;
                }
                object y = top.Current;
                co.m_Frame = FrameStamp;
                co.m_WaitObject = y;
                switch (y)
                {
                    case WaitForEndOfFrame _:
                        co.m_Wait = Coroutine.WaitKind.EndOfFrame;
                        return;
                    case WaitForSeconds w:
                        co.m_Wait = Coroutine.WaitKind.Seconds;
                        co.m_Until = Time.time + w.m_Seconds;
                        return;
                    case Coroutine awaited:
                        if (awaited.m_Done)
                        {
                            continue;
                        }
                        co.m_Wait = Coroutine.WaitKind.Coroutine;
                        return;
                    case AsyncOperation _:
                        co.m_Wait = Coroutine.WaitKind.Async;
                        return;
                    case IEnumerator nested when !co.m_Stack.Contains(nested):
                        co.m_Stack.Push(nested);
                        continue;
                    default:
                        co.m_Wait = Coroutine.WaitKind.NextFrame;
                        return;
                }
            }
        }

        internal static void ResumeCoroutines(bool endOfFrame)
        {
            foreach (Coroutine co in Coroutines.ToArray())
            {
                if (co.m_Done)
                {
                    continue;
                }
                if (co.m_Owner.m_Destroyed || co.m_Owner.m_GameObject == null || co.m_Owner.m_GameObject.m_Destroyed)
                {
                    Finish(co);
                    continue;
                }
                bool resume = endOfFrame
                    ? co.m_Wait == Coroutine.WaitKind.EndOfFrame
                    : co.m_Frame < FrameIndex && co.m_Wait switch
                    {
                        Coroutine.WaitKind.NextFrame => true,
                        Coroutine.WaitKind.Seconds => Time.time >= co.m_Until,
                        Coroutine.WaitKind.Coroutine => ((Coroutine)co.m_WaitObject).m_Done,
                        Coroutine.WaitKind.Async => ((AsyncOperation)co.m_WaitObject).isDone,
                        _ => false
                    };
                if (resume)
                {
                    RunCoroutine(co);
                }
            }
        }

        internal static void Finish(Coroutine co)
        {
            co.m_Done = true;
            Coroutines.Remove(co);
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> match)
        {
            foreach (Coroutine co in Coroutines.ToArray())
            {
                if (co.m_Owner == owner && (match == null || match(co)))
                {
                    Finish(co);
                }
            }
        }

        // ---- Invoke timers ----

        internal static void RunInvokes()
        {
            foreach (InvokeTimer t in Invokes.ToArray())
            {
                if (!Invokes.Contains(t) || Time.time < t.Due)
                {
                    continue;
                }
                if (t.Owner.m_Destroyed)
                {
                    Invokes.Remove(t);
                    continue;
                }
                if (t.Repeat > 0f)
                {
                    t.Due += t.Repeat;
                }
                else
                {
                    Invokes.Remove(t);
                }
                MethodInfo m = FindMethod(t.Owner.GetType(), t.Method);
                if (m != null)
                {
                    Call(t.Owner, m);
                }
            }
        }
    }
}
