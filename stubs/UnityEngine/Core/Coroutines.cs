// Stand-in for Unity's coroutine yield instructions (engine host; not rebuilt): Coroutine, WaitForEndOfFrame,
// WaitForSeconds, WaitForSecondsRealtime, CustomYieldInstruction and AsyncOperation, resumed by Engine.Step.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum WaitKind
        {
            NextFrame,
            EndOfFrame,
            Seconds,
            Coroutine,
            Async
        }

        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Routine;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal WaitKind m_Wait;
        internal object m_WaitObject;
        internal int m_Frame;
        internal float m_Until;
        internal bool m_Done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_Owner = owner;
            m_Routine = routine;
            m_Stack.Push(routine);
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public virtual void Reset()
        {
        }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private readonly float m_WaitUntil;

        public WaitForSecondsRealtime(float time)
        {
            m_WaitUntil = Time.realtimeSinceStartup + time;
        }

        public override bool keepWaiting
        {
            get { return Time.realtimeSinceStartup < m_WaitUntil; }
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        private volatile bool m_IsDone;

        public virtual bool isDone
        {
            get { return m_IsDone; }
        }

        /// <summary>
        /// This is a plain event, so a handler added after SetDone is never called; Unity calls a
        /// handler registered after completion right away.
        /// </summary>
        public event Action<AsyncOperation> completed;

        // For stand-ins whose operations finish in the background (scene loads, web requests).
        internal void SetDone()
        {
            if (m_IsDone)
            {
                return;
            }
            m_IsDone = true;
            completed?.Invoke(this);
        }
    }
}
