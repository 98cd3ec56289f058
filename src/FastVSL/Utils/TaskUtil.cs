using System;
using System.Collections;
using System.Runtime.ExceptionServices;
using System.Threading;
using JetBrains.Annotations;
using Svelto.Tasks;
using Svelto.Tasks.Enumerators;
using UnityEngine;

namespace FastVSL.Utils
{
	public static class TaskUtil
	{
		/// <summary>
		/// The action runs on the first MoveNext, and the enumerator then yields once and ends, so
		/// a scheduler runs it exactly once.
		/// </summary>
		public static IEnumerator CreateEnumerator([NotNull] Action action)
		{
			action();
			yield return action;
		}

		public static void RunInMainThread([NotNull] Action action)
		{
			CreateEnumerator(action).ThreadSafeRunOnSchedule(StandardSchedulers.updateScheduler);
		}

		public static void RunSafeInMainThread([NotNull] Action action)
		{
			RunInMainThread(() =>
			{
				try
				{
					action();
				}
				catch (Exception ex)
				{
					Debug.LogException(ex);
				}
			});
		}

		public static void RunInBackground([NotNull] Action action)
		{
			CreateEnumerator(action).ThreadSafeRunOnSchedule(StandardSchedulers.multiThreadScheduler);
		}

		public static void RunSafeInBackground([NotNull] Action action)
		{
			RunInBackground(() =>
			{
				try
				{
					action();
				}
				catch (Exception ex)
				{
					Debug.LogException(ex);
				}
			});
		}

		/// <summary>
		/// Blocks the calling thread until the update scheduler has run the function and signalled
		/// the event; default(T) is returned only if the function itself returns it. An exception
		/// of the function is thrown again on the calling thread.
		/// </summary>
		public static T InvokeInMainThread<T>([NotNull] Func<T> function)
		{
			T ret = default(T);
			Exception error = null;
			AutoResetEvent autoEvent = new AutoResetEvent(false);

			CreateEnumerator(() =>
				             {
					             try { ret = function(); }
					             catch (Exception ex) { error = ex; }
					             finally { autoEvent.Set(); }
				             })
				             .ThreadSafeRunOnSchedule(StandardSchedulers.updateScheduler);

			// Waits here until the scheduled lambda has assigned ret or error and called Set.
			autoEvent.WaitOne();
			if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
			return ret;
		}

		public static void InvokeInMainThread([NotNull] Action function)
		{
			Exception error = null;
			AutoResetEvent autoEvent = new AutoResetEvent(false);

			CreateEnumerator(() =>
				             {
					             try { function(); }
					             catch (Exception ex) { error = ex; }
					             finally { autoEvent.Set(); }
				             }).ThreadSafeRunOnSchedule(StandardSchedulers.updateScheduler);

			autoEvent.WaitOne();
			if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
		}
	}
}
