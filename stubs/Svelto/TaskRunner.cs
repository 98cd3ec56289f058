// Stand-in for Svelto.Tasks (2017 API shape): TaskRunner, IRunner, ContinuationWrapper, StandardSchedulers and
// the global TaskRunnerExtensions; real schedulers (main-thread runners driven by the engine loop, a background thread).
using System;
using System.Collections;
using System.Threading;
using Svelto.Tasks;
using Svelto.Tasks.Unity;

namespace Svelto.Tasks
{
    public interface IRunner : IDisposable
    {
        // Plumbing: queue a task from any thread; the continuation completes when the task ends.
        void StartCoroutineThreadSafe(IEnumerator task, ContinuationWrapper continuation);
    }

    // An IEnumerator a coroutine can yield: MoveNext stays true until the scheduled task has finished.
    public class ContinuationWrapper : IEnumerator
    {
        private volatile bool _completed;

        public object Current => null;

        public bool MoveNext() => !_completed;

        public void Reset()
        {
        }

        internal void Completed()
        {
            _completed = true;
        }
    }

    public class TaskRunner
    {
        private static TaskRunner _instance;

        public static TaskRunner Instance => _instance ?? (_instance = new TaskRunner());

        public ContinuationWrapper RunOnSchedule(IRunner runner, IEnumerator task)
        {
            return ThreadSafeRunOnSchedule(runner, task);
        }

        public ContinuationWrapper ThreadSafeRunOnSchedule(IRunner runner, IEnumerator task)
        {
            var continuation = new ContinuationWrapper();
            runner.StartCoroutineThreadSafe(task, continuation);
            return continuation;
        }
    }

    public static class StandardSchedulers
    {
        private static readonly object Gate = new object();
        private static MultiThreadRunner _multiThreadScheduler;
        private static CoroutineMonoRunner _coroutineScheduler;
        private static UpdateMonoRunner _updateScheduler;
        private static LateMonoRunner _lateScheduler;

        public static IRunner multiThreadScheduler => Get(ref _multiThreadScheduler, () => new MultiThreadRunner("MultiThreadRunner"));

        public static IRunner coroutineScheduler => Get(ref _coroutineScheduler, () => new CoroutineMonoRunner("StandardCoroutineRunner"));

        public static IRunner updateScheduler => Get(ref _updateScheduler, () => new UpdateMonoRunner("StandardUpdateRunner"));

        public static IRunner lateScheduler => Get(ref _lateScheduler, () => new LateMonoRunner("StandardLateRunner"));

        private static T Get<T>(ref T runner, Func<T> create) where T : class, IRunner
        {
            lock (Gate)
            {
                return runner ?? (runner = create());
            }
        }

        // Stops every standard scheduler and drops its tasks; the next access creates fresh ones.
        public static void StopSchedulers()
        {
            lock (Gate)
            {
                if (_multiThreadScheduler != null) _multiThreadScheduler.Dispose();
                if (_coroutineScheduler != null) _coroutineScheduler.Dispose();
                if (_updateScheduler != null) _updateScheduler.Dispose();
                if (_lateScheduler != null) _lateScheduler.Dispose();
                _multiThreadScheduler = null;
                _coroutineScheduler = null;
                _updateScheduler = null;
                _lateScheduler = null;
            }
        }
    }
}

namespace Svelto.Tasks.Enumerators
{
    // The program's files name this namespace in a using line and call nothing in it; the class keeps it in the build.
    public class WaitForSecondsEnumerator
    {
    }
}

public static class TaskRunnerExtensions
{
    public static ContinuationWrapper ThreadSafeRunOnSchedule(this IEnumerator enumerator, IRunner runner)
    {
        return TaskRunner.Instance.ThreadSafeRunOnSchedule(runner, enumerator);
    }

    public static ContinuationWrapper ThreadSafeRunOnSchedule(this IEnumerable enumerable, IRunner runner)
    {
        return TaskRunner.Instance.ThreadSafeRunOnSchedule(runner, enumerable.GetEnumerator());
    }
}
