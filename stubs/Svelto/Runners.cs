// Stand-in for Svelto.Tasks' runners (2017 API shape): main-thread runners stepped once per frame by the engine
// loop (UnityStandIn.Engine.FrameStarted) and a multi-thread runner stepping its tasks on a background thread.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace Svelto.Tasks
{
    // One scheduled task: a stack of nested IEnumerators (a yielded IEnumerator runs inline until it ends).
    internal sealed class SveltoTask
    {
        private readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        private readonly ContinuationWrapper _continuation;

        public SveltoTask(IEnumerator task, ContinuationWrapper continuation)
        {
            _stack.Push(task);
            _continuation = continuation;
        }

        public bool WaitingOnContinuation => _stack.Count > 0 && _stack.Peek() is ContinuationWrapper;

        // Advances the task by one yield; false once it has finished (or thrown, which is logged as Unity does).
        public bool Step(bool mainThread)
        {
            try
            {
                while (_stack.Count > 0)
                {
                    var top = _stack.Peek();
                    if (!top.MoveNext())
                    {
                        _stack.Pop();
                        continue;
                    }
                    var current = top.Current;
                    if (current is IEnumerator nested)
                    {
                        _stack.Push(nested);
                        continue;
                    }
                    if (mainThread)
                    {
                        var wait = YieldWaits.For(current);
                        if (wait != null)
                        {
                            _stack.Push(wait);
                        }
                    }
                    return true;
                }
            }
            catch (Exception exception)
            {
                UnityEngine.Debug.LogException(exception);
                _stack.Clear();
            }
            Complete();
            return false;
        }

        public void Complete()
        {
            _stack.Clear();
            if (_continuation != null)
            {
                _continuation.Completed();
            }
        }
    }

    // Unity yield instructions yielded by a task on a main-thread runner, waited on as a Unity coroutine would.
    internal static class YieldWaits
    {
        public static IEnumerator For(object instruction)
        {
            if (instruction is WaitForSeconds waitForSeconds)
            {
                var until = Time.time + waitForSeconds.m_Seconds;
                return WaitWhile(() => Time.time < until);
            }
            if (instruction is AsyncOperation operation)
            {
                return WaitWhile(() => !operation.isDone);
            }
            return null;
        }

        private static IEnumerator WaitWhile(Func<bool> condition)
        {
            while (condition())
            {
                yield return null;
            }
        }
    }

    // Base of the runners that step their tasks on the main thread, once per frame.
    public abstract class MonoRunnerBase : IRunner
    {
        private readonly ConcurrentQueue<SveltoTask> _newTasks = new ConcurrentQueue<SveltoTask>();
        private readonly List<SveltoTask> _tasks = new List<SveltoTask>();
        private readonly int _maxTasksPerFrame;
        private bool _disposed;

        protected MonoRunnerBase(int maxTasksPerFrame = int.MaxValue)
        {
            _maxTasksPerFrame = maxTasksPerFrame;
            UnityStandIn.Engine.FrameStarted += Tick;
        }

        public void StartCoroutineThreadSafe(IEnumerator task, ContinuationWrapper continuation)
        {
            if (_disposed)
            {
                return;
            }
            _newTasks.Enqueue(new SveltoTask(task, continuation));
        }

        public void StopAllCoroutines()
        {
            while (_newTasks.TryDequeue(out var queued))
            {
                queued.Complete();
            }
            foreach (var task in _tasks.ToArray())
            {
                task.Complete();
            }
            _tasks.Clear();
        }

        public void Dispose()
        {
            StopAllCoroutines();
            _disposed = true;
            UnityStandIn.Engine.FrameStarted -= Tick;
        }

        private void Tick()
        {
            while (_newTasks.TryDequeue(out var task))
            {
                _tasks.Add(task);
            }
            var stepped = 0;
            var index = 0;
            while (index < _tasks.Count && stepped < _maxTasksPerFrame)
            {
                var task = _tasks[index];
                stepped++;
                if (task.Step(true))
                {
                    index++;
                }
                else if (index < _tasks.Count && _tasks[index] == task)
                {
                    _tasks.RemoveAt(index);
                }
            }
        }
    }

    // Runs at most maxTasksPerFrame tasks each frame; the others wait their turn in order.
    public class StaggeredMonoRunner : MonoRunnerBase
    {
        /// <summary>
        /// The name argument is not used here: no runner GameObject is created or named for it.
        /// </summary>
        public StaggeredMonoRunner(string name, int maxTasksPerFrame) : base(maxTasksPerFrame)
        {
        }
    }

    // Steps its tasks on one background thread until each ends; Unity yield instructions just continue.
    public class MultiThreadRunner : IRunner
    {
        private readonly ConcurrentQueue<SveltoTask> _newTasks = new ConcurrentQueue<SveltoTask>();
        private readonly AutoResetEvent _signal = new AutoResetEvent(false);
        private readonly List<SveltoTask> _tasks = new List<SveltoTask>();
        private volatile bool _disposed;
        private volatile bool _stopRequested;

        public MultiThreadRunner(string name)
        {
            var thread = new Thread(Loop) { IsBackground = true, Name = name };
            thread.Start();
        }

        public void StartCoroutineThreadSafe(IEnumerator task, ContinuationWrapper continuation)
        {
            if (_disposed)
            {
                return;
            }
            _newTasks.Enqueue(new SveltoTask(task, continuation));
            _signal.Set();
        }

        public void StopAllCoroutines()
        {
            _stopRequested = true;
            _signal.Set();
        }

        public void Dispose()
        {
            _disposed = true;
            StopAllCoroutines();
        }

        private void Loop()
        {
            while (true)
            {
                if (_stopRequested)
                {
                    _stopRequested = false;
                    while (_newTasks.TryDequeue(out var queued))
                    {
                        queued.Complete();
                    }
                    foreach (var task in _tasks)
                    {
                        task.Complete();
                    }
                    _tasks.Clear();
                }
                if (_disposed)
                {
                    return;
                }
                while (_newTasks.TryDequeue(out var task))
                {
                    _tasks.Add(task);
                }
                if (_tasks.Count == 0)
                {
                    _signal.WaitOne(100);
                    continue;
                }
                var allWaiting = true;
                for (var i = 0; i < _tasks.Count && !_stopRequested; i++)
                {
                    if (!_tasks[i].Step(false))
                    {
                        _tasks.RemoveAt(i--);
                        allWaiting = false;
                    }
                    else if (!_tasks[i].WaitingOnContinuation)
                    {
                        allWaiting = false;
                    }
                }
                if (allWaiting)
                {
                    Thread.Sleep(1);
                }
            }
        }
    }
}

namespace Svelto.Tasks.Unity
{
    // Steps its tasks each frame like Unity coroutines (Unity yield instructions are waited on).
    public class CoroutineMonoRunner : MonoRunnerBase
    {
        public CoroutineMonoRunner(string name)
        {
        }
    }

    public class UpdateMonoRunner : MonoRunnerBase
    {
        public UpdateMonoRunner(string name)
        {
        }
    }

    /// <summary>
    /// Svelto's LateMonoRunner steps its tasks in LateUpdate, after Update; this one steps on the
    /// same frame-start event as every other main-thread runner, so within a frame it is ordered
    /// against them only by the order in which the runners subscribed.
    /// </summary>
    public class LateMonoRunner : MonoRunnerBase
    {
        public LateMonoRunner(string name)
        {
        }
    }
}
