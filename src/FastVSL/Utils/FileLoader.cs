/*
 * Fetches a URI's content through Unity's WWW as a scheduled coroutine, and computes an MD5-based
 * id of a file's contents on a multi-threaded scheduler. Both public entry points return at once
 * and report back only through callbacks. The loader passes either the finished request or an
 * error message, and the hasher passes either an id or an exception. Local paths are
 * percent-decoded before the file system is checked.
 */
using System;
using System.Collections;
using System.IO;
using JetBrains.Annotations;
using Svelto.Tasks;
using Svelto.Tasks.Unity;
using UnityEngine;

namespace FastVSL.Utils
{
    public static class FileLoader
    {
        public static void LoadFile(
            [NotNull] Uri uri,
            [NotNull] Action<WWW> succeedAction,
            [NotNull] Action<string> failedAction)
        {
            // Starting the iterator on the coroutine scheduler means the load runs later, so
            // nothing is known about the outcome when this returns.
            CreateLoadFileTask(uri, succeedAction, failedAction).ThreadSafeRunOnSchedule(
                StandardSchedulers.coroutineScheduler);
        }

        public static IEnumerator CreateLoadFileTask(
            [NotNull] Uri uri,
            [NotNull] Action<WWW> succeedAction,
            [NotNull] Action<string> failedAction)
        {
            try
            {
                // AbsolutePath is percent-encoded, so a path containing 'a%20b.png' is checked as
                // 'a b.png'; a missing local file fails here without creating a request.
                if (uri.IsFile && !File.Exists(WWW.UnEscapeURL(uri.AbsolutePath)))
                {
                    failedAction("Sorry file '" + uri.AbsolutePath + "' doesn't exist.");
                    yield break;
                }
            }
            catch (Exception exception)
            {
                // A failing check is only logged, and the load still goes ahead.
                Debug.LogException(exception);
            }

            var request = new WWW(uri.AbsoluteUri);

            // The outcome is read from request.error right after this, so the scheduler must
            // resume only once the request has finished.
            yield return request;

            try
            {
                // A null or empty error counts as success; an exception thrown by either callback
                // is logged, not rethrown.
                if (string.IsNullOrEmpty(request.error))
                {
                    succeedAction(request);
                }
                else
                {
                    failedAction(request.error);
                }
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
            }
        }

        [NotNull]
        private static string ComputeMd5Hash([NotNull] Uri uri)
        {
            var path = WWW.UnEscapeURL(uri.AbsolutePath);

            if (uri.IsFile && !File.Exists(path))
            {
                throw new InvalidOperationException("Sorry file '" + uri.AbsolutePath + "' doesn't exist.");
            }

            using (var file = File.OpenRead(path))
            {
                return file.ComputeObjectId();
            }
        }

        public static void ComputeMd5Hash([NotNull] Uri uri, Action<string, Exception> result)
        {
            ComputeMd5HashTask(uri, result).ThreadSafeRunOnSchedule(StandardSchedulers.multiThreadScheduler);
        }

        private static IEnumerator ComputeMd5HashTask([NotNull] Uri uri, Action<string, Exception> result)
        {
            try
            {
                // If result itself throws here, the catch calls it a second time with that
                // exception.
                var oid = ComputeMd5Hash(uri);
                result(oid, null);
            }
            catch (Exception e)
            {
                result(null, e);
            }

            // The whole body runs on the first step; this yield only makes the method an iterator
            // the scheduler can run.
            yield return null;
        }
    }
}
